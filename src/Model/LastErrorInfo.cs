namespace NORSAVEX.Model
{
    /// <summary>
    /// The last error of a step: its message, the exit code it gives, and whether the program
    /// cannot go on.
    /// </summary>
    public class LastErrorInfo
    {
        public LastErrorInfo(string message, UpdateCapacityExitCode exitCode, bool isShutdown)
        {
            Message = message;
            ExitCode = exitCode;
            IsShutdown = isShutdown;
        }

        public string Message { get; }

        public UpdateCapacityExitCode ExitCode { get; }

        public bool IsShutdown { get; }
    }
}

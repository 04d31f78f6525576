using System.Runtime.InteropServices;

namespace NORSAVEX.Utility
{
    /// <summary>
    /// Keeps Windows from sleeping while the calling thread works (kernel32 SetThreadExecutionState).
    /// </summary>
    public static class SystemSleep
    {
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;
        private const uint ES_CONTINUOUS = 0x80000000;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <param name="keepDisplayOn">Keeps the display on as well.</param>
        public static void PreventForCurrentThread(bool keepDisplayOn)
        {
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | (keepDisplayOn ? ES_DISPLAY_REQUIRED : 0));
        }

        public static void RestoreForCurrentThread()
        {
            SetThreadExecutionState(ES_CONTINUOUS);
        }
    }
}

using System;

namespace NORSAVEX.Model
{
    /// <summary>
    /// What a firmware plug-in reports for one call.
    /// </summary>
    public class FirmwareResult
    {
        /// <summary>
        /// Stands for a call that gave no result: no plug-in, or a result that could not be read.
        /// </summary>
        public static readonly FirmwareResult Empty = new FirmwareResult(HPFI_RESULT.HPFI_RESULT_FAILED);

        public FirmwareResult(HPFI_RESULT result)
            : this(string.Empty, result, null, default(DateTime), null)
        {
        }

        public FirmwareResult(string name, HPFI_RESULT result, FWVersion version, DateTime date, string errorMsg)
        {
            Name = name;
            Result = result;
            Version = version;
            Date = date;
            ErrorMsg = errorMsg;
        }

        public string Name { get; }

        public HPFI_RESULT Result { get; }

        public FWVersion Version { get; }

        /// <summary>
        /// The same value as Version.
        /// </summary>
        public FWVersion FWVersion => Version;

        public DateTime Date { get; }

        public string ErrorMsg { get; }

        public bool IsError => Result != HPFI_RESULT.HPFI_RESULT_SUCCESS;
    }
}

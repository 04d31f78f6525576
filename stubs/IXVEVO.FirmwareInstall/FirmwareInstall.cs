// Stand-in for IXVEVO.FirmwareInstall.dll, the firmware plug-in SDK, which is not to be had: the
// types of a managed plug-in's results, which the installer reads by name (HPInstallFramework).
using System;

namespace IXVEVO
{
    /// <summary>
    /// The same numbers as NORSAVEX.Model.HPFI_RESULT.
    /// </summary>
    public enum HPFI_RESULT
    {
        HPFI_RESULT_SUCCESS = 0,
        HPFI_RESULT_FAILED = 1,
        HPFI_RESULT_DEVICE_NOT_CONNECTED = 2,
        HPFI_RESULT_DEVICE_DRIVER_MISSING = 3,
        HPFI_RESULT_DEVICE_DRIVER_OUT_OF_DATE = 4,
        HPFI_RESULT_PACKAGED_FIRMWARE_MISSING = 5,
        HPFI_RESULT_PREREQUISITE_NEEDED = 6,
        HPFI_RESULT_VERSION_UNAVAILABLE = 7,
        HPFI_RESULT_TIMEOUT = 8
    }

    public class FirmwareVersion
    {
        public int Major { get; set; }

        public int Minor { get; set; }

        public int Build { get; set; }

        public int Revision { get; set; }

        public int Optional { get; set; }
    }

    public class FirmwareInfo
    {
        public string Name { get; set; }

        public HPFI_RESULT Result { get; set; }

        public FirmwareVersion Version { get; set; }

        public DateTime Date { get; set; }

        public string ErrorMsg { get; set; }
    }
}

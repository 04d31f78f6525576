using System;
using System.Runtime.InteropServices;

namespace NORSAVEX.Model
{
    /// <summary>
    /// Result of a firmware plug-in call. The numbers are those of the plug-in SDK's HPFI_RESULT,
    /// which is converted by number.
    /// </summary>
    public enum HPFI_RESULT
    {
        /// <summary>
        /// The plug-in's result could not be read.
        /// </summary>
        UNKNOWN = -1,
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

    /// <summary>
    /// Firmware version as a native plug-in reads and writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HPFI_FIRMWARE_VERSION
    {
        public int major;
        public int minor;
        public int build;
        public int revision;
    }

    /// <summary>
    /// Firmware info passed to a native plug-in in a 64-bit process (cbSize is a 64-bit size_t).
    /// bForceInstall stays the last field: interface version 1 has no such field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct HPFI_FIRMWARE_INFO_X64
    {
        public UInt64 cbSize;
        public HPFI_FIRMWARE_VERSION version;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szErrMsg;
        public Int32 bForceInstall;
    }

    /// <summary>
    /// 32-bit counterpart of HPFI_FIRMWARE_INFO_X64; the two must stay in step.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct HPFI_FIRMWARE_INFO_X86
    {
        public UInt32 cbSize;
        public HPFI_FIRMWARE_VERSION version;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szErrMsg;
        public Int32 bForceInstall;
    }
}

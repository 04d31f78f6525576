// Stand-in for a firmware component's plug-in, built on the plug-in SDK stand-in. Its device is
// the file SampleFirmware.device beside it, which holds the installed version; its package is
// SampleFirmware.package, which holds the packaged version.
using System;
using System.IO;
using IXVEVO;

namespace SampleFirmware
{
    public class SampleFirmwarePlugin
    {
        private static readonly string Folder = Path.GetDirectoryName(typeof(SampleFirmwarePlugin).Assembly.Location);
        private static readonly string DevicePath = Path.Combine(Folder, "SampleFirmware.device");
        private static readonly string PackagePath = Path.Combine(Folder, "SampleFirmware.package");

        public bool InitializeDevice()
        {
            return File.Exists(DevicePath);
        }

        public bool FinalizeDevice()
        {
            return File.Exists(DevicePath);
        }

        public FirmwareInfo GetPackagedFirmwareInfo(Version version)
        {
            return Read(PackagePath, HPFI_RESULT.HPFI_RESULT_PACKAGED_FIRMWARE_MISSING);
        }

        public FirmwareInfo GetInstalledFirmwareInfo()
        {
            return Read(DevicePath, HPFI_RESULT.HPFI_RESULT_DEVICE_NOT_CONNECTED);
        }

        /// <summary>
        /// Writes the packaged version to the device.
        /// </summary>
        public FirmwareInfo Install(bool force)
        {
            if (!File.Exists(DevicePath))
                return Read(DevicePath, HPFI_RESULT.HPFI_RESULT_DEVICE_NOT_CONNECTED);
            if (!File.Exists(PackagePath))
                return Read(PackagePath, HPFI_RESULT.HPFI_RESULT_PACKAGED_FIRMWARE_MISSING);
            File.WriteAllText(DevicePath, File.ReadAllText(PackagePath));
            return Read(DevicePath, HPFI_RESULT.HPFI_RESULT_FAILED);
        }

        private static FirmwareInfo Read(string path, HPFI_RESULT resultWhenMissing)
        {
            bool exists = File.Exists(path);
            var version = exists ? Version.Parse(File.ReadAllText(path).Trim()) : new Version(0, 0, 0, 0);
            return new FirmwareInfo
            {
                Name = "Sample firmware",
                Result = exists ? HPFI_RESULT.HPFI_RESULT_SUCCESS : resultWhenMissing,
                Version = new FirmwareVersion { Major = version.Major, Minor = version.Minor, Build = version.Build, Revision = version.Revision },
                Date = exists ? File.GetLastWriteTime(path) : default(DateTime),
                ErrorMsg = exists ? string.Empty : $"{Path.GetFileName(path)} is missing."
            };
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using NORSAVEX.Model;
using NORSAVEX.Utility;
using Xunit;

namespace NORSAVEX.Tests
{
    /// <summary>
    /// The firmware plug-in stand-in under Firmware/, built through ControlBuildManager as
    /// FWUpdateItemVieweModel builds it.
    /// </summary>
    public class FirmwarePluginTests
    {
        /// <summary>
        /// The sample plug-in reads its device file beside its own assembly, so this is only the
        /// same file if the plug-in is loaded from Firmware/.
        /// </summary>
        private static readonly string DevicePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Firmware", "SampleFirmware.device");
        /// <summary>
        /// Both platform paths name the same file, so the tests load the same plug-in whichever
        /// platform they run as.
        /// </summary>
        private static readonly PlatformPath Plugin = new PlatformPath("Sample firmware", "Firmware/SampleFirmware.dll", "Firmware/SampleFirmware.dll");

        public FirmwarePluginTests()
        {
            TestLog.Start();
            File.WriteAllText(DevicePath, "1.0.0.0");
        }

        [Fact]
        public void PluginLoadsAndReadsItsVersions()
        {
            Assert.True(ControlBuildManager.Current.TryCreate(Plugin, out IFirmwareControl control));
            Assert.True(control.InitializeDevice());

            var packaged = control.GetPackagedFirmwareInfo(new Version(1, 2, 0, 0));
            Assert.Equal(HPFI_RESULT.HPFI_RESULT_SUCCESS, packaged.Result);
            Assert.Equal(new Version(1, 2, 0, 0), packaged.FWVersion.Version);
            Assert.Equal("Sample firmware", packaged.Name);

            var installed = control.GetInstalledFirmwareInfo();
            Assert.False(installed.IsError);
            // FWVersion.ToString gives the four numbers in dotted form.
            Assert.Equal("1.0.0.0", installed.FWVersion.ToString());
        }

        [Fact]
        public void InstallMakesTheInstalledVersionThePackagedOne()
        {
            Assert.True(ControlBuildManager.Current.TryCreate(Plugin, out IFirmwareControl control));

            // Install copies the package text into the device file and reads it back; a success
            // result is not an error.
            Assert.False(control.Install(false).IsError);

            Assert.Equal(new Version(1, 2, 0, 0), control.GetInstalledFirmwareInfo().FWVersion.Version);
        }

        [Fact]
        public void ResultsOfAMissingDeviceAreErrors()
        {
            Assert.True(ControlBuildManager.Current.TryCreate(Plugin, out IFirmwareControl control));
            // Deleting after the control is made shows that the plug-in checks for the device at
            // each call, not when it is loaded.
            File.Delete(DevicePath);

            Assert.False(control.InitializeDevice());
            var installed = control.GetInstalledFirmwareInfo();
            Assert.True(installed.IsError);
            // A device that is missing maps to DEVICE_NOT_CONNECTED, which IsError treats as an
            // error.
            Assert.Equal(HPFI_RESULT.HPFI_RESULT_DEVICE_NOT_CONNECTED, installed.Result);
        }

        [Fact]
        public void PluginResultsAreReadByNumber()
        {
            // A boxed int is turned into HPFI_RESULT by its value.
            Assert.True(((object)7).TryGetEnumValue(out HPFI_RESULT result));
            Assert.Equal(HPFI_RESULT.HPFI_RESULT_VERSION_UNAVAILABLE, result);
        }

        [Fact]
        public void AMissingLibraryGivesNoControl()
        {
            var missing = new PlatformPath("Missing", "Firmware/Missing.dll", "Firmware/Missing.dll");

            // On failure the out control is set to null, for both kinds of control.
            Assert.False(ControlBuildManager.Current.TryCreate(missing, out IFirmwareControl control));
            Assert.Null(control);
            Assert.False(ControlBuildManager.Current.TryCreate(missing, out ITurnOnControl turnOn));
            Assert.Null(turnOn);

            // An assembly that is nowhere is left to the runtime's own fallback.
            Assert.NotNull(LibraryManager.Current);
            Assert.Throws<FileNotFoundException>(() => Assembly.Load("Missing.Assembly"));
        }
    }
}

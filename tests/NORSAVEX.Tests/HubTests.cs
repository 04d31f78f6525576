using System;
using System.IO;
using System.Threading.Tasks;
using NORSAVEX.Model;
using NORSAVEX.Utility;
using NORSAVEX.ViewModel;
using Xunit;

namespace NORSAVEX.Tests
{
    /// <summary>
    /// The hub through the hub stand-in under Hub/, whose device is the file Hub.device.
    /// </summary>
    public class HubTests
    {
        private static readonly string DevicePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Hub", "Hub.device");

        public HubTests()
        {
            TestLog.Start();
            // The tests below read the last two values back as CombinationID 1 and
            // InstalledPackageVersion 1.0.0.0.
            File.WriteAllText(DevicePath, "0x1234 0x5678 0x01 1.0.0.0");
        }

        [Fact]
        public async Task InitHubWithoutHubReadsTheSettings()
        {
            var hub = new HubDeviceViewModel();

            // With isUnitTest set, only the settings are read and no hub library is loaded.
            Assert.True(await hub.InitHub(true));

            Assert.True(hub.IsReady);
            Assert.Equal("FirmwareList.xml", hub.FWConfigPath);
            Assert.Equal(new Version(1, 2, 0, 0), hub.PackageVersion);
            Assert.False(hub.SkipMatchModelName);
            // No hub control was made, so this is false even though the null installed version
            // differs from PackageVersion.
            Assert.False(hub.CanUpdatePackageVersion);
        }

        [Fact]
        public async Task InitHubReadsTheHubAndSetPackageVersionWritesIt()
        {
            var hub = new HubDeviceViewModel();
            Assert.True(await hub.InitHub(false));
            Assert.True(hub.IsReady);
            Assert.Equal(1, hub.CombinationID);
            Assert.Equal(new Version(1, 0, 0, 0), hub.InstalledPackageVersion);
            Assert.True(hub.CanUpdatePackageVersion);

            Assert.True(await hub.SetPackageVersion());
            // Disconnects this connection before a second view model connects to the same hub.
            await hub.Finalize();

            var again = new HubDeviceViewModel();
            Assert.True(await again.InitHub(false));
            // The written version is read back from the device file by the new connection, and now
            // equals PackageVersion.
            Assert.Equal(new Version(1, 2, 0, 0), again.InstalledPackageVersion);
            Assert.False(again.CanUpdatePackageVersion);
            await again.Finalize();

            // WakeComponents turns the components on through the turn-on library.
            Assert.True(ControlBuildManager.Current.TryCreate(new PlatformPath("TurnOnControl", "Hub/TurnOnControl64.dll", "Hub/TurnOnControl86.dll"), out ITurnOnControl turnOn));
            // InitHub's WakeComponents only logs a failure, so the library is called directly here
            // to see its result.
            Assert.True(turnOn.TurnOnFirmware());
        }

        [Fact]
        public async Task InitHubFailuresGiveTheirExitCodes()
        {
            var missingSettings = new HubDeviceViewModel("Missing.xml");
            // The settings are read before isUnitTest is looked at, so a missing settings file
            // fails even without a hub.
            Assert.False(await missingSettings.InitHub(true));
            Assert.Equal(UpdateCapacityExitCode.ERROR_WRONG_XML_PACKAGE, missingSettings.GetLastError().ExitCode);

            string missingLibrary = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MissingHubSetting.xml");
            // Every occurrence of HubControl in the settings becomes Missing, so the hub library
            // path names a file that is not there.
            File.WriteAllText(missingLibrary, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HubSetting.xml")).Replace("HubControl", "Missing"));
            var noLibrary = new HubDeviceViewModel("MissingHubSetting.xml");
            Assert.False(await noLibrary.InitHub(false));
            Assert.Equal(UpdateCapacityExitCode.ERROR_WRONG_DLL_PACKAGE, noLibrary.GetLastError().ExitCode);
            // Fail returns before IsReady is set, so a failed InitHub leaves it false.
            Assert.False(noLibrary.IsReady);

            // With other first numbers in the device file, FindDevice does not find the hub the
            // settings look for. This failure is not marked as a shutdown.
            File.WriteAllText(DevicePath, "0x1111 0x2222 0x01 1.0.0.0");
            var otherDevice = new HubDeviceViewModel();
            Assert.False(await otherDevice.InitHub(false));
            Assert.Equal(UpdateCapacityExitCode.ERROR_CANNOT_DETECT_DEVICE, otherDevice.GetLastError().ExitCode);
        }
    }
}

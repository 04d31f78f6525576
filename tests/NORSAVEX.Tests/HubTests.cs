using System;
using System.Threading.Tasks;
using NORSAVEX.Model;
using NORSAVEX.ViewModel;
using Xunit;

namespace NORSAVEX.Tests
{
    public class HubTests
    {
        public HubTests()
        {
            TestLog.Start();
        }

        [Fact]
        public async Task InitHubWithoutHubReadsTheSettings()
        {
            var hub = new HubDeviceViewModel();

            Assert.True(await hub.InitHub(true));

            Assert.True(hub.IsReady);
            Assert.Equal("FirmwareList.xml", hub.FWConfigPath);
            Assert.Equal(new Version(1, 2, 0, 0), hub.PackageVersion);
            Assert.False(hub.SkipMatchModelName);
            Assert.False(hub.CanUpdatePackageVersion);
        }

        [Fact]
        public async Task InitHubFailuresGiveTheirExitCodes()
        {
            var missingSettings = new HubDeviceViewModel("Missing.xml");
            Assert.False(await missingSettings.InitHub(true));
            Assert.Equal(UpdateCapacityExitCode.ERROR_WRONG_XML_PACKAGE, missingSettings.GetLastError().ExitCode);

            // The hub libraries the shipped settings name are native Windows libraries, not here.
            var hub = new HubDeviceViewModel();
            Assert.False(await hub.InitHub(false));
            Assert.Equal(UpdateCapacityExitCode.ERROR_WRONG_DLL_PACKAGE, hub.GetLastError().ExitCode);
            Assert.False(hub.IsReady);
        }
    }
}

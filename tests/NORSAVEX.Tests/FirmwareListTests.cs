/*
 * Drives FWUpdateMainVieweModel.Init and CheckVersion against two kinds of list. One is the
 * FirmwareList.xml in the test output folder; from the tests below, its one record loads the
 * sample plug-in, its combination is 1 and it allows force. The others are throwaway lists written
 * to the temp folder. A failed Init is read back through GetLastError, whose exit code names the
 * check that stopped it.
 */
using System;
using System.IO;
using NORSAVEX.Model;
using NORSAVEX.ViewModel;
using Xunit;

namespace NORSAVEX.Tests
{
    public class FirmwareListTests
    {
        private static readonly Version PackageVersion = new Version(1, 2, 0, 0);

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test; Init's
        /// failures are written through LoggerHost.Current.Logger.
        /// </summary>
        public FirmwareListTests()
        {
            TestLog.Start();
        }

        [Fact]
        public void InitMakesARowWithItsPluginForEachRecord()
        {
            var updater = new FWUpdateMainVieweModel();

            // isUnitTest is true, so the combination check is skipped and 0 passes. The installed
            // package version is null, as it is when there is no hub.
            Assert.True(updater.Init("FirmwareList.xml", 0, null, PackageVersion, true, false, false));

            var item = Assert.Single(updater.UpdateItemArray);
            // The same text the sample plug-in puts in the Name of each FirmwareInfo it returns.
            Assert.Equal("Sample firmware", item.Title);
            Assert.True(item.IsValidDll);
            Assert.True(updater.ForceAllowed);
        }

        [Fact]
        public void InitMatchesTheHubCombinationUnlessTold()
        {
            var updater = new FWUpdateMainVieweModel();

            // Neither isUnitTest nor skipMatchModelName is set, and 2 is not the list's
            // combination, so Init stops at the combination check.
            Assert.False(updater.Init("FirmwareList.xml", 2, PackageVersion, PackageVersion, false, false, false));
            Assert.Equal(UpdateCapacityExitCode.ERROR_NO_MATCH_DEVICE_LIB, updater.GetLastError().ExitCode);

            Assert.True(updater.Init("FirmwareList.xml", 1, PackageVersion, PackageVersion, false, false, false));
            // skipMatchModelName alone is enough to let a combination that does not match through.
            Assert.True(updater.Init("FirmwareList.xml", 2, PackageVersion, PackageVersion, false, true, false));
        }

        [Fact]
        public void InitFailuresGiveTheirExitCodes()
        {
            var updater = new FWUpdateMainVieweModel();
            // A Guid name keeps runs from sharing a file. Init combines this with the program
            // folder, and Path.Combine returns a rooted second path as it is.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

            Assert.False(updater.Init("Missing.xml", 0, null, PackageVersion, true, false, false));
            Assert.Equal(UpdateCapacityExitCode.ERROR_WRONG_XML_PACKAGE, updater.GetLastError().ExitCode);
            // Init's Fail always marks its error as a shutdown, whatever check failed.
            Assert.True(updater.GetLastError().IsShutdown);

            File.WriteAllText(path, "<FirmwareList><ForceAllowed>false</ForceAllowed></FirmwareList>");
            // The force check comes before the firmware check, so this list with no firmware still
            // reports the force mismatch first.
            Assert.False(updater.Init(path, 0, null, PackageVersion, true, false, true));
            Assert.Equal(UpdateCapacityExitCode.ERROR_FORCE_NOT_MATCH_CONFIG, updater.GetLastError().ExitCode);

            // Without force, the same list gets past the force check to the empty-firmware check.
            Assert.False(updater.Init(path, 0, null, PackageVersion, true, false, false));
            Assert.Equal(UpdateCapacityExitCode.ERROR_NO_FW, updater.GetLastError().ExitCode);
            File.Delete(path);
        }

        [Fact]
        public void ARecordWithoutVersionIsListedButNotLoaded()
        {
            var updater = new FWUpdateMainVieweModel();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, "<FirmwareList><Firmware><Path64>Firmware/SampleFirmware.dll</Path64>"
                + "<Path86>Firmware/SampleFirmware.dll</Path86></Firmware></FirmwareList>");

            // Init only checks that Firmwares is not empty, so a record with no version still
            // gives a row.
            Assert.True(updater.Init(path, 0, null, PackageVersion, true, false, false));

            var item = Assert.Single(updater.UpdateItemArray);
            Assert.Equal("SampleFirmware", item.Title);
            Assert.False(item.IsValidDll);
            File.Delete(path);
        }

        [Fact]
        public void CheckVersionReportsAPackageVersionTheHubDoesNotHold()
        {
            var updater = new FWUpdateMainVieweModel();

            updater.Init("FirmwareList.xml", 1, new Version(1, 0, 0, 0), PackageVersion, false, false, false);
            Assert.Equal((int)UpdateCapacityExitCode.OUTOFDATE_PACKAGE, updater.CheckVersion());

            // Equal held and packaged versions, with no row out of date, give ERROR_SUCCESS.
            updater.Init("FirmwareList.xml", 1, PackageVersion, PackageVersion, false, false, false);
            Assert.Equal((int)UpdateCapacityExitCode.ERROR_SUCCESS, updater.CheckVersion());
        }
    }
}

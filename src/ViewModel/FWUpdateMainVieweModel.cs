using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NORSAVEX.Model;
using NORSAVEX.Presentation;
using NORSAVEX.Utility;

namespace NORSAVEX.ViewModel
{
    /// <summary>
    /// The firmware list: one FWUpdateItemVieweModel per component, read, installed and finalized
    /// together.
    /// </summary>
    public class FWUpdateMainVieweModel : ViewModelBase
    {
        private LastErrorInfo _lastError;
        private Version _installedPackageVersion;
        private Version _packageVersion;
        private bool _wakeDevice;

        public event EventHandler<MessageEventArgs> MessageHappened;

        /// <summary>
        /// The devices were initialized and need finalizing.
        /// </summary>
        public bool IsReady { get; private set; }

        public FWUpdateItemVieweModel[] UpdateItemArray { get; private set; } = new FWUpdateItemVieweModel[0];

        public bool ForceAllowed { get; private set; }

        /// <summary>
        /// Reads the firmware list and makes its rows.
        /// </summary>
        /// <param name="fwConfigPath">The firmware list, relative to the program's folder.</param>
        /// <param name="combinationId">The hub's combination, which the list must be made for
        /// unless isUnitTest or skipMatchModelName.</param>
        /// <param name="isForce">Force install, which the list must allow.</param>
        public bool Init(string fwConfigPath, int combinationId, Version installedPackageVersion, Version packageVersion, bool isUnitTest, bool skipMatchModelName, bool isForce)
        {
            _installedPackageVersion = installedPackageVersion;
            _packageVersion = packageVersion;
            // Without a hub nothing was woken, so the devices need no time to wake.
            _wakeDevice = !isUnitTest;

            if (string.IsNullOrEmpty(fwConfigPath) ||
                !Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fwConfigPath).TryDeserialize(out FirmwareListRawData list))
                return Fail("Fail to read the firmware list.", UpdateCapacityExitCode.ERROR_WRONG_XML_PACKAGE);
            if (!isUnitTest && !skipMatchModelName && list.CombinationID.ParseNumber() != combinationId)
                return Fail("The firmware list is not made for this hub.", UpdateCapacityExitCode.ERROR_NO_MATCH_DEVICE_LIB);
            if (isForce && !list.ForceAllowed)
                return Fail("The firmware list does not allow force install.", UpdateCapacityExitCode.ERROR_FORCE_NOT_MATCH_CONFIG);
            if (list.Firmwares == null || list.Firmwares.Length == 0)
                return Fail("The firmware list has no firmware.", UpdateCapacityExitCode.ERROR_NO_FW);

            ForceAllowed = list.ForceAllowed;
            UpdateItemArray = list.Firmwares.Select(p => new FWUpdateItemVieweModel(p)).ToArray();
            NotifyPropertyChanged(nameof(UpdateItemArray));
            return true;
        }

        /// <summary>
        /// Initializes each device and reads its packaged, then its installed version.
        /// </summary>
        public async Task InitDevices()
        {
            OnMessage(LanguageProvider.Current["Status_Loading"]);
            foreach (var item in UpdateItemArray)
            {
                if (await item.InitializeDevice(_wakeDevice) && await item.GetPackagedFirmwareInfo())
                    await item.GetInstalledFirmwareInfo(_wakeDevice);
            }
            IsReady = true;
            OnMessage(string.Empty);
        }

        /// <summary>
        /// Installs each row that can be installed (with force, each valid one), waiting each
        /// row's PostDelay after it.
        /// </summary>
        /// <returns>Whether every install succeeded.</returns>
        public async Task<bool> InstallFirmware(bool force)
        {
            OnMessage(LanguageProvider.Current["Status_Installing"]);
            bool result = true;
            foreach (var item in UpdateItemArray.Where(p => force ? p.IsValidInstall : p.CanInstall))
            {
                result &= await item.Install();
                await item.PostDelay();
            }
            return result;
        }

        public async Task FinalizeDevice()
        {
            foreach (var item in UpdateItemArray)
                await item.FinalizeDevice();
        }

        /// <summary>
        /// The exit code of check mode: OUTOFDATE_PACKAGE when a row, or the package version the
        /// hub holds, is out of date.
        /// </summary>
        public int CheckVersion()
        {
            bool isOutOfDate = UpdateItemArray.Any(p => p.VersionState == UpdateState.OUTOFDATE)
                || (_installedPackageVersion != null && _installedPackageVersion != _packageVersion);
            return (int)(isOutOfDate ? UpdateCapacityExitCode.OUTOFDATE_PACKAGE : UpdateCapacityExitCode.ERROR_SUCCESS);
        }

        public LastErrorInfo GetLastError()
        {
            return _lastError;
        }

        private bool Fail(string message, UpdateCapacityExitCode exitCode)
        {
            LoggerHost.Current.Logger.Error($"{message} ({exitCode})");
            // The program cannot go on without firmware rows.
            _lastError = new LastErrorInfo(message, exitCode, true);
            return false;
        }

        private void OnMessage(string message)
        {
            MessageHappened?.Invoke(this, new MessageEventArgs(message));
        }
    }
}

using System;
using System.IO;
using System.Threading.Tasks;
using NORSAVEX.Model;
using NORSAVEX.Presentation;
using NORSAVEX.Utility;

namespace NORSAVEX.ViewModel
{
    /// <summary>
    /// The USB hub the firmware components sit behind: its settings, its connection, the package
    /// version it holds, and waking the components.
    /// </summary>
    public class HubDeviceViewModel : ViewModelBase
    {
        private readonly string _settingPath;
        private HubRawData _setting;
        private IHubControl _hubControl;
        private LastErrorInfo _lastError;
        private Version _installedPackageVersion;

        /// <param name="settingPath">The hub settings, relative to the program's folder.</param>
        public HubDeviceViewModel(string settingPath = "HubSetting.xml")
        {
            _settingPath = settingPath;
        }

        public event EventHandler<MessageEventArgs> MessageHappened;

        public bool IsReady { get; private set; }

        public string FWConfigPath => _setting?.FWConfigPath;

        public int CombinationID { get; private set; }

        /// <summary>
        /// The package version the hub holds; null with no hub.
        /// </summary>
        public Version InstalledPackageVersion
        {
            get => _installedPackageVersion;
            private set
            {
                _installedPackageVersion = value;
                NotifyPropertyChanged(nameof(InstalledPackageVersion));
            }
        }

        /// <summary>
        /// The package version this installer writes to the hub.
        /// </summary>
        public Version PackageVersion => _setting?.PackageVersion;

        public bool SkipMatchModelName => _setting?.SkipMatchModelName == true;

        public bool CanUpdatePackageVersion => _hubControl != null && InstalledPackageVersion != PackageVersion;

        /// <summary>
        /// Reads the settings; then, unless under unit test, where there is no hub, detects and
        /// connects the hub, reads what it holds and wakes the components.
        /// </summary>
        public async Task<bool> InitHub(bool isUnitTest)
        {
            OnMessage("Reading the hub settings...");
            if (!Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _settingPath).TryDeserialize(out _setting))
                return Fail("Fail to read the hub settings.", UpdateCapacityExitCode.ERROR_WRONG_XML_PACKAGE, true);
            NotifyPropertyChanged(nameof(PackageVersion));

            if (!isUnitTest)
            {
                OnMessage("Detecting the hub...");
                if (!ControlBuildManager.Current.TryCreate(new PlatformPath("USBLib", _setting.USBPath64, _setting.USBPath86), out USBLibControl usbControl, out _) ||
                    !ControlBuildManager.Current.TryCreate(new PlatformPath("Hub", _setting.HubPath64, _setting.HubPath86), out IHubControl hubControl, out _))
                    return Fail("Fail to load the hub libraries.", UpdateCapacityExitCode.ERROR_WRONG_DLL_PACKAGE, true);

                int vendorId = _setting.VendorID.ParseHexNumber();
                int productId = _setting.ProductID.ParseHexNumber();
                if (usbControl.FindDevice(vendorId, productId) != ReturnTyp.Success)
                    return Fail("Cannot detect the hub. Please connect it and start again.", UpdateCapacityExitCode.ERROR_CANNOT_DETECT_DEVICE, false);

                OnMessage("Connecting the hub...");
                if (hubControl.Connect(vendorId, productId) != ReturnTyp.Success ||
                    hubControl.GetCombinationID(out int combinationId) != ReturnTyp.Success ||
                    hubControl.GetPackageVersion(out Version installedPackageVersion) != ReturnTyp.Success)
                    return Fail("Cannot connect the hub. Please reconnect it and start again.", UpdateCapacityExitCode.ERROR_CANNOT_CONNECT_DEVICE, false);

                _hubControl = hubControl;
                CombinationID = combinationId;
                InstalledPackageVersion = installedPackageVersion;
                await WakeComponents(false);
            }

            IsReady = true;
            return true;
        }

        /// <summary>
        /// Writes the package version to the hub and, on success, holds it as installed.
        /// </summary>
        public async Task<bool> SetPackageVersion()
        {
            var packageVersion = PackageVersion;
            bool result = await Task.Run(() => _hubControl.SetPackageVersion(packageVersion) == ReturnTyp.Success);
            if (result)
                InstalledPackageVersion = packageVersion;
            else
                LoggerHost.Current.Logger.Error($"Fail to set the package version {packageVersion}.");
            return result;
        }

        /// <summary>
        /// Turns the components on through the turn-on library; under unit test there is no hub and
        /// nothing to wake.
        /// </summary>
        public async Task WakeComponents(bool isUnitTest)
        {
            if (isUnitTest)
                return;

            if (ControlBuildManager.Current.TryCreate(_setting.TurnOnControl.ToPlatform(), out ITurnOnControl control) &&
                !await Task.Run(() => control.TurnOnFirmware()))
                LoggerHost.Current.Logger.Error("Fail to turn the firmware components on.");
        }

        public async Task Finalize()
        {
            if (_hubControl != null)
                await Task.Run(() => _hubControl.Disconnect());
        }

        public LastErrorInfo GetLastError()
        {
            return _lastError;
        }

        private bool Fail(string message, UpdateCapacityExitCode exitCode, bool isShutdown)
        {
            LoggerHost.Current.Logger.Error($"{message} ({exitCode})");
            _lastError = new LastErrorInfo(message, exitCode, isShutdown);
            return false;
        }

        private void OnMessage(string message)
        {
            MessageHappened?.Invoke(this, new MessageEventArgs(message));
        }
    }
}

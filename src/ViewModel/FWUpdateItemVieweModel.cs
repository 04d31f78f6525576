/*
 * Wraps one firmware package entry for an update view. At construction it loads a firmware control
 * from the package's Path64 or Path86. It then exposes async steps that call that control on a
 * worker thread, each bounded by a timeout from the package data. Every step writes Status,
 * CustomerMessage and IsError, which are published through change notifications, and failing
 * results also set the process exit code. GetInstalledFirmwareInfo compares against FWVersion, so
 * a version state is only computed once GetPackagedFirmwareInfo has stored a valid packaged
 * version.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NORSAVEX.Model;
using NORSAVEX.Presentation;
using NORSAVEX.Properties;
using NORSAVEX.Utility;

namespace NORSAVEX.ViewModel
{
    public class FWUpdateItemVieweModel : ViewModelBase
    {
        /// <summary>
        /// Package description given at construction and never replaced; it supplies the paths,
        /// timeouts, delays, the expected Version and ForceUpdate.
        /// </summary>
        private readonly FirmwareRawData _rawData;

        /// <summary>
        /// Set only by Init; it stays null when loading fails, which is why every call through it
        /// is guarded by IsValidDll.
        /// </summary>
        private IFirmwareControl _control;

        /// <summary>
        /// True only after Init created the control; when false, each device step skips the control
        /// and yields false or FirmwareResult.Empty instead.
        /// </summary>
        public bool IsValidDll { get; private set; }

        private string _status;
        public string Status
        {
            get { return _status; }
            private set
            {
                if (_status != value)
                {
                    _status = value;
                    NotifyPropertyChanged(nameof(Status));
                }
            }
        }

        private TaskStatus _taskStatus = TaskStatus.Normal;
        public TaskStatus TaskStatus
        {
            get { return _taskStatus; }
            set
            {
                if (!Equals(this._taskStatus, value))
                {
                    this._taskStatus = value;
                    NotifyPropertyChanged(nameof(TaskStatus));
                }
            }
        }

        private string _customerMessage;
        public string CustomerMessage
        {
            get { return _customerMessage; }
            private set
            {
                if (_customerMessage != value)
                {
                    // Empty text is stored as null, so a blank message from the control reads the
                    // same as no message.
                    _customerMessage = string.IsNullOrEmpty(value) ? null : value;
                    NotifyPropertyChanged(nameof(CustomerMessage));
                }
            }
        }

        /// <summary>
        /// Starts as FILEERROR and changes only in UpdateVersionState, so CanInstall stays false
        /// until an installed version has been read.
        /// </summary>
        public UpdateState VersionState { get; private set; }

        public bool GUIForeUpdate { get; internal set; }

        public bool CanInstall
        {
            get
            {
                // && binds tighter than ||, so ForceUpdate only widens the NEWER and UPTODATE
                // cases, while GUIForeUpdate alone allows any state. Example: UPTODATE with both
                // flags false gives false, and with ForceUpdate true gives true, provided
                // EnableInstall holds.
                return (this.VersionState == UpdateState.OUTOFDATE
                     || this._rawData.ForceUpdate && (this.VersionState == UpdateState.NEWER || this.VersionState == UpdateState.UPTODATE)
                     || this.GUIForeUpdate)
                       && this.EnableInstall;
            }
        }

        public bool IsValidInstall
        {
            get
            {
                return this.VersionState != UpdateState.FILEERROR
                    && this.VersionState != UpdateState.DEVICENOTREADY
                    && this.EnableInstall;
            }
        }

        public bool EnableInstall
        {
            // Both the packaged and the installed version must have been read as valid; either
            // being null blocks CanInstall and IsValidInstall.
            get { return FWVersion != null && InstalledFWVersion != null; }
        }

        private FWVersion _installedFWVersion;
        public FWVersion InstalledFWVersion
        {
            get { return _installedFWVersion; }
            private set
            {
                if (!ReferenceEquals(this._installedFWVersion, value))
                {
                    _installedFWVersion = value;
                    NotifyPropertyChanged(nameof(InstalledFWVersion));
                }
            }
        }

        private FWVersion _fwVersion;
        public FWVersion FWVersion
        {
            get { return _fwVersion; }
            private set
            {
                if (!ReferenceEquals(this._fwVersion, value))
                {
                    _fwVersion = value;
                    NotifyPropertyChanged(nameof(FWVersion));
                }
            }
        }

        public string Title
        {
            // Falls back to the DLL file name without its extension when DisplayName is empty; for
            // example, a path ending in Dock.dll gives Dock.
            get { return string.IsNullOrEmpty(_rawData.DisplayName) ? GetTitle() : _rawData.DisplayName; }
        }

        /// <summary>
        /// Any exception from the path handling is logged and turned into "N/A", so reading Title
        /// does not throw.
        /// </summary>
        private string GetTitle()
        {
            try
            {
                string path = _rawData.Path64;

                if (!AssemblyExtension.Is64BitProcess)
                    path = _rawData.Path86;

                return Path.GetFileNameWithoutExtension(path);
            }
            catch (Exception e)
            {
                LoggerHost.Current.Logger.Error(@"Fail to GetTitle", e);
                return "N/A";
            }
        }

        private bool _isError;
        public bool IsError
        {
            get => _isError;
            // Assigning IsError always replaces TaskStatus with Error or Normal, overriding any
            // status set just before it.
            private set
            {
                _isError = value;
                TaskStatus = _isError ? TaskStatus.Error : TaskStatus.Normal;
            }
        }

        public FWUpdateItemVieweModel(FirmwareRawData rawData)
        {
            // FILEERROR is set before Init, so an item whose DLL fails to load can never report
            // itself installable.
            VersionState = UpdateState.FILEERROR;
            _rawData = rawData;
            Init();
        }

        private void Init()
        {
            try
            {
                // A missing or invalid package leaves _control null and IsValidDll false; the item
                // still exists, but every device step short-circuits.
                if (_rawData == null || !_rawData.CheckValid(out var _))
                {
                    LoggerHost.Current.Logger.Error($"Firmware xml is invalid, name:{_rawData?.DisplayName ?? "N/A"}.");
                    return;
                }

                var path = new PlatformPath(this._rawData.DisplayName, this._rawData.Path64, this._rawData.Path86);
                if (ControlBuildManager.Current.TryCreate(path, out IFirmwareControl control))
                {
                    this._control = control;
                    IsValidDll = true;
                }
                else
                {
                    LoggerHost.Current.Logger.Error($"Fail to load dll, name:{_rawData?.DisplayName ?? "N/A"}.");
                }
            }
            catch (Exception e)
            {
                // Loading errors are logged rather than rethrown, so construction always
                // completes.
                LoggerHost.Current.Logger.Error($"Fail to init {Title}", e);
            }
        }

        /// <summary>
        /// Returns true when the control reports success within the allowed time. A false from the
        /// control, an unloaded DLL or a timeout all end with IsError set and an error Status.
        /// </summary>
        public async Task<bool> InitializeDevice(bool wakeDevice)
        {
            Status = LanguageProvider.Current["Status_Loading"];
            try
            {
                if (wakeDevice)
                {
                    // There is a chance that the device need some time to wake up. add delay
                    await AssemblyExtension.DelayAsync(this._rawData.TurnOnDelay);
                    // After the initial wait, the call is tried up to MaxTries times in all, with
                    // TurnOnDelay between attempts. Each attempt is bounded by InitialTimeout.
                    IsError = !await AssemblyExtension.RetryOnFaultAsync(() => AssemblyExtension.WaitAsync(() => Task.Run(() => IsValidDll ? this._control.InitializeDevice() : false), this._rawData.InitialTimeout), Settings.Default.MaxTries, this._rawData.TurnOnDelay);
                }
                else
                {
                    // Without waking, a single attempt is made, bounded by InitialTimeout.
                    IsError = !await AssemblyExtension.WaitAsync(() => Task.Run(() => IsValidDll ? this._control.InitializeDevice() : false), this._rawData.InitialTimeout);
                }

                if (IsError)
                {
                    // StatusResult also sets Environment.ExitCode to the cannot-connect code here.
                    Status = StatusResult(HPFI_RESULT.HPFI_RESULT_DEVICE_NOT_CONNECTED);
                }
                else
                {
                    Status = null;
                }
            }
            catch (TimeoutException)
            {
                Status = StatusResult(HPFI_RESULT.HPFI_RESULT_TIMEOUT);
                LoggerHost.Current.Logger.Error($"Fail to {nameof(InitializeDevice)} [{this._rawData.DisplayName}]. {HPFI_RESULT.HPFI_RESULT_TIMEOUT}");
                IsError = true;
            }

            return !IsError;
        }

        /// <summary>
        /// Follows the same pattern as InitializeDevice, but chooses between retrying and a single
        /// attempt based on TurnOnDelay rather than on a caller flag, and it does not set a loading
        /// Status first.
        /// </summary>
        public async Task<bool> FinalizeDevice()
        {
            try
            {
                if (this._rawData.TurnOnDelay > 0)
                {
                    // There is a chance that the device need some time to wake up. add delay
                    await AssemblyExtension.DelayAsync(this._rawData.TurnOnDelay);
                    IsError = !await AssemblyExtension.RetryOnFaultAsync(() => AssemblyExtension.WaitAsync(() => Task.Run(() => IsValidDll ? this._control.FinalizeDevice() : false), this._rawData.InitialTimeout), Settings.Default.MaxTries, this._rawData.TurnOnDelay);
                }
                else
                {
                    IsError = !await AssemblyExtension.WaitAsync(() => Task.Run(() => IsValidDll ? this._control.FinalizeDevice() : false), this._rawData.InitialTimeout);
                }

                if (IsError)
                {
                    Status = StatusResult(HPFI_RESULT.HPFI_RESULT_DEVICE_NOT_CONNECTED);
                }
                else
                {
                    Status = null;
                }
            }
            catch (TimeoutException)
            {
                Status = StatusResult(HPFI_RESULT.HPFI_RESULT_TIMEOUT);
                LoggerHost.Current.Logger.Error($"Fail to {nameof(FinalizeDevice)} [{this._rawData.DisplayName}]. {HPFI_RESULT.HPFI_RESULT_TIMEOUT}");
                IsError = true;
            }

            return !IsError;
        }

        public async Task<bool> GetPackagedFirmwareInfo()
        {
            Status = LanguageProvider.Current["Status_ReadingPackaged"];
            FirmwareResult info;

            try
            {
                // Passes the configured Version to the control; an unloaded DLL yields
                // FirmwareResult.Empty instead.
                info = await AssemblyExtension.WaitAsync(() => Task.Run(() => IsValidDll ? this._control.GetPackagedFirmwareInfo(this._rawData.Version) : FirmwareResult.Empty), this._rawData.PackageVersionTimeout);
            }
            catch (TimeoutException)
            {
                info = new FirmwareResult(HPFI_RESULT.HPFI_RESULT_TIMEOUT);
                LoggerHost.Current.Logger.Error($"Fail to {nameof(GetPackagedFirmwareInfo)} [{this._rawData.DisplayName}]. {HPFI_RESULT.HPFI_RESULT_TIMEOUT}");
            }

            // FWVersion changes only on success, so a failed read keeps whatever an earlier call
            // stored; an invalid version is stored as null, which disables installing.
            if (info.Result == HPFI_RESULT.HPFI_RESULT_SUCCESS)
            {
                FWVersion = info.FWVersion == null || !info.FWVersion.IsVaild
                    ? null
                    : info.FWVersion;
            }

            // On success StatusResult returns an empty string, which clears the reading text; on
            // failure it also sets the exit code.
            Status = StatusResult(info.Result);
            CustomerMessage = info.ErrorMsg;
            IsError = info.IsError;
            return !info.IsError;
        }

        public async Task<bool> GetInstalledFirmwareInfo(bool wakeDevice)
        {
            Status = LanguageProvider.Current["Status_ReadingInstalled"];
            FirmwareResult info;

            try
            {
                // There is a chance that the device need some time to wake up. add delay
                if (wakeDevice)
                {
                    // Retries up to MaxTries with TurnOnDelay between attempts, but unlike
                    // InitializeDevice there is no wait before the first attempt.
                    info = await AssemblyExtension.RetryOnFaultAsync(() => AssemblyExtension.WaitAsync(() => Task.Run(() => IsValidDll ? this._control.GetInstalledFirmwareInfo() : FirmwareResult.Empty), this._rawData.InstallVersionTimeout), Settings.Default.MaxTries, this._rawData.TurnOnDelay);
                }
                else
                {
                    info = await AssemblyExtension.WaitAsync(() => Task.Run(() => IsValidDll ? this._control.GetInstalledFirmwareInfo() : FirmwareResult.Empty), this._rawData.InstallVersionTimeout);
                }
            }
            catch (TimeoutException)
            {
                info = new FirmwareResult(HPFI_RESULT.HPFI_RESULT_TIMEOUT);
                LoggerHost.Current.Logger.Error($"Fail to {nameof(GetInstalledFirmwareInfo)} [{this._rawData.DisplayName}]. {HPFI_RESULT.HPFI_RESULT_TIMEOUT}");
            }

            // Set first, so that the warning below keeps its TaskStatus.
            IsError = info.IsError;
            if (info.Result == HPFI_RESULT.HPFI_RESULT_SUCCESS)
            {
                InstalledFWVersion = info.FWVersion == null || !info.FWVersion.IsVaild
                    ? null
                    : info.FWVersion;

                // Computes VersionState and its Status text; when either version is missing or
                // invalid, this also sets IsError to false, which resets TaskStatus to Normal.
                UpdateVersionState(InstalledFWVersion, FWVersion);
                // A packaged version that differs from the configured Version replaces the version
                // Status with a warning naming the configured version. TaskStatus is set after
                // UpdateVersionState so that the warning is not reset.
                if (this.FWVersion != null && this._rawData.Version.CompareTo(this.FWVersion.Version) != 0)
                {
                    Status = string.Format(LanguageProvider.Current["Error_UnexpectedVersion"], this._rawData.Version);
                    TaskStatus = TaskStatus.Warming;
                }
            }
            else
            {
                Status = StatusResult(info.Result);
                CustomerMessage = info.ErrorMsg;
            }

            return !info.IsError;
        }

        public async Task<bool> Install()
        {
            Status = LanguageProvider.Current["Status_Installing"];
            // The package setting and the GUI choice are combined into the single force flag
            // passed to the control.
            var forceUpdate = this._rawData.ForceUpdate || this.GUIForeUpdate;
            FirmwareResult info;

            try
            {
                info = await AssemblyExtension.WaitAsync(() => Task.Run(() => IsValidDll ? this._control.Install(forceUpdate) : FirmwareResult.Empty), this._rawData.InstallTimeout);
            }
            catch (TimeoutException)
            {
                info = new FirmwareResult(HPFI_RESULT.HPFI_RESULT_TIMEOUT);
                LoggerHost.Current.Logger.Error($"Fail to {nameof(Install)} [{this._rawData.DisplayName}]. {HPFI_RESULT.HPFI_RESULT_TIMEOUT}");
            }

            // On failure this leaves the error text and the exit code in place; on success it
            // returns an empty string, which the Installed message replaces below.
            Status = StatusResult(info.Result);
            CustomerMessage = info.ErrorMsg;
            IsError = info.IsError;
            if (!IsError)
            {
                Status = LanguageProvider.Current["Installed"];
            }

            return !IsError;
        }

        private void UpdateVersionState(FWVersion installed, FWVersion @new)
        {
            // Null or invalid on either side counts as not applicable rather than as an error:
            // FILEERROR keeps installing disabled, while IsError false shows a Normal task status.
            if (installed == null || @new == null || !@new.IsVaild || !installed.IsVaild)
            {
                Status = LanguageProvider.Current["NotApplicable"];
                VersionState = UpdateState.FILEERROR;
                IsError = false;
            }
            else if (installed.CompareTo(@new) == 0)
            {
                VersionState = UpdateState.UPTODATE;
                Status = LanguageProvider.Current["UpToDate"];
            }
            else if (installed.CompareTo(@new) > 0)
            {
                VersionState = UpdateState.NEWER;
                Status = LanguageProvider.Current["Newer"];
            }
            else
            {
                VersionState = UpdateState.OUTOFDATE;
                Status = LanguageProvider.Current["OutOfDate"];
            }
        }

        /// <summary>
        /// Maps a control result to localized text and, as a side effect, sets the process exit
        /// code. SUCCESS and any unlisted result return an empty string and leave the exit code
        /// untouched, so the last failing step decides the exit code.
        /// </summary>
        private string StatusResult(HPFI_RESULT result)
        {
            var msg = string.Empty;

            switch (result)
            {
                case HPFI_RESULT.HPFI_RESULT_DEVICE_DRIVER_MISSING:
                    Environment.ExitCode = (int)UpdateCapacityExitCode.ERROR_FAILED;
                    msg = LanguageProvider.Current["Error_DriverMissing"];
                    break;

                case HPFI_RESULT.HPFI_RESULT_DEVICE_DRIVER_OUT_OF_DATE:
                    Environment.ExitCode = (int)UpdateCapacityExitCode.OUTOFDATE_PACKAGE;
                    msg = LanguageProvider.Current["Error_DriverOutOfDate"];
                    break;

                case HPFI_RESULT.HPFI_RESULT_DEVICE_NOT_CONNECTED:
                    Environment.ExitCode = (int)UpdateCapacityExitCode.ERROR_CANNOT_CONNECT_DEVICE;
                    msg = LanguageProvider.Current["Error_NotConnected"];
                    break;

                case HPFI_RESULT.HPFI_RESULT_FAILED:
                    Environment.ExitCode = (int)UpdateCapacityExitCode.ERROR_CANNOT_CONNECT_DEVICE;
                    msg = LanguageProvider.Current["Error_ReadInstalled_Failed"];
                    break;

                case HPFI_RESULT.HPFI_RESULT_PACKAGED_FIRMWARE_MISSING:
                    Environment.ExitCode = (int)UpdateCapacityExitCode.ERROR_FAILED;
                    msg = LanguageProvider.Current["Error_ReadPackaged_FirmwareMissing"];
                    break;

                case HPFI_RESULT.HPFI_RESULT_PREREQUISITE_NEEDED:
                    Environment.ExitCode = (int)UpdateCapacityExitCode.ERROR_FAILED;
                    msg = LanguageProvider.Current["Error_ReadInstalled_Prereq"];
                    break;

                case HPFI_RESULT.HPFI_RESULT_TIMEOUT:
                    Environment.ExitCode = (int)UpdateCapacityExitCode.ERROR_FAILED;
                    msg = LanguageProvider.Current["Error_Timeout"];
                    break;

                case HPFI_RESULT.HPFI_RESULT_VERSION_UNAVAILABLE:
                    Environment.ExitCode = (int)UpdateCapacityExitCode.ERROR_FAILED;
                    msg = LanguageProvider.Current["Error_VersionUnavailable"];
                    break;
            }

            return msg;
        }

        public async Task PostDelay()
        {
            if (this._rawData.PostDelay > 0)
            {
                // PostDelay is in seconds; for example, 3 becomes 3000 ms for Task.Delay, and zero
                // or a negative value skips the wait.
                var delayTime = this._rawData.PostDelay * 1000;
                await Task.Delay(delayTime).ConfigureAwait(false);
            }
        }
    }
}

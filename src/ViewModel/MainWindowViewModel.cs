using System;
using System.Linq;
using System.Windows.Input;
using NORSAVEX.Model;
using NORSAVEX.Presentation;
using NORSAVEX.Utility;

namespace NORSAVEX.ViewModel
{
    /// <summary>
    /// The default view using MVVM in WPF
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        public MainWindowViewModel(ParameterInfo info)
        {
            // init command
            ExitCommand = new RelayCommand(OnCommandExit, CanExecuteExit);
            InstallCommand = new RelayCommand(OnCommandInstall, CanExecuteInstall);
            SelectForceInstallCommand = new RelayCommand(OnCommandSelectForceInstall, CanExecuteSelectForceInstall);
            UpdatePackageVersionCommand = new RelayCommand(OnCommandUpdatePackageVersion, CanExecuteUpdatePackageVersion);

            // create object
            _hub = new HubDeviceViewModel();
            _fwUpdater = new FWUpdateMainVieweModel();                        

            // register for message happened
            _hub.MessageHappened += OnMessageHappened;
            // Both sources share one handler, so the most recent message from either wins.
            // Unsubscribed in DisposeManagedResources.
            _fwUpdater.MessageHappened += OnMessageHappened;

            // init parameter
            SetParameterInfo(info);
        }

        /// <summary>
        /// Fires when this windows is hidden.
        /// </summary>
        public event EventHandler WindowsHidden;

        private void NotifyWindowHidden()
        {
            WindowsHidden?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// be allowed to update package version, it should check both fw mismatch version and whether the hub can update the package version.
        /// </summary>
        public bool IsShowUpdatePackageVersionUI => CheckUpdatePackageVersion();

        /// <summary>
        /// Is the package version updating.
        /// </summary>
        private bool IsPackageVersionUpdating { get; set; }

        private readonly HubDeviceViewModel _hub;
        private readonly FWUpdateMainVieweModel _fwUpdater;
        private string _currentStatus;
        private bool _isBusying;

        /// <summary>
        /// Is installer running in silent mode.
        /// </summary>
        public bool IsSilentMode { get; private set; }

        /// <summary>
        /// Exit the process after the operator operates.
        /// </summary>        
        public bool IsCheckVersion { get; private set; }

        /// <summary>
        /// Will exit this process after checking firmware and perform auto installing firmware if they are non to date.
        /// </summary>
        public bool AutoInstall { get; private set; }

        #region Public Properties

        #region Model
        /// <summary>
        /// Gets support device to install firmware.
        /// </summary>
        public HubDeviceViewModel Hub => _hub;

        /// <summary>
        /// Gets main updater.
        /// </summary>
        public FWUpdateMainVieweModel MainFWUpdater => _fwUpdater;

        #endregion Model        

        #region HealthMessage

        /// <summary>
        /// Gets or sets current status(HealthMessage).
        /// </summary>
        public string CurrentStatus
        {
            get => _currentStatus;
            private set
            {
                if (_currentStatus != value)
                {
                    _currentStatus = value;
                    NotifyPropertyChanged("CurrentStatus");
                }
            }
        }
        #endregion HealthMessage

        #region Command
        /// <summary>
        ///  Gets a value signify if the check box status. (command is force all or not.)
        /// </summary>
        private bool IsFoceAll { get; set; }

        private bool _isCheckForceAll = false;
        /// <summary>
        /// Gets or sets value to determine the install or update operator in forcing mode.
        /// </summary>
        public bool IsCheckForceAll
        {
            get
            {
                return _isCheckForceAll;
            }
            set
            {
                // Notifies on every set, even when the value is unchanged.
                _isCheckForceAll = value;
                NotifyPropertyChanged("IsCheckForceAll");
            }
        }

        /// <summary>
        /// hidden the force all button in the forcing mode.
        /// </summary>
        public bool HideForceAllButton => AutoInstall || !MainFWUpdater.ForceAllowed;

        #endregion Command        

        #region State
        /// <summary>
        /// combine IsBusying while doing heavy task.
        /// </summary>
        private TaskStatus _taskStatus = TaskStatus.Normal;

        /// <summary>
        /// Get or set status of current overview.
        /// </summary>
        public TaskStatus TaskStatus
        {
            get => _taskStatus;
            set
            {
                if (_taskStatus != value)
                {
                    _taskStatus = value;
                    NotifyPropertyChanged("TaskStatus");
                }
            }
        }

        /// <summary>
        /// Gets a value signify if the firmware installation is complete.
        /// </summary>
        public bool IsInstalled { get; private set; }

        /// <summary>
        /// Gets a value signify if the program is busy.
        /// </summary>
        public bool IsBusying
        {
            get => _isBusying;
            private set
            {
                if (_isBusying != value)
                {
                    _isBusying = value;
                    NotifyPropertyChanged("IsBusying");
                }
            }
        }

        /// <summary>
        /// Gets a value signify if the program is loading configurations.
        /// </summary>
        private bool IsLoading { get; set; }
        #endregion State

        #region Relay Command
        /// <summary>
        /// Gets command of exit application command.
        /// </summary>
        public ICommand ExitCommand { get; }

        /// <summary>
        /// Sets IsInstalled so a pending or repeated install returns early, and sets IsBusying so
        /// CanExecuteExit blocks a second exit. The window is hidden before the device finalization
        /// awaits run.
        /// </summary>
        private async void OnCommandExit(object obj)
        {
            // be sure to restore system sleep no matter what exception happened.
            SystemSleep.RestoreForCurrentThread();
            IsBusying = true;
            IsInstalled = true;
            NotifyWindowHidden();
            // Finalization runs only when both hub and updater report ready, updater first and hub
            // second.
            if (Hub.IsReady && MainFWUpdater.IsReady)
            {
                await MainFWUpdater.FinalizeDevice();
                await Hub.Finalize();
            }

            System.Windows.Application.Current.Shutdown();
        }

        private bool CanExecuteExit(object obj)
        {
            return !IsLoading && !IsBusying;
        }

        /// <summary>
        /// Gets command of install firmware.
        /// </summary>
        public ICommand InstallCommand { get; }

        /// <summary>
        /// Async void handler. IsInstalled is set before the first await and is never reset, so an
        /// install runs at most once per process and a second click during the await returns here.
        /// </summary>
        private async void OnCommandInstall(object obj)
        {
            if (IsBusying || IsInstalled)
                return;

            IsInstalled = true;
            IsBusying = true;
            // IsInstalled is an auto-property, so its change is raised by hand.
            NotifyPropertyChanged("IsInstalled");

            // install all select firmware.
            if (!await MainFWUpdater.InstallFirmware(IsCheckForceAll || IsFoceAll))
            {
                TaskStatus = TaskStatus.Error;
                CurrentStatus = LanguageProvider.Current["Status_InstallFailed"];
                // A row's failure may have set its own code already; otherwise the exit shows failure.
                if (Environment.ExitCode == 0)
                {
                    Environment.ExitCode = (int)UpdateCapacityExitCode.ERROR_FAILED;
                }
            }
            else
            {
                CurrentStatus = LanguageProvider.Current["Status_InstallComplete"];
                
                // update package version.
                if (!DebugerConditional.Current.IsUnitTest)
                {
                    // Package version is written only after a successful install and never under
                    // unit test. A failure replaces the completion message.
                    if (!await Hub.SetPackageVersion())
                    {
                        CurrentStatus = "Fail to update the package version.";
                    }
                }

                // wake up all components
                await Hub.WakeComponents(false);
            }

            // Cleared before the automatic exit. OnCommandExit sets it again.
            IsBusying = false;

            // auto exit if in silent mode or auto install mode.
            if (IsSilentMode || AutoInstall)
            {
                // Silent and auto modes exit even after a failed install, so the error status is
                // never seen by a user.
                ExitCommand.Execute(null);
            }

            //Tell command manager, we will check to see if we can execute command
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Any item in error disables install, even when forcing. Otherwise at least one item must
        /// be installable, or force must be checked with a valid item.
        /// </summary>
        private bool CanExecuteInstall(object obj)
        {
            if (IsInstalled)
                return false;

            if (MainFWUpdater.UpdateItemArray.Any(p => p.IsError))
            {
                return false;
            }
            return MainFWUpdater.UpdateItemArray.Any(p => p.CanInstall) 
                || (IsCheckForceAll && MainFWUpdater.UpdateItemArray.Any(p => p.IsValidInstall));                              //since this command will enable by the check of force install.
        }

        /// <summary>
        /// Gets command of selecting force install or not.
        /// </summary>
        public ICommand SelectForceInstallCommand { get; }

        private bool CanExecuteSelectForceInstall(object obj)
        {
            return MainFWUpdater.UpdateItemArray.Any(p => p.EnableInstall) && !IsBusying && !IsLoading;
        }

        private void OnCommandSelectForceInstall(object obj)
        {
            // Only a bool parameter changes the items. Any other parameter just refreshes the
            // package-version UI.
            if (obj is bool forceInstall)
            {
                foreach (var item in MainFWUpdater.UpdateItemArray)
                {
                    item.GUIForeUpdate = forceInstall;
                }

                //Tell command manager, we will check to see if we can execute command
                CommandManager.InvalidateRequerySuggested();
            }

            // check the status of package version
            NotifyPropertyChanged("IsShowUpdatePackageVersionUI");
        }

        /// <summary>
        /// Gets command of update package version.
        /// </summary>
        public ICommand UpdatePackageVersionCommand { get; }

        private bool CanExecuteUpdatePackageVersion(object param)
        {
            return !IsPackageVersionUpdating && Hub.CanUpdatePackageVersion;
        }

        /// <summary>
        /// The whole command does nothing under unit test.
        /// </summary>
        private async void OnCommandUpdatePackageVersion(object param)
        {
            // update package version.
            if (!DebugerConditional.Current.IsUnitTest)
            {
                IsPackageVersionUpdating = true;
                CurrentStatus = "Update the package version...";

                if (await Hub.SetPackageVersion())
                {
                    CurrentStatus = "Success to update the package version.";
                }
                else
                {
                    CurrentStatus = "Fail to update the package version.";
                }

                IsPackageVersionUpdating = false;
                NotifyPropertyChanged("IsShowUpdatePackageVersionUI");
            }
        }
        #endregion Relay Command

        #endregion Public Properties        

        #region Private Method

        /// <summary>
        /// to verify the overall message(healthy message)
        /// </summary>
        private void OnMessageHappened(object sender, MessageEventArgs e)
        {
            CurrentStatus = e.Message;
        }

        /// <summary>
        /// to verify the process of updating package version.
        /// </summary>
        public bool CheckUpdatePackageVersion()
        {
            // With an empty item array All returns true, so only the hub flag and the unit-test
            // check decide.
            return MainFWUpdater.UpdateItemArray.All(p => !p.CanInstall) && Hub.CanUpdatePackageVersion && !DebugerConditional.Current.IsUnitTest;
        }
        #endregion Private Method        

        #region Public Method

        /// <summary>
        /// Init all internal component in load.
        /// </summary>
        public async void Init()
        {
            // Sleep prevention is undone in OnCommandExit and in HandleError when it shuts down.
            SystemSleep.PreventForCurrentThread(true);

            IsLoading = true;
            try
            {
                // check the status of the files
                if (!DebugerConditional.Current.IsDebug && !FileValidator.Current.VerifyFiles())
                {
                    HandleError(LanguageProvider.Current["Error_Configuration"], (int)UpdateCapacityExitCode.ERROR_WRONG_XML_PACKAGE, true);
                }
                else
                {
                    //init hardware device
                    if (await Hub.InitHub(DebugerConditional.Current.IsUnitTest))
                    {
                        // re-init once we detect the firmware device
                        if (MainFWUpdater.Init(Hub.FWConfigPath,
                                               Hub.CombinationID,
                                               Hub.InstalledPackageVersion,
                                               Hub.PackageVersion,
                                               DebugerConditional.Current.IsUnitTest,
                                               Hub.SkipMatchModelName,
                                               IsFoceAll))
                        {
                            #region Success Processing
                            // ready to init FW Devices
                            await MainFWUpdater.InitDevices();

                            // check to show update package version UI
                            NotifyPropertyChanged("IsShowUpdatePackageVersionUI");

                            // Under unit test every item is forced and the check box is set.
                            if (DebugerConditional.Current.IsUnitTest)
                            {
                                SelectForceInstallCommand.Execute(true);
                                IsCheckForceAll = true;
                            }
                            #endregion Success Processing

                            // only install start
                            #region Only install

                            if (IsCheckVersion && Environment.ExitCode == 0)
                            {
                                var exitCode = MainFWUpdater.CheckVersion();
                                System.Windows.Application.Current.Shutdown(exitCode);
                            }
                            else
                            {
                                NotifyPropertyChanged("HideForceAllButton");

                                // auto install start.
                                if (IsSilentMode || AutoInstall)
                                {
                                    InstallCommand.Execute(null);
                                }
                            }
                            #endregion Only install
                        }
                        else
                        {
                            #region Firmware Error Processing
                            HandleError(MainFWUpdater.GetLastError());
                            #endregion Firmware Error Processing
                        }
                    }
                    else
                    {
                        var error = Hub.GetLastError();
                        // Detect and connect failures only show their message. ExitCode is not set
                        // and the window stays open, unlike other hub errors, which go through
                        // HandleError.
                        if (error.ExitCode == UpdateCapacityExitCode.ERROR_CANNOT_DETECT_DEVICE ||
                            error.ExitCode == UpdateCapacityExitCode.ERROR_CANNOT_CONNECT_DEVICE)
                        {
                            CurrentStatus = error.Message;
                        }
                        else
                        {
                            #region Hub Error Processing
                            HandleError(Hub.GetLastError());
                            #endregion Hub Error Processing
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged and shown, but ExitCode is not set here. Silent and
                // auto modes still exit.
                LoggerHost.Current.Logger.Error("Fail to Init", ex);
                CurrentStatus = LanguageProvider.Current["Error_Unexpected"];

                if (IsSilentMode || AutoInstall)
                {
                    ExitCommand.Execute(null);
                }                
            }
            finally
            {
                // Runs on every path so Exit and force selection, which check IsLoading,
                // re-evaluate.
                IsLoading = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void SetParameterInfo(ParameterInfo info)
        {
            IsSilentMode = info.IsSilentMode;
            IsFoceAll = info.IsFoceAll;
            AutoInstall = info.IsAutoInstall;
            IsCheckVersion = info.IsCheckVersion;
        }

        protected override void DisposeManagedResources()
        {
            Hub.MessageHappened -= OnMessageHappened;
            MainFWUpdater.MessageHappened -= OnMessageHappened;

            base.DisposeManagedResources();
        }        

        private void HandleError(LastErrorInfo info)
        {
            HandleError(info.Message, (int)info.ExitCode, info.IsShutdown);
        }

        /// <summary>
        /// Always records the exit code. Without isShutdown the error only sets ExitCode and the UI
        /// keeps running. The message box is skipped in silent mode, and system sleep is restored
        /// before shutting down.
        /// </summary>
        private void HandleError(string message, int exitCode, bool isShutdown)
        {
            Environment.ExitCode = exitCode;
            if (isShutdown)
            {
                if (!IsSilentMode)
                {
                    System.Windows.MessageBox.Show(message, "IXVEVO Firmware Installer",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }
                SystemSleep.RestoreForCurrentThread();
                System.Windows.Application.Current.Shutdown(exitCode);
            }
        }
        #endregion Public Method
    }
}

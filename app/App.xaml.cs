using System.Windows;

using NORSAVEX.Model;
using NORSAVEX.Utility;
using NORSAVEX.ViewModel;

namespace NORSAVEX
{
    /// <summary>
    /// The start: the logger, the command line, then the window over MainWindowViewModel.
    /// </summary>
    public partial class App : Application
    {
        private MainWindowViewModel _viewModel;

        private void OnStartup(object sender, StartupEventArgs e)
        {
            // -skipcheck: no hub (unit-test mode).
            DebugerConditional.Current.SetParameter(e.Args);

            // A program started from a network or optical drive logs to the console only.
            if (DiskHelper.CheckDiskAvailable())
                LoggerHost.Current.Init();
            else
                LoggerHost.Current.InitConsole();
            if (!LoggerHost.Current.IsReady)
            {
                Shutdown((int)UpdateCapacityExitCode.ERROR_LOG_INIT_FAILED);
                return;
            }

            _viewModel = new MainWindowViewModel(new ParameterInfo(e.Args));
            var window = new MainWindow { DataContext = _viewModel };
            _viewModel.WindowsHidden += (s, args) => window.Hide();
            window.Show();
            _viewModel.Init();
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            _viewModel?.Dispose();
        }
    }
}

using System.Windows;

namespace NORSAVEX
{
    /// <summary>
    /// The view over MainWindowViewModel, its DataContext.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}

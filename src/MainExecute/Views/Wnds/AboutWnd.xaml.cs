/*
 * Shows the program's assembly version in a modal window owned by the main window.
 */
using System.Windows;
using Q.MainExecute.Services;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// AboutWnd.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWnd : Window
    {
        public AboutWnd()
        {
            InitializeComponent();
            txtVersion.Text = "版本 " + ConstantsService.current.ClientVersion;
        }

        public static void ShowAbout()
        {
            // ShowDialog blocks until the window closes; the owner keeps it above the main window.
            new AboutWnd { Owner = Application.Current.MainWindow }.ShowDialog();
        }
    }
}

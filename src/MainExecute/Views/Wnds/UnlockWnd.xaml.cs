/*
 * Asks for the app lock password before showing the main window again, and lets the user drop the
 * lock by logging out. ShowUnlock keeps at most one instance in a static field, which Closed
 * clears so the next call builds a new window.
 */
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// UnlockWnd.xaml 的交互逻辑
    /// </summary>
    public partial class UnlockWnd : Window
    {
        #region 单例窗口
        private static UnlockWnd unlockWnd;
        public static void ShowUnlock()
        {
            if (unlockWnd == null)
            {
                unlockWnd = new UnlockWnd();
                unlockWnd.Closed += UnlockWnd_Closed;
            }
            unlockWnd.Show();
        }

        private static void UnlockWnd_Closed(object sender, EventArgs e)
        {
            unlockWnd = null;
        }
        #endregion

        public UnlockWnd()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Plain comparison with the saved LockPassword; a match shows the main window and
            // closes this one.
            if (txtLock.Password == SingletonService<SettingService>.Current.LockPassword)
            {
                Application.Current.MainWindow.Show();
                this.Close();
            }
            else
            {
                this.ShowErrorTip("应用锁密码验证失败");
            }
        }

        private void ForgotLockPwdBtn_Click(object sender, RoutedEventArgs e)
        {
            // The password is cleared on a settings clone, which SaveCloneToService writes back,
            // before the main window logs out.
            SettingService setting = SingletonService<SettingService>.Current.GetServiceClone();
            setting.LockPassword = null;
            setting.SaveCloneToService();
            (Application.Current.MainWindow as MainWindow).Logout();
            this.Close();
        }

        private void CannelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Shows a non-modal message window that closes itself after three seconds. Show gets PrivateShow
 * running on the application dispatcher's thread, and PrivateShow picks an owner, centres the
 * window on it, shows it, waits and closes it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// OMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class OMessageBox : Window
    {
        public OMessageBox()
        {
            InitializeComponent();
        }

        #region 静态调用
        /// <summary>
        /// 私有化显示信息方法
        /// </summary>
        private static async Task PrivateShow(string messageBoxText, TimeSpan autoCloseTime)
        {
            OMessageBox wnd = new OMessageBox();

            wnd.Owner = Application.Current.MainWindow;

            // If another window from this namespace is open, it replaces the main window as owner;
            // the first one enumerated wins.
            if (Application.Current.Windows.Count >= 2)
            {
                foreach (Window w in Application.Current.Windows)
                {
                    if (w != wnd && w.GetType().Namespace == "Q.MainExecute.Views.Wnds")
                    {
                        wnd.Owner = w; break;
                    }
                }
            }

            wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            wnd.MainShowTitle.Text = messageBoxText;

            wnd.Show();

            wnd.CaptureMouse();

            // The await yields to the dispatcher, so the UI stays responsive until Close.
            await Task.Delay(autoCloseTime);

            wnd.Close();
        }

        /// <summary>
        /// 跨线程显示
        /// </summary>
        public async static void Show(string messageBoxText)
        {
            // WPF windows must be created on the dispatcher thread, so calls from other threads
            // are queued there with InvokeAsync.
            if (Application.Current.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                await PrivateShow(messageBoxText, TimeSpan.FromSeconds(3));
            }
            else
            {
                await Application.Current.Dispatcher
                    .InvokeAsync(async () => await PrivateShow(messageBoxText, TimeSpan.FromSeconds(3)));
            }
        }
        #endregion
    }
}

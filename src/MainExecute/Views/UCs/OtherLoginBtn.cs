/*
 * Button that opens a third-party login window chosen by its string Tag and replaces the window
 * that hosts the button.
 */
using System.Windows;
using System.Windows.Controls;
using Q.MainExecute.Views.Wnds;

namespace Q.MainExecute.Views.UCs
{
    class OtherLoginBtn : Button
    {
        public OtherLoginBtn()
        {
            this.Click += OtherLoginBtn_Click;
        }

        private void OtherLoginBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the exact lowercase tags "qq", "wx" and "wb" match, and any other tag or a null
            // tag shows an error instead.
            var tag = this.Tag as string;
            Window wnd = null;
            if (tag == "qq")
                wnd = new QQLoginWnd();
            if (tag == "wx")
                wnd = new WXLoginWnd();
            if (tag == "wb")
                wnd = new WBLoginWnd();

            if (wnd == null)
            {
                MessageBox.Show("未知异常!");
                return;
            }

            wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The new window becomes the application's main window before the hosting window
            // closes.
            Application.Current.MainWindow = wnd;
            Window.GetWindow(this).Close();
            // ShowDialog blocks this handler until the login window closes.
            wnd.ShowDialog();
        }
    }
}

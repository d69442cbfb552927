/*
 * Startup window that decides whether a stored session can be reused. On a background task it
 * reads the most recent login record. If that record is recent and unexpired, it puts the saved
 * token into MemCache and fetches the user profile with it. The outcome picks the next window: the
 * main window on success, otherwise the login window after a short tip. The chosen window becomes
 * the application's MainWindow and is shown before this one closes.
 */
#pragma warning disable CS1591
#pragma warning disable IDE0005
#pragma warning disable IDE1006

using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;


namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// AutoLoginLoadingWnd.xaml 的交互逻辑
    /// </summary>
    public partial class AutoLoginLoadingWnd : Window
    {
        public AutoLoginLoadingWnd()
        {
            InitializeComponent();

            // LoadDb is called from the constructor without await. The async void method runs
            // until its first await and then continues later on the UI thread.
            LoadDb();
        }

        private async void LoadDb()
        {
            // A database or user-info error counts as no stored session, so the login window is shown.
            bool login = await Task.Run(() =>
              {
                  using (var qdb = new DataModels.QDB())
                  {
                      // Ordering newest first makes First() below return the most recent login.
                      var tb = from k in qdb.LoginHistory
                               orderby k.LastLogined descending
                               select k;

                      if (tb.Count() == 0)
                      {
                          return false;
                      }

                      var r = tb.First();
                      // Both limits must hold. A record last used 10 days ago with an expiry
                      // tomorrow is reused; one last used 31 days ago, or already past its expiry,
                      // is not.
                      if (DateTime.Now - r.LastLogined.ToDateTime() < TimeSpan.FromDays(30) && DateTime.Now < r.ExiredTime.ToDateTime())
                      {
                          // The cached user is replaced with one that holds only the saved token
                          // before the profile request is made.
                          MemCache.CurrentUser = new UserInfo();
                          MemCache.CurrentUser.AccessToken = r.Token;
                          //进行自动登录
                          var itemUser = new GetUserInfoItem().StartAndWait();
                          // A null reply or a non-zero Code counts as a failed auto-login.
                          if (itemUser == null || itemUser.Code != 0)
                          {
                              return false;
                          }

                          //获取用户信息成功
                          MemCache.CurrentUser.UserName = string.IsNullOrWhiteSpace(itemUser.profile.username) ? "千问用户" : itemUser.profile.username;
                          MemCache.CurrentUser.Email = itemUser.profile.email;
                          MemCache.CurrentUser.Phone = itemUser.profile.phone;
                          MemCache.CurrentUser.UserId = itemUser.profile.id;
                          MemCache.CurrentUser.TotalSpace = itemUser.profile.total_space;
                          MemCache.CurrentUser.UsedSpace = itemUser.profile.used_space;

                          return true;
                      }
                      else
                      {
                          return false;
                      }
                  }
              }).ContinueWith(t => t.Exception == null && t.Result);

            try
            {
                // After this, the application's lifetime follows whichever window is assigned as
                // MainWindow below. Any exception from the assignment is ignored.
                Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            }
            catch (System.Exception)
            {

            }

            // login is false if the task faulted, because the continuation checks t.Exception
            // before it reads t.Result. As a result, the await never throws here.
            if (login)
            {
                Application.Current.MainWindow = new MainWindow();
            }
            else
            {
                this.txtTip.Text = "请登录千问";
                // The delay keeps the tip visible briefly before the login window appears.
                await Task.Delay(500);
                Application.Current.MainWindow = new LoginWnd();
            }
            // Show runs before Close, so a window is open at every point of the switch.
            Application.Current.MainWindow.Show();
            this.Close();
        }

    }
}

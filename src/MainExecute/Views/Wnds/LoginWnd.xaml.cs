/*
 * Runs the login window, which has a login panel and a registration panel bound to regVM. On
 * Loaded it reads the newest LoginHistory row on a background task and prefills the account and a
 * masked saved password. The login button either starts a LoginItem or cancels it. On success it
 * loads the profile into MemCache.CurrentUser, upserts LoginHistory, creates or deletes
 * App.AutoLoginFile, and starts SyncService, showing progress until sync completes and MainWindow
 * opens. The isLogining flag is checked at each asynchronous step, so a cancelled attempt is
 * dropped when its results arrive.
 */
using DataModels;
using LinqToDB;
using Q.MainExecute.Models;
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// LoginWnd.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWnd : Window
    {
        /// <summary>
        /// Controls that a left-button drag must not move the window from, checked in
        /// Border_MouseMove; the list is filled on the first Loaded.
        /// </summary>
        List<Control> eTextBoxList;
        bool isRemindPwd;
        bool isAutoLogin;
        /// <summary>
        /// True from starting a LoginItem until cancel or error; LoginItem_Complated reads it after
        /// each await to abandon a cancelled attempt.
        /// </summary>
        bool isLogining;
        public LoginWnd()
        {
            eTextBoxList = new List<Control>();
            // Created once here and reused by Current_SyncBegin and Current_SyncComplated.
            SyncShowTimer = new System.Timers.Timer();
            InitializeComponent();
            regVM.Complated += RegisterComplated;
            Loaded += async (s, e) =>
            {
                // The count guard keeps the list from gaining duplicates if Loaded is raised
                // again.
                if (eTextBoxList.Count == 0)
                {
                    eTextBoxList.Add(txtAccount);
                    eTextBoxList.Add(txtPassword);
                    eTextBoxList.Add(RegAccountNameText);
                    eTextBoxList.Add(pwd);
                    eTextBoxList.Add(txtVCode);
                }

                // The database is read on the thread pool so the window stays responsive; the
                // result is the row with the largest LastLogined, or null when the table is empty.
                var history = await Task.Run(() =>
                {
                    using (var db = new QDB())
                    {
                        var ques = db.LoginHistory.OrderByDescending(p => p.LastLogined);
                        if(ques.Count()==0)
                        {
                            return null;
                        }
                        else
                        {
                            return ques.First();
                        }
                     
                    }
                });
                if (history != null)
                {
                    txtAccount.Text = history.LoginUser;
                    // An empty stored Password means the user did not choose to remember it, so
                    // only the account is filled.
                    if (!string.IsNullOrEmpty(history.Password))
                    {
                        // The box shows this fixed twelve-'@' text while the real saved password,
                        // after Unprotect(), sits in txtAccount.Tag; LoginBtn_Click uses the Tag
                        // whenever the box still holds exactly this text, and the typed text
                        // otherwise.
                        txtPassword.Password = "@@@@@@@@@@@@";
                        txtAccount.Tag = history.Password.Unprotect();
                        isRemindPwd = true;
                        chkRmindPwd.IsChecked = true;
                    }

                }

            };
        }
        private void GobackToLogin_Click(object sender, RoutedEventArgs e)
        {
            gridLogin.Visibility = Visibility.Visible;
            gridRegister.Visibility = Visibility.Collapsed;
        }
        private void RegisterType_CheckChanged(object sender, RoutedEventArgs e)
        {
            var tag = (sender as RadioButton).Tag as String;
            // Checked can be raised while the XAML is still loading, so the Tag is only changed
            // once the window is loaded; any tag other than "phone", including null, selects
            // "email".
            if (this.IsLoaded)
            {
                if (tag == "phone")
                {
                    RegAccountNameText.Tag = "phone";
                }
                else
                {
                    RegAccountNameText.Tag = "email";
                }
            }
        }

        private void GotoRegister_Click(object sender, RoutedEventArgs e)
        {
            gridLogin.Visibility = Visibility.Collapsed;
            gridRegister.Visibility = Visibility.Visible;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void ForgetBtn_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new ResetPwdWnd();
            // The new window becomes MainWindow before this one closes. Owner is set only so
            // CenterOwner can position it, then cleared after 50 ms because WPF closes owned
            // windows together with their owner.
            App.Current.MainWindow = wnd;
            wnd.Owner = this;
            wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wnd.Show();
            await Task.Delay(50);
            wnd.Owner = null;
            this.Close();
        }


        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if(e.LeftButton ==  MouseButtonState.Pressed)
            {
                // Each visible control is hit-tested with a rectangle at its own origin sized by
                // ActualWidth and ActualHeight, in that control's coordinates; a press inside any
                // of them is left to the control.
                foreach (var item in eTextBoxList)
                {
                    if(item.IsVisible)
                    {
                        var rect = new Rect(new Size(item.ActualWidth, item.ActualHeight));
                        if (rect.Contains(e.MouseDevice.GetPosition(item)))
                        {
                            return;
                        }
                    }
                }

                this.DragMove();
            }

        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Feeds the registration password into regVM on every change; an empty box gets a
            // transparent background, otherwise white.
            regVM.Password = (sender as PasswordBox).Password;
            if(string.IsNullOrEmpty((sender as PasswordBox).Password))
            {
                (sender as PasswordBox).Background = Brushes.Transparent;
            }
            else
            {
                (sender as PasswordBox).Background = Brushes.White;
            }
        }

        private void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            // One button does both jobs. While isLogining is set, a click only re-enables the
            // inputs and clears the flag; the running LoginItem is not stopped, and its completion
            // handler sees the cleared flag.
            if (!isLogining)
            {
                var login = new LoginItem();

                login.username = txtAccount.Text;
                // The checkbox states are captured now, and the later steps read these fields
                // rather than the checkboxes.
                isRemindPwd = chkRmindPwd.IsChecked == true;
                isAutoLogin = chkAutoLogin.IsChecked == true;

                if (txtPassword.Password == "@@@@@@@@@@@@")
                {
                    login.password = txtAccount.Tag as string;
                }
                else
                {
                    login.password = txtPassword.Password;
                }
                // Validation runs after the password source is chosen, so a remembered password
                // passes; whitespace-only values count as empty.
                if (string.IsNullOrWhiteSpace(login.username))
                {
                    OMessageBox.Show("用户名不能为空");
                    txtAccount.Focus();
                    return;
                }
                if (string.IsNullOrWhiteSpace(login.password))
                {
                    OMessageBox.Show("密码不能为空");
                    txtPassword.Focus();
                    return;
                }
                
                // Handlers are attached before Start so that a result raised quickly is not
                // missed.
                login.Complated += LoginItem_Complated;
                login.Errored += LoginItem_Errored;
                isLogining = true;
                (sender as Button).Content = "点击取消";
                txtAccount.IsEnabled = false;
                txtPassword.IsEnabled = false;
                chkAutoLogin.IsEnabled = false;
                chkRmindPwd.IsEnabled = false;
                login.Start();
            }
            else
            {
                txtAccount.IsEnabled = true;
                txtPassword.IsEnabled = true;
                chkAutoLogin.IsEnabled = true;
                chkRmindPwd.IsEnabled = true;
                (sender as Button).Content = "登录";
                isLogining = false;
            }
        }

        private void LoginItem_Errored(object sender, TEventArgs<string> e)
        {
            OMessageBox.Show(e.Data);
            // Clears the flag before the UI is reset. This is also reached from
            // LoginItem_Complated when no profile comes back, and that makes its next isLogining
            // check return early.
            isLogining = false;
            this.Dispatcher.Invoke(() =>
            {
                txtAccount.IsEnabled = true;
                txtPassword.IsEnabled = true;
                chkAutoLogin.IsEnabled = true;
                chkRmindPwd.IsEnabled = true;
                btnLogin.Content = "登录";
            });
        }

        private async void LoginItem_Complated(object sender, TEventArgs<LoginResultModel> e)
        {
            var login = sender as LoginItem;
            // Filled from the login result first; the profile fields below overwrite UserName and
            // UserId.
            MemCache.CurrentUser = new UserInfo
            {
                UserId = e.Data.user_id,
                UserName = e.Data.username,
                AccountName = login.username,
                AccessToken = e.Data.token
            };
            this.Dispatcher.Invoke(() =>
            {
                // The button is disabled during the profile request, so it cannot be used to
                // cancel at this stage; it is re-enabled only on the early-return path.
                btnLogin.IsEnabled = false;
                btnLogin.Content = "正在获取用户信息";
            });
            var userInfo = await new GetUserInfoItem().StartAsync();
            // If the profile is missing while still logging in, the error handler clears
            // isLogining, and the following check returns without touching the profile.
            if (isLogining && userInfo?.profile == null)
            {
                LoginItem_Errored(login, new TEventArgs<string>("获取用户信息失败"));
            }
            if (!isLogining)
            {
                this.Dispatcher.Invoke(() =>
                {
                    btnLogin.IsEnabled = true;
                    btnLogin.Content = "登录";
                });
                return;
            }
            var profile = userInfo.profile;
            // A blank profile username is shown as "匿名用户" (anonymous user).
            MemCache.CurrentUser.UserName = string.IsNullOrWhiteSpace(profile.username) ? "匿名用户" : profile.username;
            MemCache.CurrentUser.Email = profile.email;
            MemCache.CurrentUser.Phone = profile.phone;
            MemCache.CurrentUser.UserId = profile.id;
            MemCache.CurrentUser.TotalSpace = profile.total_space;
            MemCache.CurrentUser.UsedSpace = profile.used_space;

            // The password is saved, after Protect(), only when remember was ticked; otherwise an
            // empty string is written, which Loaded treats as no saved password.
            var writePassword = isRemindPwd ? login.password.Protect() : "";
            using (var db = new QDB())
            {
                // Existence is checked by username and user id together, but the update selects
                // rows by username alone.
                var hasCount = db.LoginHistory.Where(p => p.Username == e.Data.username && p.Userid == e.Data.user_id).Count();
                if (hasCount != 0)
                {
                    db.LoginHistory.Where(p=>p.Username == e.Data.username).Update(p => new DataModels.LoginHistory 
                    {
                        ExiredTime = e.Data.expire_at , 
                        LastLogined = DateTime.Now.ToTimeStamp(), 
                        Password = writePassword, 
                        Token = e.Data.token, 
                        Userid = e.Data.user_id, 
                        Username = e.Data.username ,
                        LoginUser = login.username
                    });
                }
                else
                {
                    db.LoginHistory.Insert(()=>new DataModels.LoginHistory
                    {
                        ExiredTime = e.Data.expire_at,
                        LastLogined = DateTime.Now.ToTimeStamp(),
                        Password = writePassword,
                        Token = e.Data.token,
                        Userid = e.Data.user_id,
                        Username = e.Data.username,
                        LoginUser = login.username
                    });
                }
                // The presence of App.AutoLoginFile records the auto-login choice. It is created
                // empty when missing and deleted when auto-login is off.
                if (isAutoLogin)
                {
                    if (!System.IO.File.Exists(App.AutoLoginFile))
                    {
                        using (var sw = System.IO.File.CreateText(App.AutoLoginFile))
                        {
                        }
                    }
                }
                else
                {
                    System.IO.File.Delete(App.AutoLoginFile);
                }
            }
            // Both handlers are attached before Sync() so neither event is missed; each handler
            // removes itself, so it runs once per subscription.
            SyncService.Current.SyncComplated += Current_SyncComplated;
            SyncService.Current.SyncBegin += Current_SyncBegin;
            SyncService.Current.Sync();
            this.Dispatcher.Invoke(() =>
            {
                // A cancel during the sync start leaves the login panel showing, although the sync
                // has already been started.
                if(isLogining == false)
                {
                    return;
                }
                gridLogin.Visibility = Visibility.Collapsed;
                FirstSyncShow.Visibility = Visibility.Visible;
            });
        }

        private void Current_SyncBegin(object sender, EventArgs e)
        {
            // The timer fires every 50 ms on a pool thread, and each tick calls UpdateSyncInfo.
            // The direct call right after Start updates the UI without waiting for the first tick.
            SyncService.Current.SyncBegin -= Current_SyncBegin;
            SyncShowTimer.Interval = 50;
            SyncShowTimer.Elapsed += (sd, ea) =>
            {
                UpdateSyncInfo();
            };
            SyncShowTimer.Start();
            UpdateSyncInfo();
        }

        private void UpdateSyncInfo()
        {
            this.Dispatcher.Invoke(() =>
            {
                if (this.IsLoaded)
                {
                    SyncProgress.IsIndeterminate = false;
                    // With 3 of 10 items done, the text reads "3/10" and the bar shows 3 out of a
                    // maximum of 10.
                    SyncShowText2.Text = $"{SyncService.Current.ComplateCount}/{SyncService.Current.WillCount}";
                    SyncProgress.Value = SyncService.Current.ComplateCount;
                    SyncProgress.Maximum = SyncService.Current.WillCount;
                }
            });

        }
        System.Timers.Timer SyncShowTimer;
        private void Current_SyncComplated(object sender, EventArgs e)
        {
            SyncService.Current.SyncComplated -= Current_SyncComplated;
            // The timer is stopped before switching windows so no further progress updates are
            // queued.
            SyncShowTimer.Stop();

            this.Dispatcher.Invoke(() =>
            {
                if (this.IsLoaded)
                {
                    // From here on, closing MainWindow ends the application; the login window is
                    // closed after the main window is shown.
                    App.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                    App.Current.MainWindow = new MainWindow();
                    App.Current.MainWindow.Show();
                    this.Close();
                }
            });
        }

        private void PhoneRegChecked(object sender, RoutedEventArgs e)
        {
            // Returns early while RegTip is still null, which can happen when the radio button is
            // checked during XAML loading.
            if (RegTip == null)
            {
                return;
            }
            regVM.IsPhone = true;
            regVM.RegisterAccountName = "";
            // The tip names the other mode, so choosing phone shows "email". The account, password
            // and verification code are reset so that values from one mode do not carry into the
            // other.
            RegTip.Text = "email";
            pwd.Password = "";
            regVM.ResetVCode();

        }

        private void EmailRegChecked(object sender, RoutedEventArgs e)
        {
            regVM.IsPhone = false;
            RegTip.Text = "phone";
            pwd.Password = "";
            regVM.RegisterAccountName = "";
            regVM.ResetVCode();
        }

        private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The same loading guard applies here: passwordTip may not exist yet when the first
            // PasswordChanged is raised.
            if (passwordTip == null)
            {
                return;
            }
            if (txtPassword.Password == string.Empty)
            {
                passwordTip.Visibility = Visibility.Visible;
            }
            else
            {
                passwordTip.Visibility = Visibility.Collapsed;
            }
        }

        private void RegisterComplated(object sender, EventArgs e)
        {
            // Registration may finish off the UI thread, so the panel switch is marshalled;
            // GobackToLogin_Click ignores its arguments, so nulls are fine.
            this.Dispatcher.Invoke(() =>
            {
                GobackToLogin_Click(null, null);
            });
        }

        private void txtVCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            if((sender as TextBox).Text == string.Empty)
            {
                (sender as TextBox).Background = Brushes.Transparent;
            }
            else
            {
                (sender as TextBox).Background = Brushes.White;
            }
        }

        // 记住密码
        private void chkRmindPwd_Checked(object sender, RoutedEventArgs e)
        {
            // When this runs with remember-password unticked, auto-login is also unticked.
            // Together with the handler below, this keeps auto-login from being on without
            // remember-password.
            if (chkRmindPwd.IsChecked != true)
            {
                chkAutoLogin.IsChecked = false;
            }
        }

        // 自动登录
        private void chkAutoLogin_Checked(object sender, RoutedEventArgs e)
        {
            // Ticking auto-login forces remember-password on.
            if (chkAutoLogin.IsChecked == true)
            {
                chkRmindPwd.IsChecked = true;
            }
        }
    }

}

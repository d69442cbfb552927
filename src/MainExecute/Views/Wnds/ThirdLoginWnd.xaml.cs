/*
 * Logs a user in through a third-party account, or binds that account to a phone number and then
 * logs in. On Loaded the window shrinks to a loading tip and starts a login for ThirdId and Cate,
 * so the caller must set those properties before showing it, and must also set ThirdName and both
 * tokens if binding is to work. A successful login fills MemCache.CurrentUser, loads the profile
 * and hands over to a new MainWindow. An error with code 1 instead grows the window to the binding
 * form, where a verification code is requested and a successful bind runs the login again.
 */
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Timers;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// ThirdLoginWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ThirdLoginWnd : Window
    {
        public ThirdType Cate { get; set; }
        public string ThirdId { get; set; }
        public string ThirdName { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        /// <summary>
        /// Drives the wait before another verification code may be requested; timerCount holds the
        /// seconds left and is changed from the timer's thread as well as from the error handler.
        /// </summary>
        private System.Timers.Timer timer;
        private int timerCount;

        public ThirdLoginWnd() : base()
        {
            InitializeComponent();
            this.Loaded += ThirdLoginWnd_Loaded;
        }

        private void ThirdLoginWnd_Loaded(object sender, RoutedEventArgs e)
        {
            ThirdLogin();
        }

        /// <summary>
        /// Switches to the loading view by animating the height to 100 and swapping the grids, then
        /// starts the login. It runs on Loaded and again after a successful bind, so it must run on
        /// the UI thread.
        /// </summary>
        private void ThirdLogin()
        {
            DoubleAnimation animation = new DoubleAnimation();
            animation.Duration = TimeSpan.FromMilliseconds(500);
            animation.To = 100d;
            this.BeginAnimation(HeightProperty, animation);
            GridBinding.Visibility = Visibility.Collapsed;
            GridLoading.Visibility = Visibility.Visible;
            // Drops the held fade-out of an earlier binding form, so the loading tip shows again.
            GridLoading.BeginAnimation(OpacityProperty, null);
            var item = new ThirdLoginItem() { ThirdId = ThirdId, ThridType = Cate };
            item.Errored += ThirdLoginItem_Errored;
            item.Complated += ThirdLoginItem_Complated;
            item.Start();
            txtTip.Text = "正在请求登录";
        }

        /// <summary>
        /// The login result seeds CurrentUser first, and the profile request that follows then
        /// overwrites its name, id, contact and space fields. If no profile comes back, a message
        /// is shown and the window stays in its loading view.
        /// </summary>
        private async void ThirdLoginItem_Complated(object sender, TEventArgs<LoginResultModel> e)
        {
            MemCache.CurrentUser = new UserInfo()
            {
                UserId = e.Data.user_id,
                UserName = e.Data.username,
                AccountName = e.Data.username,
                AccessToken = e.Data.token,

            };

            var item = new GetUserInfoItem();
            var detail = await item.StartAsync();
            if (detail?.profile == null)
            {
                OMessageBox.Show("获取用户信息失败");
                return;
            }
            // A blank profile name falls back to 匿名 instead of keeping the login's username.
            MemCache.CurrentUser.UserName = string.IsNullOrWhiteSpace(detail.profile.username) ? "匿名" : detail.profile.username;//昵称
            MemCache.CurrentUser.Email = detail.profile.email;
            MemCache.CurrentUser.Phone = detail.profile.phone;
            MemCache.CurrentUser.UserId = detail.profile.id;
            MemCache.CurrentUser.TotalSpace = detail.profile.total_space;
            MemCache.CurrentUser.UsedSpace = detail.profile.used_space;
            // Window changes are marshalled to the UI thread. OnMainWindowClose makes the
            // application end when the new MainWindow closes, so this window can close after it
            // without ending the app.
            this.Dispatcher.Invoke(new Action(() =>
            {
                Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                Application.Current.MainWindow = new MainWindow();
                Application.Current.MainWindow.Show();
                this.Close();
            }));
        }

        /// <summary>
        /// Only result code 1 switches to the binding form; any other error leaves the loading view
        /// on screen.
        /// </summary>
        private void ThirdLoginItem_Errored(object sender, TEventArgs<string> e)
        {
            if ((sender as ThirdLoginItem).Result.Code == 1)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    GridBinding.Visibility = Visibility.Visible;
                    GridLoading.Visibility = Visibility.Collapsed;
                    // The window grows to 240 while the binding grid fades in and the loading grid
                    // fades out, both over 100 ms.
                    DoubleAnimation animation = new DoubleAnimation();
                    animation.Duration = TimeSpan.FromMilliseconds(500);
                    animation.To = 240;
                    DoubleAnimation fadeInAnimation = new DoubleAnimation();
                    fadeInAnimation.Duration = TimeSpan.FromMilliseconds(500);
                    fadeInAnimation.To = 1d;
                    fadeInAnimation.Duration = TimeSpan.FromMilliseconds(100);
                    GridBinding.BeginAnimation(OpacityProperty, fadeInAnimation);

                    DoubleAnimation fadeOutAnimation = new DoubleAnimation();
                    fadeOutAnimation.Duration = TimeSpan.FromMilliseconds(500);
                    fadeOutAnimation.To = 0;
                    fadeOutAnimation.Duration = TimeSpan.FromMilliseconds(100);
                    GridLoading.BeginAnimation(OpacityProperty, fadeOutAnimation);
                    this.BeginAnimation(HeightProperty, animation);
                }));
            }
        }

        /// <summary>
        /// Rejects an invalid phone number before sending a login-type code request, then disables
        /// the button and starts a 60-second countdown. The button text stays empty until the first
        /// tick.
        /// </summary>
        private void btnVCode_Click(object sender, RoutedEventArgs e)
        {
            if (!Validator.IsMobilePhoneNumber(txtPhone.Text))
            {
                OMessageBox.Show("请填写正确的手机号");
                return;
            }
            var item = new VerifyCodeItem(false) { t = "login", phone = txtPhone.Text };
            item.Errored += VerifyCodeItem_Errored;
            item.Complated += VerifyCodeItem_Complated;
            item.Start();

            this.btnVCode.IsEnabled = false;
            this.btnVCode.Content = "";
            timer = new System.Timers.Timer();
            timerCount = 60;
            timer.Interval = 1000;
            timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            timer.Start();
        }

        /// <summary>
        /// Runs on a timer thread, hence Dispatcher.Invoke for the button. Each tick takes one
        /// second off: the first shows 重发(59), the sixtieth shows 重发(0), and the sixty-first
        /// restores the button and stops the timer.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (timerCount <= 0)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.btnVCode.Content = "获取验证码";
                    this.btnVCode.IsEnabled = true;
                }));
                timer.Stop();
            }
            else
            {
                timerCount -= 1;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.btnVCode.Content = "重发(" + timerCount.ToString() + ")";
                }));
            }
        }

        /// <summary>
        /// Zeroing timerCount means a tick that still fires takes the restore branch instead of
        /// counting down.
        /// </summary>
        private void VerifyCodeItem_Errored(object sender, TEventArgs<string> e)
        {
            // The timer is stopped, so the button is restored here and a new code can be requested
            // at once.
            timerCount = 0;
            timer.Stop();
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.btnVCode.Content = "获取验证码";
                this.btnVCode.IsEnabled = true;
            }));
            OMessageBox.Show(e.Data);
        }

        private void VerifyCodeItem_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
        }

        /// <summary>
        /// Sends the bind request with the tokens and name set by the caller plus the phone and
        /// code typed in. On success ThirdLogin runs again on the UI thread; on error the message
        /// is shown and the form stays open.
        /// </summary>
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            var item = new ThirdLoginBindItem()
            {
                bid = this.ThirdId,
                access_token = this.AccessToken,
                refresh_token = this.RefreshToken,
                phone = this.txtPhone.Text,
                ThridType = this.Cate,
                name = ThirdName,
                vcode = this.txtVCode.Text
            };
            item.Errored += ThirdLoginBindItem_Errored;
            item.Complated += ThirdLoginBindItem_Complated;
            item.Start();
        }

        private void ThirdLoginBindItem_Errored(object sender, TEventArgs<string> e)
        {
            OMessageBox.Show(e.Data);
        }

        private void ThirdLoginBindItem_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.ThirdLogin();
            }));
        }
    }
}

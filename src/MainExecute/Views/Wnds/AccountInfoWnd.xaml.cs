/*
 * Window that lets the signed-in user move the account to a new phone number. On load it shows the
 * current phone from MemCache. The code button validates the new number, requests a verification
 * code and starts a one-second timer that keeps the button disabled during a countdown. The OK
 * button validates the input and submits the new phone, the code and the current password. On
 * success the cached phone is updated and the window closes; request errors show a tip, and a
 * failed code request also re-enables the button.
 */
#pragma warning disable CS1591
#pragma warning disable IDE0005
#pragma warning disable IDE1006

using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
using System.Timers;
using System.Windows;
using System.Windows.Controls;


namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// AccountInfoWnd.xaml 的交互逻辑
    /// </summary>
    public partial class AccountInfoWnd : Window
    {
        /// <summary>
        /// This is a System.Timers.Timer, so Elapsed fires on a thread-pool thread, and its handler
        /// routes every UI change through the Dispatcher.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// This holds the seconds left in the countdown. It is set to 60 when a code is requested
        /// and is read and written only on the UI thread.
        /// </summary>
        private int secondsLeft;

        public AccountInfoWnd()
        {
            InitializeComponent();

            this.Loaded += AccountInfoWnd_Loaded;

            // The timer is created stopped and starts only after a code request passes validation.
            timer = new Timer();
            timer.Interval = 1000;
            timer.Elapsed += Timer_Elapsed;
        }

        private void AccountInfoWnd_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtOldPhone.Text = MemCache.CurrentUser.Phone;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order and stop at the first failure, so only one message is shown.
            // The verification code text is sent without any local check.
            if (string.IsNullOrWhiteSpace(this.txtNewPhone.Text))
            {
                OMessageBox.Show("新手机号码不允许为空");
                return;
            }

            if (!Validator.IsMobilePhoneNumber(this.txtNewPhone.Text))
            {
                OMessageBox.Show("手机号码不合法");
                return;
            }

            if (string.IsNullOrEmpty(this.txtPassword.Password))
            {
                OMessageBox.Show("原密码不允许为空");
                return;
            }

            ChangeUserInfoItem item = new ChangeUserInfoItem();
            item.phone = this.txtNewPhone.Text;
            item.vcode = this.txtVCode.Text;
            item.password = this.txtPassword.Password;
            // Both handlers are attached before Start so that no outcome of the request is missed.
            item.Errored += ChangeUserInfoItem_Errored;
            item.Complated += ChangeUserInfoItem_Complated;
            item.Start();
        }

        private void ChangeUserInfoItem_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            OMessageBox.Show("手机号已经被修改，下次登录时可使用新手机号进行登录");

            // The new number is written into MemCache so that later reads see it, then the window
            // closes. Both steps run on the UI thread.
            this.Dispatcher.Invoke(() =>
            {
                MemCache.CurrentUser.Phone = this.txtNewPhone.Text;
                this.Close();
            });
        }

        private void ChangeUserInfoItem_Errored(object sender, TEventArgs<string> e)
        {
            this.ShowErrorTip(e.Data);
        }

        private void VCodeBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!Validator.IsPhoneNumber(this.txtNewPhone.Text))
            {
                OMessageBox.Show("手机号码不合法");
                return;
            }

            // Countdown trace: the first tick shows 59秒. The sixtieth tick brings the count to 0,
            // restores the button text, re-enables the button and stops the timer.
            this.secondsLeft = 60;
            this.timer.Start();
            this.VCodeBtn.IsEnabled = false;
            this.VCodeBtn.Content = "已发送";

            VerifyCodeItem item = new VerifyCodeItem(true);
            item.phone = this.txtNewPhone.Text;
            item.t = "change_phone";
            item.Errored += VerifyCodeItem_Errored;
            item.Complated += VerifyCodeItem_Complated;
            item.Start();
        }

        private void VerifyCodeItem_Errored(object sender, TEventArgs<string> e)
        {
            // On failure the countdown is cancelled and the button restored at once, so another
            // code can be requested immediately.
            this.Dispatcher.Invoke(() =>
            {
                this.VCodeBtn.IsEnabled = true;
                this.VCodeBtn.Content = "获取验证码";
                this.timer.Stop();
                this.ShowErrorTip(e.Data);
            });
        }

        private void VerifyCodeItem_Complated(object sender, TEventArgs<Models.APIResult.ResultModelBase> e)
        {

        }


        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.secondsLeft--;
                if (this.secondsLeft <= 0)
                {
                    this.VCodeBtn.Content = "获取验证码";
                    this.VCodeBtn.IsEnabled = true;
                    timer.Stop();
                    return;
                }

                this.VCodeBtn.Content = $"{this.secondsLeft}秒";
            });
        }



    }
}

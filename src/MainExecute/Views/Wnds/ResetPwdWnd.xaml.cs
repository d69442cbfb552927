/*
 * Resets a forgotten password in a WPF window whose view model takes the account as a mobile
 * number or email address, requests a verification code, and submits the new password. The window
 * copies each PasswordBox value into the view model, which validates the input and starts request
 * items whose Complated and Errored events report back. A successful code request starts a
 * one-second countdown that relabels the code button. A successful reset raises Complated, and the
 * window answers by opening the login window and closing itself.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// ResetPwdWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ResetPwdWnd : Window
    {
        public ResetPwdWnd()
        {
            InitializeComponent();

            // The view model comes from the XAML DataContext set during InitializeComponent, so
            // this line must follow it; if the DataContext is not a ForgetPwdVM, the cast yields
            // null and the subscription below throws.
            forgetPwdVM = this.DataContext as ForgetPwdVM;
            forgetPwdVM.Complated += ForgetPwdVM_Complated;
        }

        ForgetPwdVM forgetPwdVM;

        private void ForgetPwdVM_Complated(object sender, EventArgs e)
        {
            // Invoke runs the window switch on this window's UI thread, so it works even when the
            // view model raises Complated from another thread.
            this.Dispatcher.Invoke(new Action(() => { ToLoginWnd_Click(null, null); }));
        }

        private void Pwd1_Changed(object sender, RoutedEventArgs e)
        {
            // The view model's password properties are written only by these handlers, so each
            // keystroke must be copied across here.
            forgetPwdVM.Password1 = (sender as PasswordBox).Password;
            // A non-empty box gets a white background; clearing the text sets the local background
            // to null so it is no longer painted white.
            if (forgetPwdVM.Password1 != string.Empty)
                (sender as PasswordBox).Background = Brushes.White;
            else
                (sender as PasswordBox).Background = null;
        }

        private void Pwd2_Changed(object sender, RoutedEventArgs e)
        {
            forgetPwdVM.Password2 = (sender as PasswordBox).Password;
            if (forgetPwdVM.Password2 != string.Empty)
                (sender as PasswordBox).Background = Brushes.White;
            else
                (sender as PasswordBox).Background = null;
        }

        private async void ToLoginWnd_Click(object sender, RoutedEventArgs e)
        {
            var loginWnd = new LoginWnd();
            // The login window becomes the application's main window before this window closes.
            Application.Current.MainWindow = loginWnd;
            // Ownership is only temporary: it lets CenterOwner place the login window over this
            // one. It is cleared after the short delay because WPF closes owned windows together
            // with their owner, which the Close below would otherwise do.
            loginWnd.Owner = this;
            loginWnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            loginWnd.Show();

            await Task.Delay(50);
            loginWnd.Owner = null;
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.ShowNormalTip(Properties.Resources.VerifyTip);
        }
    }

    internal class ForgetPwdVM : ViewModelBase
    {
        public string Phone { get => phone; set => Set(ref phone, value); }
        public string VCode { get => vcode; set => Set(ref vcode, value); }
        /// <summary>
        /// Unlike the other properties, these setters bypass Set and raise no PropertyChanged; the
        /// window's PasswordChanged handlers write them.
        /// </summary>
        public string Password1 { get => pwd1; set => pwd1 = value; }
        public string Password2 { get => pwd2; set => pwd2 = value; }

        public string VCodeContent { get => vcontent; set => Set(ref vcontent, value); }
        public RelayCommand VCodeGetCmd { get; set; }

        public string OkBtnContent { get => btnContent; set => Set(ref btnContent, value); }
        public RelayCommand OkBtnCmd { get; set; }

        public event EventHandler Complated;

        public ForgetPwdVM()
        {
            VCodeContent = Resource.SendVerifyCodeTip;
            VCodeGetCmd = new RelayCommand(VCodeGetCmdProc);
            OkBtnCmd = new RelayCommand(OkBtnCmdProc);
            OkBtnContent = "重置密码";
        }

        private void OkBtnCmdProc()
        {
            // The account field accepts either form, and VCodeGetCmdProc uses the same two checks
            // to choose between SMS and email.
            if (!Validator.IsMobilePhoneNumber(Phone) && !Validator.IsEmail(Phone))
            {
                OMessageBox.Show(Resource.PhoneFormatTip);
                return;
            }

            if (Password1 != Password2)
            {
                OMessageBox.Show(Resource.PasswordNotConsistent);
                return;
            }

            // This check runs after the equality check, so reaching it means both passwords match;
            // it rejects the case where both are empty or null.
            if (string.IsNullOrEmpty(Password2))
            {
                OMessageBox.Show("密码不能为空");
                return;
            }

            var item = new ResetPwdItem { phone = Phone, password = this.Password1, vcode = VCode };
            item.Complated += ResetPwdItem_Complated;
            item.Errored += ResetPwdItem_Errored;
            item.Start();
        }


        private void ResetPwdItem_Errored(object sender, TEventArgs<string> e)
        {
            OMessageBox.Show(e.Data);
        }

        private void ResetPwdItem_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            OMessageBox.Show(Resource.PasswordResetSucceed);
            // The window handles this event by switching to the login window.
            this.Complated?.Invoke(this, EventArgs.Empty);
        }

        private void VCodeGetCmdProc()
        {
            if (lastTime <= 0)
            {
                if (Validator.IsMobilePhoneNumber(Phone))
                {
                    // The countdown is armed before the request returns, so repeated clicks are
                    // refused while it is in flight. VCodeItem_Errored resets it to 0 to allow a retry.
                    lastTime = 60;
                    var item = new VerifyCodeItem(false) { t = "p", phone = Phone };
                    item.Complated += VCodeItem_Complated;
                    item.Errored += VCodeItem_Errored;
                    item.Start();
                }
                else if (Validator.IsEmail(Phone))
                {
                    lastTime = 60;
                    var item = new VerifyCodeMailItem() { t = "p", email = Phone };
                    item.Complated += VCodeItem_Complated;
                    item.Errored += VCodeItem_Errored;
                    item.Start();
                }
                else
                {
                    OMessageBox.Show(Resource.PhoneFormatTip);
                    return;
                }
            }
            else
            {
                OMessageBox.Show(Resource.RequestCodeLater);
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. Starting from 60, the first
        /// tick shows 59, and the sixtieth tick reaches 0, restores the label, stops the timer and
        /// so allows a new request.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lastTime--;
            if (lastTime > 0)
            {
                VCodeContent = string.Format(Resource.SentLeftTimeTip, lastTime);
            }
            else
            {
                VCodeContent = Resource.SendVerifyCodeTip;
                (sender as System.Timers.Timer).Stop();
            }
        }

        private void VCodeItem_Errored(object sender, TEventArgs<string> e)
        {
            OMessageBox.Show(e.Data);
            // Cancels the countdown armed in VCodeGetCmdProc so the user can request another code
            // at once.
            lastTime = 0;
        }

        private void VCodeItem_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            // Only a zero Code starts the one-second timer that counts lastTime down; any other
            // code shows the message the server returned.
            if (e.Data.Code == 0)
            {
                var timer = new System.Timers.Timer();
                timer.Interval = 1000;
                timer.Elapsed += Timer_Elapsed;
                timer.Start();
            }
            else
            {
                OMessageBox.Show(e.Data.Msg);
            }
        }

        string phone;
        string vcode;
        string pwd1;
        string pwd2;

        string vcontent;
        string btnContent;

        /// <summary>
        /// Seconds left before another code may be requested; a value of 0 or less lets
        /// VCodeGetCmdProc send a new request.
        /// </summary>
        int lastTime;
    }
}

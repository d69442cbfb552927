/*
 * View model for a password-change form. It checks the phone number and starts a verify-code
 * request for it. It then checks the new password entries and sends the old and new password
 * through a change request. Both requests are started with Start and report back through Errored
 * and Complated handlers, which show messages and update bound properties. A successful code
 * request locks the phone field through IsReadOnlyPhone, which SaveCmdFunc reads to decide whether
 * VCode must be filled. After a successful change the view model raises its own Complated event.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services;
using Q.MainExecute.Services.WebAPI;

namespace Q.MainExecute.Views.Wnds
{
    public class ChangePwdVM : ViewModelBase
    {

        private string phone;
        public string Phone
        {
            get => phone;
            set => Set(ref phone, value);
        }

        private string vcode;
        public string VCode
        {
            get => vcode;
            set => Set(ref vcode, value);
        }

        private string vbtnContent;
        public string VBtnContent
        {
            get => vbtnContent;
            set => Set(ref vbtnContent, value);
        }

        /// <summary>
        /// Plain auto-properties: setting them from code raises no PropertyChanged, unlike the
        /// Set-backed properties above.
        /// </summary>
        public string NewPassword { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword2 { get; set; }

        private RelayCommand saveCmd;
        public RelayCommand SaveCmd
        {
            get => saveCmd;
            set => saveCmd = value;
        }
        private RelayCommand vcodecmd;
        public RelayCommand VCodeCmd
        {
            get => vcodecmd;
            set => vcodecmd = value;
        }


        private Visibility errV;
        public Visibility ErrorMsgVisibility
        {
            get => errV;
            set => Set(ref errV, value);
        }
        private Visibility bpV;
        public Visibility BandingPhoneVisibility
        {
            get => bpV;
            set => Set(ref bpV, value);
        }
        private Visibility nbpV;
        public Visibility NoBandingPhoneVisibility
        {
            get => nbpV;
            set => Set(ref nbpV, value);
        }

        private bool readonlyPhone;
        public bool IsReadOnlyPhone
        {
            get => readonlyPhone;
            set => Set(ref readonlyPhone, value);
        }

        public ChangePwdVM()
        {
            SaveCmd = new RelayCommand(SaveCmdFunc);
            VCodeCmd = new RelayCommand(VCodeCmdProc);

            // Initial label of the code button; VCodeItem_Errored restores this same text.
            VBtnContent = "发送验证码";

        }

        private void VCodeCmdProc()
        {
            // An invalid number stops here with a message, before any request object is created.
            if (!Validator.IsPhoneNumber(Phone))
            {
                OMessageBox.Show("手机号码格式不合法！");
                return;
            }

            VerifyCodeItem vci = new VerifyCodeItem(true);
            vci.phone = Phone;
            vci.t = "1";
            vci.Errored += VCodeItem_Errored;
            vci.Complated += VCodeItem_Complated;
            vci.Start();
        }

        private void VCodeItem_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            // Locking the phone keeps the number the code was sent to, and once this is true
            // SaveCmdFunc also skips its empty-VCode check.
            IsReadOnlyPhone = true;
        }

        private void VCodeItem_Errored(object sender, TEventArgs<string> e)
        {
            VBtnContent = "发送验证码";
            OMessageBox.Show(e.Data);
        }

        private void SaveCmdFunc()
        {
            // Checks run in this order and stop at the first failure; if both new fields are null
            // they compare equal, pass the mismatch check and are caught by the empty check below.
            if (!IsReadOnlyPhone && string.IsNullOrWhiteSpace(VCode))
            {
                OMessageBox.Show("请输入验证码！");
                return;
            }
            if (NewPassword != NewPassword2)
            {
                OMessageBox.Show("两次输入的密码不一致！");
                return;
            }
            if (string.IsNullOrWhiteSpace(NewPassword))
            {
                OMessageBox.Show("请输入新密码！");
                return;
            }

            ChangePwdItem item = new ChangePwdItem();

            item.oldpassword = OldPassword;
            item.newpassword = NewPassword;

            item.Errored += ChangePwdItem_Errored;
            item.Complated += ChangePwdItem_Complated;
            item.Start();

        }

        private void ChangePwdItem_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            OMessageBox.Show("修改成功，请重新登录！");
            Complated?.Invoke(this, EventArgs.Empty);
        }

        private void ChangePwdItem_Errored(object sender, TEventArgs<string> e)
        {
            OMessageBox.Show(e.Data);
            
        }

        public event EventHandler Complated;

    }
}

/*
 * Backs a registration form: it validates the account as a phone number or email, requests a
 * verification code and sends the registration through request items whose Complated and Errored
 * events report back. Getting a code starts a one-second timer that counts lastTime down and shows
 * the remaining seconds on the button. An error or a non-zero result code stops the countdown
 * early. Complated is raised after a successful registration.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
using Q.MainExecute.Services;

namespace Q.MainExecute.Views.Wnds
{
    class RegisterVM : ViewModelBase
    {
        public RegisterVM()
        {
            IsPhone = true;
            VCodeBtnContent = "获取验证码";
            VCodeGetCmd = new RelayCommand(VCodeGetCmdProc);
            RegCmd = new RelayCommand(RegCmdProc);
        }
        /// <summary>
        /// Clears the code and countdown so that the button can request a new code at once.
        /// </summary>
        public void ResetVCode()
        {
            VCodeBtnContent = "获取验证码";
            VCode = "";
            lastTime = 0; 
            codeTimer?.Stop();
        }
        bool _isPhone;
        public bool IsPhone { get => _isPhone; set=> _isPhone=value; }


        string _resaccount;
        public string RegisterAccountName { get => _resaccount; set =>Set(ref _resaccount,value); }
        string vcode;
        public string VCode
        {
            get => vcode;
            set=>Set(ref vcode,value);
        }
        string pwd;
        public string Password { get => pwd; set=>Set(ref pwd,value); }

        string vcontent;
        public string VCodeBtnContent { get => vcontent; set=>Set(ref vcontent, value); }

        RelayCommand _vcodecmd;
        public RelayCommand VCodeGetCmd
        {
            get => _vcodecmd ; set => _vcodecmd  = value;
        }
        RelayCommand _regcmd;
        public RelayCommand RegCmd
        {
            get => _regcmd ; set => _regcmd  = value;
        }
        private void RegCmdProc()
        {
            if(IsPhone)
            { 
                if (!Validator.IsMobilePhoneNumber(RegisterAccountName))
                {
                    OMessageBox.Show("请输入正确的手机号");
                    return;
                }
            }else
            {
                if(!Validator.IsEmail(RegisterAccountName))
                {
                    OMessageBox.Show("请输入正确的邮箱地址");
                    return;
                }
            }
            // Only emptiness is checked for Password; VCode is not checked here and is sent as
            // entered.
            if (string.IsNullOrEmpty(Password))
            {
                OMessageBox.Show("请输入密码");
                return;
            } 

            var item = new RegisterItem { phone = RegisterAccountName,  password = Password ,vcode=this.VCode };
            item.Complated += Regitem_Complated;
            item.Errored += Regitem_Errored;
            item.Start();
        }
        private void Regitem_Errored(object sender, TEventArgs<string> e)
        {
            OMessageBox.Show(e.Data);
        }

        private void Regitem_Complated(object sender, TEventArgs<Models.APIResult.RegisterResultModel> e)
        {
            OMessageBox.Show("注册成功！");
            Complated?.Invoke(this,EventArgs.Empty);
        }

        int lastTime = 0;
        System.Timers.Timer codeTimer;
        private void VCodeGetCmdProc()
        {
            // A positive lastTime means a countdown is running, so clicks during it send nothing.
            if(this.lastTime > 0)
            {
                return;   
            }
            if (IsPhone)
            {
                if (!Validator.IsMobilePhoneNumber(RegisterAccountName))
                {
                    OMessageBox.Show("请输入正确的手机号");
                    return;
                }
            }
            else
            {

                if (!Validator.IsEmail(RegisterAccountName))
                {
                    OMessageBox.Show("请输入正确的邮箱地址");
                    return;
                }
                // Email accounts pass validation but stop here, so a code is requested only for
                // phone numbers.
                OMessageBox.Show("暂未开发邮箱");
                return;
            }
            // lastTime is set before the request starts, so a click arriving meanwhile is ignored
            // by the check above.
            lastTime = 60; 
            var item = new VerifyCodeItem(false);
            item.phone = this.RegisterAccountName;
            item.Complated += VerifyCodeItem_Complated;
            item.Errored += VerifyCodeItem_Errored;
            item.Start();

            // A new timer is created for each request; its Elapsed handler runs on a thread-pool
            // thread.
            codeTimer = new System.Timers.Timer();
            codeTimer.Interval = 1000;
            codeTimer.Elapsed += CodeTimer_Elapsed ;
            codeTimer.Start();
        }

        private void CodeTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        { 

            // This is a post-decrement: with lastTime 60, the first tick compares 60, leaves 59
            // and shows 59 seconds. The tick that compares 0 stops the timer and leaves lastTime
            // at -1, which the guard in VCodeGetCmdProc treats as idle.
            if (this.lastTime-- <= 0)
            {
                codeTimer.Stop();
                codeTimer = null;
                this.VCodeBtnContent = "获取验证码";
            }
            else
            {
                this.VCodeBtnContent = $"{lastTime}秒后重获取";
            }
        }

        private void VerifyCodeItem_Errored(object sender, TEventArgs<string> e)
        {
            OMessageBox.Show(e.Data);
            codeTimer.Stop();
            codeTimer = null;
            lastTime = 0;
            this.VCodeBtnContent = "获取验证码";
        }

        private void VerifyCodeItem_Complated(object sender, TEventArgs<Models.APIResult.ResultModelBase> e)
        {
            // A completed call with a non-zero Code undoes the countdown the same way the error
            // path does; Code 0 lets it run on.
            if (e.Data.Code != 0)
            {
                codeTimer.Stop();
                codeTimer = null;
                lastTime = 0;
                this.VCodeBtnContent = "获取验证码";
            }
        }

        public event EventHandler Complated;
    }
}

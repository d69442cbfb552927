/*
 * Backs a profile editing window. Its bound string properties hold the values on screen. The save
 * command compares the nickname and e-mail with the cached current user and sends only the changed
 * ones through a ChangeUserInfoItem request. When that request completes, the new values are
 * written back into MemCache, the main window's nickname box is updated and the Close callback
 * supplied by the window runs.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Q.MainExecute.Services;
using Q.MainExecute.Services.WebAPI;
using System;
using System.Windows;

namespace Q.MainExecute.Views.Wnds
{
    public class UserInfoVM : ViewModelBase
    {
        private string _account;
        public string AccountName
        {
            get => _account;
            set => Set(ref _account, value);
        }

        private string _total;
        public string TotalSpan
        {
            get => _total;
            set => Set(ref _total, value);
        }

        private string _used;
        public string UsedSpace
        {
            get => _used;
            set => Set(ref _used, value);
        }

        private string _unused;
        public string UnusedSpace
        {
            get => _unused;
            set => Set(ref _unused, value);
        }

        private string _nick;
        public string NickName
        {
            get => _nick;
            set => Set(ref _nick, value);
        }

        private string _phone;
        public string Phone
        {
            get => _phone;
            set => Set(ref _phone, value);
        }

        private string _mail;
        public string EMail
        {
            get => _mail;
            set => Set(ref _mail, value);
        }

        public RelayCommand ChangeHeadIconCmd { get; set; }

        public RelayCommand SaveBtnCmd { get; set; }

        /// <summary>
        /// Set by the owning window and invoked from ChangeItem_Complated, so it must be assigned
        /// before a save can finish.
        /// </summary>
        public Action Close { get; internal set; }

        public UserInfoVM()
        {
            SaveBtnCmd = new RelayCommand(SaveCmdProc);
        }

        private void SaveCmdProc()
        {
            // A blank or whitespace-only nickname stops the save before any request is built.
            if (string.IsNullOrWhiteSpace(NickName))
            {
                OMessageBox.Show("昵称不能为空");
                return;
            }

            ChangeUserInfoItem item = new ChangeUserInfoItem();
            // Fields equal to the cached values are sent as empty strings. For example, a new
            // nickname with the old e-mail gives email empty and username set to the new nickname.
            item.email = EMail == MemCache.CurrentUser.Email ? string.Empty : EMail;
            item.username = NickName == MemCache.CurrentUser.UserName ? string.Empty : NickName;

            // Both fields empty means nothing changed, so the user is told and no request starts.
            if (item.email == string.Empty && item.username == string.Empty)
            {
                OMessageBox.Show("请检查您是否修改了信息");
                return;
            }
            // Handlers are attached before Start so a completion or error raised by it reaches
            // them.
            item.Complated += ChangeItem_Complated;
            item.Errored += ChangeItem_Errored;
            item.Start();
        }

        private void ChangeItem_Errored(object sender, TEventArgs<string> e)
        {
            OMessageBox.Show(e.Data);
        }

        private async void ChangeItem_Complated(object sender, TEventArgs<Models.APIResult.ResultModelBase> e)
        {
            OMessageBox.Show("修改成功");
            await System.Threading.Tasks.Task.Delay(3000); //延时 3 秒

            // NickName is never blank at this point, so it is always written back, even when it
            // was unchanged and sent as an empty string.
            MemCache.CurrentUser.UserName = NickName;
            // A blank e-mail is not sent, so the server keeps the old one and so does the cache.
            if (!string.IsNullOrEmpty((sender as ChangeUserInfoItem).email))
            {
                MemCache.CurrentUser.Email = EMail;
            }
            // Dispatcher.Invoke runs the text update and Close on the UI thread, whatever thread
            // this continuation resumes on.
            Application.Current.Dispatcher.Invoke(() =>
            {
                (Application.Current.MainWindow as MainWindow).txtNickName.Text = NickName;
                Close();
            });
        }
    }
}

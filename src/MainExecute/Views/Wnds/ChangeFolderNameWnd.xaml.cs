/*
 * Dialog for renaming a folder. The caller sets FolderName and FolderId, the name is shown
 * preselected on load, and submitting sends a rename request. The inputs are locked while the
 * request is pending. Success stores the new name in FolderName and sets DialogResult; failure
 * unlocks the inputs and shows the error.
 */
#pragma warning disable CS1591
#pragma warning disable IDE0005
#pragma warning disable IDE1006

using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;
using System.Windows;


namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// ChangeFolderNameWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ChangeFolderNameWnd : Window
    {
        /// <summary>
        /// The caller reads this back after success, when it holds the submitted name.
        /// </summary>
        public string FolderName { get; set; }

        public string FolderId { get; set; }


        public ChangeFolderNameWnd()
        {
            InitializeComponent();

            this.Loaded += ChangeFolderNameWnd_Loaded;
        }

        private void ChangeFolderNameWnd_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtFolderName.Text = this.FolderName;
            this.txtFolderName.SelectAll();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // An unchanged name sends nothing and leaves the dialog open.
            if (this.FolderName == this.txtFolderName.Text)
            {
                return;
            }
            // Disabling both controls prevents a second request from being sent while one is
            // pending.
            this.OkBtn.IsEnabled = false;
            this.txtFolderName.IsEnabled = false;

            RenameFolderItem item = new RenameFolderItem();
            item.folder_id = this.FolderId;
            item.name = this.txtFolderName.Text;
            item.Errored += Rename_Errored;
            item.Complated += Rename_Complated;
            item.Start();
        }

        private void Rename_Complated(object sender, TEventArgs<ResultModelBase> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.FolderName = this.txtFolderName.Text;
                // Setting DialogResult closes a window opened with ShowDialog, which then returns
                // true to the caller.
                this.DialogResult = true;
            });
        }

        private void Rename_Errored(object sender, TEventArgs<string> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.OkBtn.IsEnabled = true;
                this.txtFolderName.IsEnabled = true;
                this.ShowErrorTip(e.Data);
            });
        }
    }
}

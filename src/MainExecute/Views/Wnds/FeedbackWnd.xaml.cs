/*
 * Collects feedback text, a contact email prefilled from the cached current user and an optional
 * image, then submits them as a FeedbackItem request. Picking an image starts an UploadAttachItem
 * at once. Its success stores the server id in CurrentPicId, which the submit handler sends as
 * pic_id. Submitting is refused while isAttachUploading is set. Both request types report through
 * Complated and Errored events, whose handlers marshal onto the UI thread through the Dispatcher.
 * A successful submit closes the dialog with DialogResult true, and a failed one re-enables OK and
 * shows the error.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// FeedbackWnd.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackWnd : Window
    {
        /// <summary>
        /// Server id of the uploaded image as text, or null when there is no attachment or its
        /// upload failed or was removed.
        /// </summary>
        private string CurrentPicId;
        /// <summary>
        /// True from picking a file until that upload succeeds, fails or is removed; while true, OK
        /// only shows a wait tip.
        /// </summary>
        private bool isAttachUploading;
        /// <summary>
        /// The latest upload; callbacks of an earlier or removed one are ignored.
        /// </summary>
        private Services.WebAPI.UploadAttachItem currentUpload;

        public FeedbackWnd()
        {
            InitializeComponent();
            this.Loaded += FeedbackWnd_Loaded;
        }

        private void FeedbackWnd_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtEmail.Text = Services.MemCache.CurrentUser.Email;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order: content, then email present, then email format, then no pending
            // upload. Each failure shows a tip and returns with OK still enabled.
            if (string.IsNullOrWhiteSpace(this.txtFeedbackContent.Text))
            {
                Services.Ex.WindowEx.ShowErrorTip(this, "请输入反馈内容！");
                return;
            }
            if (string.IsNullOrWhiteSpace(this.txtEmail.Text))
            {
                Services.Ex.WindowEx.ShowErrorTip(this, "请输入邮箱！");
                return;
            };
            if (!Services.Validator.IsEmail(this.txtEmail.Text))
            {
                Services.Ex.WindowEx.ShowErrorTip(this, "邮箱格式输入有误！");
                return;
            }
            if (this.isAttachUploading == true)
            {
                Services.Ex.WindowEx.ShowNormalTip(this, "请等待图片上传完成后提交！");
                return;
            }
            // Disabled so repeated clicks cannot send duplicate feedback. Only the error path
            // re-enables it, because success closes the window.
            this.OkBtn.IsEnabled = false;
            var item = new Services.WebAPI.FeedbackItem()
            {
                email = this.txtEmail.Text,
                content = this.txtFeedbackContent.Text,
                pic_id = this.CurrentPicId,
                score = null
            };
            item.Complated += FeedbackItem_Complated;
            item.Errored += FeedbackItem_Errored;
            item.Start();
        }

        private void FeedbackItem_Errored(object sender, Services.TEventArgs<string> e)
        {
            // Marshals onto the UI thread so the button and tip can be touched. e.Data carries the
            // error text.
            this.Dispatcher.Invoke(() =>
            {
                this.OkBtn.IsEnabled = true;
                Services.Ex.WindowEx.ShowErrorTip(this, e.Data);
            });
        }

        private void FeedbackItem_Complated(object sender, Services.TEventArgs<Models.APIResult.ResultModelBase> e)
        {
            // The async lambda shows the success tip, waits 500 ms so it stays visible, then sets
            // DialogResult, which closes the modal dialog.
            this.Dispatcher.Invoke(async () =>
            {
                Services.Ex.WindowEx.ShowNormalTip(this, "反馈提交成功！");
                await Task.Delay(500);
                this.DialogResult = true;
            });
        }

        private void txtFeedbackContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an exactly empty box turns transparent, so whitespace-only content counts as
            // text here, unlike the email handler.
            if (this.txtFeedbackContent.Text == string.Empty)
            {
                this.txtFeedbackContent.Background = Brushes.Transparent;
            }
            else
            {
                this.txtFeedbackContent.Background = Brushes.White;
            }
        }

        private void txtEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.txtEmail.Text))
            {
                this.txtEmail.Background = null;
            }
            else
            {
                this.txtEmail.Background = Brushes.White;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Multiselect = false;
            ofd.Filter = "图片文件(*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png";
            if (ofd.ShowDialog() == true)
            {
                Services.WebAPI.UploadAttachItem item = new Services.WebAPI.UploadAttachItem()
                {
                    FileName = ofd.FileName
                };
                item.Complated += UploadAttachItem_Complated;
                item.Errored += UploadAttachItem_Errored;
                // Recorded before Start so any callback from this upload matches currentUpload,
                // and a callback from an earlier pick no longer does.
                this.currentUpload = item;
                item.Start();
                // The preview comes from the local file immediately, before the upload finishes.
                this.imgUpload.Source = new BitmapImage(new Uri(ofd.FileName, UriKind.Absolute));
                this.txtAttachState.Text = "附件正在上传...";
                this.isAttachUploading = true;
            }
        }

        private void UploadAttachItem_Errored(object sender, Services.TEventArgs<string> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                // A failure of the current upload clears the preview and any id without showing a
                // tip. Failures of superseded uploads change nothing.
                if (sender != this.currentUpload)
                {
                    return;
                }
                this.txtAttachState.Text = "";
                this.imgUpload.Source = null;
                this.isAttachUploading = false;
                this.CurrentPicId = null;
            });
        }

        private void UploadAttachItem_Complated(object sender, Services.TEventArgs<Services.WebAPI.UploadAttachResultModel> e)
        {
            // Cast before dispatching so the reference comparison below can decide whether this is
            // still the current upload.
            var item = sender as Services.WebAPI.UploadAttachItem;
            this.Dispatcher.Invoke(() =>
            {
                if (item != this.currentUpload)
                {
                    return;
                }
                this.txtAttachState.Text = item.FileName;
                this.isAttachUploading = false;
                Services.Ex.WindowEx.ShowNormalTip(this, "附件上传成功！");
                // The numeric id from the upload result is kept as a string to fill
                // FeedbackItem.pic_id.
                this.CurrentPicId = item.Result.id.ToString();
                // The remove button and its ellipse appear only after a successful upload, not
                // while one is pending.
                this.delImageBtn.Visibility = Visibility.Visible;
                this.ellipse.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Only clears local state; an in-flight or finished upload is not cancelled or deleted on
        /// the server, and its callbacks are then ignored.
        /// </summary>
        private void DelImageBtn_Click(object sender, RoutedEventArgs e)
        {
            this.currentUpload = null;
            this.isAttachUploading = false;
            this.CurrentPicId = null;
            this.delImageBtn.Visibility = Visibility.Collapsed;
            this.ellipse.Visibility = Visibility.Collapsed;
            this.txtAttachState.Text = "";
            this.imgUpload.Source = null;
            Services.Ex.WindowEx.ShowNormalTip(this, "已移除附件");
        }
    }
}

/*
 * Upload progress window that asks for confirmation whenever it is closed without DialogResult set
 * to true, such as by the title bar's close button; choosing anything but OK cancels the close.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// UploadingWnd.xaml 的交互逻辑
    /// </summary>
    public partial class UploadingWnd : Window
    {
        public UploadingWnd()
        {
            InitializeComponent();
            this.Closing += UploadingWnd_Closing;
        }

        private void UploadingWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.DialogResult != true)
            {
                if (MessageBox.Show("正在上传文件，您确定要取消上传吗？", "Calvatix", MessageBoxButton.OKCancel) != MessageBoxResult.OK)//说明按下了右上角的x
                {
                    e.Cancel = true;
                    return;
                }
            }
        }
    }
}

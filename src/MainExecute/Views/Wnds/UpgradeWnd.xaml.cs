/*
 * Shows the new version's number and notes from the given model; confirming disables the button
 * and feeds download progress into the bar. A failed download reports the error and re-enables the
 * button for another try, leaving the window open.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using Q.MainExecute.Services;
using Q.MainExecute.Services.WebAPI;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// UpgradeWnd.xaml 的交互逻辑：升级时下载安装包到 UpdateTempFilePath，成功后以 true 关闭。
    /// </summary>
    public partial class UpgradeWnd : Window
    {
        readonly ClientVersionDataModel version;

        internal UpgradeWnd(ClientVersionDataModel version)
        {
            InitializeComponent();
            this.version = version;
            txtTitle.Text = "新版本 " + version.version;
            txtContent.Text = version.content;
        }

        private async void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            btnOk.IsEnabled = false;
            progress.Visibility = Visibility.Visible;
            // The data folder may not exist yet and the download would fail without it; creating a
            // folder that exists does nothing.
            Directory.CreateDirectory(Path.GetDirectoryName(ConstantsService.current.UpdateTempFilePath));
            using (var client = new WebClient())
            {
                // WebClient raises this on the thread that started the download, here the UI
                // thread, so the bar can be set directly.
                client.DownloadProgressChanged += (s, ee) => progress.Value = ee.ProgressPercentage;
                try
                {
                    await client.DownloadFileTaskAsync(version.url, ConstantsService.current.UpdateTempFilePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "下载失败：" + ex.Message);
                    btnOk.IsEnabled = true;
                    return;
                }
            }
            // Reached only after a complete download; setting DialogResult closes the window.
            DialogResult = true;
        }
    }
}

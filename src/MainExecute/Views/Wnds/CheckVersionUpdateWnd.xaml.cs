/*
 * Window that checks for, downloads and installs a newer application version, working with the
 * static DownloadNewVersionService so a download outlives the window. On load it branches on the
 * service status. Unstart queries the server with GetUpgradeItem, Downloading only reattaches the
 * progress and completion callbacks, and any other status goes straight to the install state. The
 * callbacks run their UI changes through Dispatcher.Invoke, and Unloaded detaches them again
 * through RemoveAction. The single button then starts the download, installs, or just closes,
 * depending on the flags set along the way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Q.MainExecute.Services;
using Q.MainExecute.Services.Ex;
using Q.MainExecute.Services.WebAPI;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// CheckVersionUpdateWnd.xaml 的交互逻辑
    /// </summary>
    public partial class CheckVersionUpdateWnd : Window
    {
        /// <summary>
        /// IsCanUpgrade means a newer version is known, and IsCanSetup means its package is ready
        /// to install. Url is only filled when the package still has to be downloaded, while
        /// Version feeds the progress text and SetupNewVersion.
        /// </summary>
        bool IsCanUpgrade, IsCanSetup;
        string Url, Version;
        public CheckVersionUpdateWnd()
        {
            InitializeComponent();

            this.Loaded += CheckVersionUpdateWnd_Loaded;
            this.Unloaded += CheckVersionUpdateWnd_Unloaded;
        }

        private void CheckVersionUpdateWnd_Unloaded(object sender, RoutedEventArgs e)
        {
            DownloadNewVersionService.RemoveAction();
        }

        private void CheckVersionUpdateWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (DownloadNewVersionService.Status == DownloadNewVersionServiceStatus.Unstart)
            {
                // Callbacks are attached before the check so a download started later from
                // Button_Click reports to this window.
                DownloadNewVersionService.DownloadComplated = DownloadComlatedProc;
                DownloadNewVersionService.DownloadProgress = DownloadProgressProc;
                GetUpgradeItem item = new GetUpgradeItem();
                item.Complated += (ss, ee) =>
                {
                    var version = System.Version.Parse(ee.Data.data.version);
                    this.Dispatcher.Invoke(() =>
                    {
                        // Version compares field by field numerically, so a server version 1.2.10
                        // counts as newer than 1.2.9; an equal or older one shows the up-to-date
                        // tip instead.
                        if (version > this.GetAppVersion())
                        {
                            this.IsCanUpgrade = true;
                            this.VersionLog.Text = ee.Data.data.content;
                            this.Version = ee.Data.data.version;
                            // Version text and log are also kept on the service, so a reopened
                            // window taking the final branch of this handler can show them without
                            // asking the server again.
                            DownloadNewVersionService.LogContent = ee.Data.data.content;
                            DownloadNewVersionService.Version = this.Version;
                            // When CheckDownload returns true the window skips the download and
                            // offers install at once.
                            if (DownloadNewVersionService.CheckDownload(version))
                            {
                                this.OkBtn.Content = "更新并重启";
                                IsCanSetup = true;
                            }
                            else
                            {
                                this.Url = ee.Data.data.url;
                            }
                            this.GridChecking.Visibility = Visibility.Collapsed;
                            this.GridOvering.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            txtTip.Text = "您当前使用的已经是最新版本！";
                            CheckProgressBar.Visibility = Visibility.Collapsed;
                        }
                    });

                };
                item.Errored += (ss, ee) =>
                {
                    MessageBox.Show(ee.Data);
                };
                item.Start();
            }
            else if (DownloadNewVersionService.Status == DownloadNewVersionServiceStatus.Downloading)
            {
                DownloadNewVersionService.DownloadComplated = DownloadComlatedProc;
                DownloadNewVersionService.DownloadProgress = DownloadProgressProc;
            }
            else
            {
                this.GridChecking.Visibility = Visibility.Collapsed;
                this.GridOvering.Visibility = Visibility.Visible;
                this.VersionLog.Text = DownloadNewVersionService.LogContent;
                this.Version = DownloadNewVersionService.Version;
                this.OkBtn.Content = "更新并重启";
                IsCanUpgrade = true;
                IsCanSetup = true;
            }
        }
        private void DownloadProgressProc(double progress)
        {
            this.Dispatcher.Invoke(() =>
            {
                CheckProgressBar.IsIndeterminate = false;
                CheckProgressBar.Minimum = 0;
                CheckProgressBar.Maximum = 1;
                CheckProgressBar.Value = progress;
                // Progress is a fraction from 0 to 1, matching the bar range; for example 0.4567
                // is shown as 45.67% next to the version.
                txtTip.Text = string.Format("V{0}正在下载{1}%", Version, (progress * 100).ToString("f2"));
            });
        }

        private void DownloadComlatedProc()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.GridChecking.Visibility = Visibility.Collapsed;
                this.GridOvering.Visibility = Visibility.Visible;
                this.OkBtn.Content = "更新并重启";
                IsCanUpgrade = true;
                IsCanSetup = true;
            });
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Without a newer version, or with a download already running, the button only closes
            // the window; the Downloading branch of the load handler reattaches to that download
            // when the window opens again.
            if (IsCanUpgrade)
            {
                if (IsCanSetup)
                {
                    this.DialogResult = true;
                    (Application.Current as App).SetupNewVersion(this.Version);
                }
                else if (DownloadNewVersionService.Status != DownloadNewVersionServiceStatus.Downloading)
                {
                    // Set before Start, which completes at once when the package is already there,
                    // so the install label from DownloadComlatedProc is not overwritten.
                    OkBtn.Content = "下载中...";
                    DownloadNewVersionService.Start(this.Version, this.Url);
                }
                else
                {
                    this.DialogResult = true;
                }
            }
            else
            {
                this.DialogResult = true;
            }
        }
    }
}

/*
 * Downloads a new program version's installer on a background thread into a fixed folder under the
 * user's Documents, then signals completion. Callers use the static members only: Start builds the
 * target path, returns early if a download already began or the file exists, and otherwise creates
 * one instance whose thread streams the response to disk. Status is shared state across all calls:
 * Start sets it to Downloading, completion sets it to Downloaded, and failure resets it to
 * Unstart. Progress and completion go to the static callbacks when set, and a message box appears
 * when no completion callback is set.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;

namespace Q.MainExecute.Services
{
    class DownloadNewVersionService
    {
        /// <summary>
        /// Full path of the installer file this instance writes.
        /// </summary>
        private string FileName { get; set; }
        private string Url { get; set; }

        private DownloadNewVersionService(string filename, string url)
        {
            this.FileName = filename;
            this.Url = url;
        }

        public static string LogContent { get; set; }
        public static string Version { get; set; }
        /// <summary>
        /// Receives the fraction done, from 0 to 1, on the download thread.
        /// </summary>
        public static Action<double> DownloadProgress { get; set; }
        public static Action DownloadComplated { get; set; }
        public static DownloadNewVersionServiceStatus Status { get; set; }

        /// <summary>
        /// With the callbacks cleared, progress is no longer reported and completion falls back to
        /// the install prompt.
        /// </summary>
        public static void RemoveAction()
        {
            DownloadComplated = null;
            DownloadProgress = null;
        }

        public static void Start(string version, string url)
        {
            // Only the Unstart state may begin a download, so repeated calls while Downloading or
            // Downloaded do nothing.
            if (DownloadNewVersionService.Status != DownloadNewVersionServiceStatus.Unstart) { return; }

            var filename = $"Q匣子_{version}.exe";

            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Q匣子");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            dir = Path.Combine(dir, "安装包");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            string fullFilePath = Path.Combine(dir, filename);

            // An installer already on disk counts as downloaded, with no network request.
            if (File.Exists(fullFilePath))
            {
                DownloadNewVersionService.DoDownloadComplated(version);
                return ;
            }

            var downloader = new DownloadNewVersionService(fullFilePath, url);
            downloader.StartDownload();
        }

        /// <summary>
        /// 判断新版本程序是否已经下载完成
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        internal static bool CheckDownload(Version version)
        {
            var filename = $"Q匣子_{version}.exe";

            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Q匣子");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            dir = Path.Combine(dir, "安装包");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            string fullFilePath = Path.Combine(dir, filename);

            return File.Exists(fullFilePath);
        }

        static void DoDownloadComplated(string version)
        {
            // Status is set before the prompt or callback runs, so an exception thrown by them is
            // not treated as a download failure in Proc's catch block.
            Status = DownloadNewVersionServiceStatus.Downloaded;

            if (DownloadComplated == null)
            {
                if (MessageBox.Show($"Q匣子新版{version}下载完毕，是否安装？", "Q匣子", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The setup call is marshalled to the UI thread through the dispatcher.
                    Application.Current.Dispatcher.Invoke(() => (Application.Current as App).SetupNewVersion(version));
                }
            }
            else
            {
                DownloadComplated();
            }
        }

        private void StartDownload()
        {
            // Set before the thread starts, so a second Start meanwhile returns at once.
            Status = DownloadNewVersionServiceStatus.Downloading;
            // A background thread does not keep the process alive if the app exits during a
            // download.
            var t = new Thread(Proc);
            t.IsBackground = true;
            t.Start();
        }
        private void Proc()
        {
            var req = WebRequest.CreateHttp(Url);
            WebResponse rsp = null;
            try
            {
                rsp = req.GetResponse();
                if (rsp is HttpWebResponse)
                {
                    var httpRsp = rsp as HttpWebResponse;
                    // ContentLength is -1 when the server sends no length, and then no progress is
                    // reported.
                    var length = httpRsp.ContentLength;
                    using (var Reader = new BinaryReader(httpRsp.GetResponseStream()))
                    {
                        // An older or partial file is removed first, so nothing is left over past
                        // the new content.
                        if (File.Exists(FileName))
                        {
                            File.Delete(FileName);
                        }

                        var offset = 0L;
                        using (var Writer = new BinaryWriter(File.OpenWrite(FileName)))
                        {
                            var buffer = new byte[1024 * 4];
                            while (true)
                            {
                                var r = Reader.Read(buffer, 0, buffer.Length);
                                if (r == 0) { break; }
                                offset += r;
                                Writer.Write(buffer, 0, r);
                                // Example: with a length of 8192 and 4096-byte chunks, the first
                                // chunk reports 0.5 and the second reports 1.0.
                                if (length > 0) DownloadNewVersionService.DownloadProgress?.Invoke(offset * 1d / length);
                            }
                        }

                        // A byte count that differs from the announced length counts as a failure
                        // and goes to the catch block, which deletes the file.
                        if (length >= 0 && offset != length)
                        {
                            throw new IOException();
                        }
                    }

                    DoDownloadComplated(Version);
                    
                }
            }
            catch (Exception)
            {
                // A failure in the completion handlers leaves the finished file in place.
                if (Status == DownloadNewVersionServiceStatus.Downloaded) { return; }
                // Back to the first state, so that a later try can start again.
                Status = DownloadNewVersionServiceStatus.Unstart;
                // Failure to delete the partial file is ignored, so the warning is still shown.
                try
                {
                    if (File.Exists(FileName))
                    {
                        File.Delete(FileName);
                    }
                }
                catch (Exception)
                {
                }
                MessageBox.Show($"Q匣子新版{Version}下载失败，请检查网络后重试。", "Q匣子", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}

/*
 * Downloads one attachment over HTTP on a background thread and saves the response body to a local
 * file. Start spawns the thread, which builds the request URL from the host, RUrl, Id and the
 * current user's access token, then copies the body to FileName. Complated is raised with Id on
 * success and Errored with the exception text on failure. Id and FileName must be set before
 * Start, and the handlers run on the worker thread.
 */
using Q.MainExecute.Views.UCs;
using System;
using System.Net;
using System.Threading;

namespace Q.MainExecute.Services.WebAPI
{
    /// <summary>
    /// 注意，因为此处为附件，接口内部无此方法。
    /// </summary>
    class GetAttachItem : IWebAPI_Base<string>
    {
        public string Result { get; set; }

        public event EventHandler<TEventArgs<string>> Complated;

        public event EventHandler<TEventArgs<string>> Errored;

        public string RUrl { get; set; } = "/api/files/";

        public string Id { get; set; }

        public string Hash { get; set; }

        public string FileName { get; set; }

        public AttachmentItemModel AttachInfo { get; internal set; }

        public void Start()
        {
            // A background thread will not keep the process alive at exit, and Start returns at
            // once.
            var 线程 = new Thread(RunStartProc) { IsBackground = true };
            线程.Start();
        }
        /// <summary>
        /// 自写方法
        /// </summary>
        void RunStartProc()
        {
            var 请求 = WebRequest.CreateHttp(ConstWebSocket.Host + RUrl + Id + "?type=view&accessToken=" + MemCache.CurrentUser.AccessToken);
            请求.UserAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64; rv:61.0) Gecko/20100101 Firefox/61.0";
            WebResponse 响应 = null;
            try
            {
                响应 = 请求.GetResponse();
                // If the response is not an HTTP response, nothing is written and neither event
                // fires.
                if (响应 is HttpWebResponse)
                {
                    using (var 单网络文件 = new System.IO.BinaryReader((响应 as HttpWebResponse).GetResponseStream()))
                    {
                        // File.Create overwrites any existing file at FileName.
                        using (var 单本地文件 = new System.IO.BinaryWriter(System.IO.File.Create(this.FileName)))
                        {
                            byte[] 缓存 = new byte[4096];
                            while (true)
                            {
                                int sz = 单网络文件.Read(缓存, 0, 缓存.Length);
                                // Read returns 0 only at the end of the stream, and only the sz
                                // bytes actually read are written.
                                if (sz == 0) break;
                                单本地文件.Write(缓存, 0, sz);
                            }
                        }
                        // This is raised after the writer is disposed, so the file is already
                        // closed when handlers open it.
                        Complated?.Invoke(this, new TEventArgs<string>(Id));
                    }
                }
            }
            catch (WebException e)
            {
                // An error status comes with a response of its own; closing it frees the connection.
                e.Response?.Close();
                Errored?.Invoke(this, new TEventArgs<string>(e.ToString()));
            }
            catch (Exception e)
            {
                Errored?.Invoke(this, new TEventArgs<string>(e.ToString()));
            }
        }
    }
}

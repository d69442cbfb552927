using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Q.MainExecute.Services.WebAPI
{
    /// <summary>
    /// Downloads an attachment on a background thread, addressed by AttachId and the current user's
    /// access token.
    /// </summary>
    class SaveAttachItem : IWebAPI_Base<string>
    {
        public long AttachId { get; set; }

        public string SaveFileName { get; set; }
        public string Result { get; set; }
        public string RUrl { get; set; }

        public event EventHandler<TEventArgs<string>> Errored;

        public event EventHandler<TEventArgs<string>> Complated;

        public SaveAttachItem()
        {
            RUrl = "s/savetolocal?acctoken=";
        }

        public void Start()
        {
            // A background thread does not keep the process alive when the main window closes.
            var t = new Thread(DownloadAttachProc) {IsBackground = true};
            t.Start();
        }


        void DownloadAttachProc()
        {
            var httpWebReq = WebRequest.CreateHttp(ConstWebSocket.Host + "/" + RUrl + 
                AttachId + "&attachname=&fileName=" + MemCache.CurrentUser.AccessToken);
            httpWebReq.Method = "GET";
            try
            {
                // Anything thrown here is rethrown on the worker thread, where no caller can catch
                // it.
                var response = httpWebReq.GetResponse();
                if (response is HttpWebResponse)
                {
                    using (new BinaryReader((response as HttpWebResponse).GetResponseStream()))
                    {
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

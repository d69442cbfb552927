/*
 * Builds a GET request from the host, RUrl, the current user's access token and AttachId, then
 * runs it on a background thread that Start launches. The response body is streamed straight into
 * a new file. On success, Result is set to the saved path and Complated fires; any exception fires
 * Errored with the exception's text instead.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Q.MainExecute.Services.WebAPI
{
    /// <summary>
    /// Downloads an attachment on a background thread, addressed by AttachId and the current user's
    /// access token, into SaveFileName.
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
            // The access token is appended directly after this prefix, so RUrl must end with the
            // query key the token belongs to.
            RUrl = "s/savetolocal?acctoken=";
        }

        public void Start()
        {
            // IsBackground lets the process exit without waiting for an unfinished download.
            var t = new Thread(DownloadAttachProc) {IsBackground = true};
            t.Start();
        }


        void DownloadAttachProc()
        {
            var httpWebReq = WebRequest.CreateHttp(ConstWebSocket.Host + "/" + RUrl + 
                MemCache.CurrentUser.AccessToken + "&attachname=&fileName=" + AttachId);
            httpWebReq.Method = "GET";
            try
            {
                // Failures are reported through Errored: the worker thread has no caller to catch
                // them.
                var response = httpWebReq.GetResponse();
                // If the response is not an HttpWebResponse, nothing is written and neither event
                // fires.
                if (response is HttpWebResponse)
                {
                    using (var reader = new BinaryReader((response as HttpWebResponse).GetResponseStream()))
                    {
                        // File.Create overwrites any existing file at SaveFileName.
                        using (var file = File.Create(SaveFileName))
                        {
                            reader.BaseStream.CopyTo(file);
                        }
                        Result = SaveFileName;
                        Complated?.Invoke(this, new TEventArgs<string>(SaveFileName));
                    }
                }
            }
            catch (Exception e)
            {
                Errored?.Invoke(this, new TEventArgs<string>(e.ToString()));
            }
        }
    }
}

/*
 * Uploads one file as a multipart/form-data POST on a background thread. Each Paramters entry
 * becomes a text part, the file becomes the part named "file", and the JSON reply is parsed into
 * Result. Stop sets a flag that the worker checks before connecting, after each 4096-byte chunk
 * and before reading the response; when the flag is seen, the worker returns without raising
 * either event. Complated fires after the request finishes, and any exception raises Errored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Q.MainExecute.Services.WebAPI
{
    class UploadAttachItem : IWebAPI_Base<UploadAttachResultModel>
    {
        public string FileName { get; set; }
        public Dictionary<string, string> Paramters { get; set; }
        public UploadAttachResultModel Result { get; set; }
        public string RUrl { get; set; }

        public Views.Wnds.UploadingWnd UploadWnd{ get; internal set; }

        /// <summary>
        /// Stop writes this flag and the worker thread reads it; it is only polled, so it cannot
        /// interrupt a call that is already blocking.
        /// </summary>
        bool isStopped;

        public event EventHandler<TEventArgs<UploadAttachResultModel>> Complated;

        public event EventHandler<TEventArgs<string>> Errored;


        public UploadAttachItem()
        {
            RUrl = "api/files?access_token=";
        }

        public void Start()
        {
            var t = new Thread(RunUploadThreadFunc) { IsBackground = true };
            t.Start();
        }

        void RunUploadThreadFunc()
        {
            if (isStopped) return;
            String contentType = null;
            // Only the extension decides the file part's Content-Type; ToLower makes ".JPG" match
            // the jpeg case, and any unlisted extension falls back to application/octet-stream.
            var extName = Path.GetExtension(FileName).ToLower();
            if (extName == ".jpg" || extName == ".jpeg" || extName == ".jpe")
            {
                contentType = "image/jpeg";
            }
            else if (extName == ".png")
            {
                contentType = "image/png";
            }
            else if (extName == ".gif")
            {
                contentType = "image/gif";
            }
            else
            {
                contentType = "application/octet-stream";
            }


            // A GUID in "N" form has no dashes, which gives a boundary unlikely to appear inside
            // the file bytes.
            var boundary = "---------------" + Guid.NewGuid().ToString("N");
            var httpWebReq = WebRequest.CreateHttp(ConstWebSocket.Host + "/" + RUrl + MemCache.CurrentUser.AccessToken);
            httpWebReq.Method = "POST";
            httpWebReq.UserAgent = "ES-Agent";
            httpWebReq.ContentType = "Multipart/form-data;boundary=" + boundary;
            httpWebReq.KeepAlive = true;
            // Each part opens with CRLF, "--", the boundary and CRLF; the closing delimiter adds
            // "--" after the boundary to end the body.
            var beginboundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            var endboundary =
                Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            if (isStopped) return;
            try
            {
                using (var requestStream = httpWebReq.GetRequestStream())
                {
                    var template = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";

                    // When Paramters is null, the body holds only the file part.
                    if (Paramters != null)
                        foreach (var item in Paramters)
                        {
                            requestStream.Write(beginboundary, 0, beginboundary.Length);
                            var formitems = string.Format(template, item.Key,
                                item.Value);
                            var formitembytes = Encoding.UTF8.GetBytes(formitems);
                            requestStream.Write(formitembytes, 0, formitembytes.Length);
                        }

                    const string headerTemplate =
                        "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";

                    var buffer = new byte[4096];
                    var byteRead = 0;


                    requestStream.Write(beginboundary, 0, beginboundary.Length);
                    var header = string.Format(headerTemplate, "file",
                        Path.GetFileName(FileName), contentType);
                    var heaerbytes = Encoding.UTF8.GetBytes(header);
                    requestStream.Write(heaerbytes, 0, heaerbytes.Length);
                    using (
                        var fileStream = new FileStream(FileName,
                            FileMode.Open, FileAccess.Read))
                    {
                        // Read returns 0 only at end of file; a return inside the loop leaves the
                        // using blocks, which closes both streams without writing the end
                        // boundary.
                        while ((byteRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            requestStream.Write(buffer, 0, byteRead);
                            if (isStopped) return;
                        }
                    }

                    requestStream.Write(endboundary, 0, endboundary.Length);
                }
                if (isStopped) return;
                var httpResponse = httpWebReq.GetResponse();

                // If the response is not an HttpWebResponse, Result keeps its previous value, but
                // Complated still fires.
                if (httpResponse is HttpWebResponse)
                {
                    using (var responseStream = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        var res = responseStream.ReadToEnd();
                        Result = JsonConvert.DeserializeObject<UploadAttachResultModel>(res);
                    }
                }
                // Handlers receive an empty event argument and must read Result for the server's
                // id, md5, name and size.
                Complated?.Invoke(this, new TEventArgs<UploadAttachResultModel>());
            }
            catch (WebException)
            {
                // Web failures and all other exceptions raise Errored in the same way, with no
                // message attached.
                Errored?.Invoke(this, new TEventArgs<string>());
            }
            catch (Exception)
            {
                Errored?.Invoke(this, new TEventArgs<string>());
            }
        }

        internal void Stop()
        {
            isStopped = true;
        }
    }

    /// <summary>
    /// The server's reply to an upload: the attachment's id, the MD5 of its bytes, its name and size.
    /// </summary>
    public class UploadAttachResultModel
    {
        public long id { get; set; }
        public string md5 { get; set; }
        public string name { get; set; }
        public long size { get; set; }
    }
}

/*
 * Starts a local note server process, registers and logs in an account through its HTTP form
 * routes, and stores the host and access token in the static ConstWebSocket.Host and
 * MemCache.CurrentUser for the attachment classes to read. The fixture queues the server's
 * standard output line by line and pulls the listening address and the printed verification code
 * from that queue. The tests turn each transfer item's completion and error events into one
 * awaited task. They check an upload's hash and size, a byte-for-byte round trip, and that
 * transfers which cannot succeed raise their error event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Q.MainExecute.Services;
using Q.MainExecute.Services.WebAPI;
using Xunit;

namespace Q.Tests
{
    /// <summary>
    /// The note server stand-in on a free port, with a registered and logged-in account.
    /// </summary>
    public sealed class NoteServerFixture : IDisposable
    {
        readonly Process server;
        /// <summary>
        /// Filled by the output handler and drained by Next; a line that matches no pattern is
        /// consumed and lost, so patterns must be asked for in the order the server prints them.
        /// </summary>
        readonly BlockingCollection<string> output = new BlockingCollection<string>();

        public NoteServerFixture()
        {
            // Built beside this project, in the same configuration (tests/bin/<configuration>/net10.0).
            var testBin = new DirectoryInfo(AppContext.BaseDirectory);
            // Climbs four directories to the repository root and reuses the configuration folder
            // name, so a Debug test run starts a Debug server.
            var dll = Path.Combine(testBin.Parent.Parent.Parent.Parent.FullName, "stubs", "NoteServer", "bin", testBin.Parent.Name, "net10.0", "NoteServer.dll");
            // Port 0 lets the OS pick a free port; the actual address is read back from the
            // server's log line.
            server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:0") { RedirectStandardOutput = true });
            server.OutputDataReceived += (s, e) => { if (e.Data != null) output.Add(e.Data); };
            server.BeginOutputReadLine();
            // Must be set before any request, since Post builds every URL from this static host.
            ConstWebSocket.Host = Next(@"Now listening on: (http://\S+)");

            var http = new HttpClient();
            string Post(string route, Dictionary<string, string> form) =>
                http.PostAsync(ConstWebSocket.Host + route, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
            Post("/vcode", new Dictionary<string, string> { ["phone"] = "13800138000" });
            // The code only appears in the server's console output, so it is read after the /vcode
            // request.
            var vcode = Next(@"\[verification code\] phone 13800138000 .*: (\d+)");
            Post("/register", new Dictionary<string, string> { ["phone"] = "13800138000", ["password"] = "secret1", ["vcode"] = vcode });
            var login = JsonDocument.Parse(Post("/login", new Dictionary<string, string> { ["account"] = "13800138000", ["password"] = "secret1" }));
            MemCache.CurrentUser = new UserInfo { AccessToken = login.RootElement.GetProperty("token").GetString() };
        }

        string Next(string pattern)
        {
            // The 30-second wait restarts with every line taken, so a server that keeps printing
            // unmatched lines delays the timeout.
            while (output.TryTake(out var line, TimeSpan.FromSeconds(30)))
            {
                var m = Regex.Match(line, pattern);
                if (m.Success) return m.Groups[1].Value;
            }
            throw new TimeoutException("the note server printed no line like " + pattern);
        }

        public void Dispose()
        {
            server.Kill();
        }
    }

    public class AttachmentTests : IClassFixture<NoteServerFixture>
    {
        /// <summary>
        /// Handlers are attached before start runs, so an event raised synchronously is not missed,
        /// and the first outcome wins. A 30-second timeout raises TimeoutException, which the
        /// tests' ThrowsAsync&lt;Exception&gt; does not accept, because it requires that exact
        /// type.
        /// </summary>
        static Task<T> Run<T>(Action<EventHandler<TEventArgs<T>>, EventHandler<TEventArgs<string>>> subscribe, Action start)
        {
            var done = new TaskCompletionSource<T>();
            // A null error message becomes "errored".
            subscribe((s, e) => done.TrySetResult(e.Data), (s, e) => done.TrySetException(new Exception(e.Data ?? "errored")));
            start();
            return done.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }

        [Fact]
        public async Task AnUploadedFileDownloadsBackUnchanged()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            var bytes = new byte[10000];
            // Seed 7 gives the same 10000 bytes on every run.
            new Random(7).NextBytes(bytes);
            File.WriteAllBytes(file, bytes);

            var upload = new UploadAttachItem { FileName = file };
            await Run<UploadAttachResultModel>((c, e) => { upload.Complated += c; upload.Errored += e; }, upload.Start);
            // The expected hash is lowercased to match the form of the md5 value in the result.
            Assert.Equal(Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant(), upload.Result.md5);
            Assert.Equal(bytes.Length, upload.Result.size);

            var downloaded = file + ".down";
            var download = new GetAttachItem { Id = upload.Result.id.ToString(), FileName = downloaded };
            await Run<string>((c, e) => { download.Complated += c; download.Errored += e; }, download.Start);
            Assert.Equal(bytes, File.ReadAllBytes(downloaded));
        }

        [Fact]
        public async Task ATransferThatCannotBeDoneIsErrored()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // This id is expected to match no attachment on the freshly started server.
            var download = new GetAttachItem { Id = "987654321", FileName = file };
            await Assert.ThrowsAsync<Exception>(() => Run<string>((c, e) => { download.Complated += c; download.Errored += e; }, download.Start));
            // A download that fails must leave no file at the target path.
            Assert.False(File.Exists(file));

            var save = new SaveAttachItem { AttachId = 987654321, SaveFileName = file };
            await Assert.ThrowsAsync<Exception>(() => Run<string>((c, e) => { save.Complated += c; save.Errored += e; }, save.Start));

            // A file that is gone by the time the upload starts.
            var upload = new UploadAttachItem { FileName = file + ".png" };
            await Assert.ThrowsAsync<Exception>(() => Run<UploadAttachResultModel>((c, e) => { upload.Complated += c; upload.Errored += e; }, upload.Start));
        }
    }
}

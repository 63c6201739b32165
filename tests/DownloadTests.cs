using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace POCPCLauncher.Tests
{
    public class DownloadTests : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        private readonly HttpListener _listener = new HttpListener();

        private readonly string _url;

        private readonly byte[] _file = Enumerable.Range(0, 65536).Select(x => (byte)x).ToArray();

        public DownloadTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(_url);
            _listener.Start();
            Task.Run(() => Serve());
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/LauncherVersion.json":
                    case "/Client.zip":
                        var body = context.Request.Url.AbsolutePath == "/Client.zip" ? _file : Encoding.UTF8.GetBytes("{\"Version\": \"1.0.1\"}");
                        response.ContentLength64 = body.Length;
                        response.OutputStream.Write(body, 0, body.Length);
                        break;
                    case "/Slow.zip":
                        response.ContentLength64 = _file.Length * 16;
                        var deadline = DateTime.UtcNow + Timeout;
                        while (DateTime.UtcNow < deadline)
                        {
                            response.OutputStream.Write(_file, 0, 1024);
                            response.OutputStream.Flush();
                            Thread.Sleep(100);
                        }
                        break;
                    default:
                        response.StatusCode = 404;
                        break;
                }
                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }

        private static async Task<T> Within<T>(Task<T> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(Timeout)));
            return await task;
        }

        [Fact]
        public async Task DataDownloadGivesTheServedBytesOrFail()
        {
            var found = new TaskCompletionSource<Tuple<DownloadResult, byte[]>>();
            var missing = new TaskCompletionSource<DownloadResult>();

            WebDownLoader.Instance.GetDataAsync(_url + "LauncherVersion.json", (result, bytes) => found.SetResult(Tuple.Create(result, bytes)));
            WebDownLoader.Instance.GetDataAsync(_url + "Missing.json", (result, bytes) => missing.SetResult(result));

            var data = await Within(found.Task);
            Assert.Equal(DownloadResult.Success, data.Item1);
            Assert.Equal("{\"Version\": \"1.0.1\"}", Encoding.UTF8.GetString(data.Item2));
            Assert.Equal(DownloadResult.Fail, await Within(missing.Task));
        }

        [Fact]
        public async Task FileDownloadWritesTheFileAndReportsProgressToTheTotal()
        {
            var path = Path.GetTempFileName();
            var progress = new ConcurrentBag<Tuple<long, long>>();
            var done = new TaskCompletionSource<DownloadResult>();
            try
            {
                WebDownLoader.Instance.GetFileAsync(_url + "Client.zip", path, (result, file) => done.SetResult(file == path ? result : DownloadResult.Fail),
                    (received, total) => progress.Add(Tuple.Create(received, total)));

                Assert.Equal(DownloadResult.Success, await Within(done.Task));
                Assert.Equal(_file, File.ReadAllBytes(path));
                Assert.True(SpinWait.SpinUntil(() => progress.Contains(Tuple.Create((long)_file.Length, (long)_file.Length)), Timeout));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public async Task StopDownloadGivesCancel()
        {
            var path = Path.GetTempFileName();
            var started = new TaskCompletionSource<bool>();
            var done = new TaskCompletionSource<DownloadResult>();
            try
            {
                var job = WebDownLoader.Instance.GetFileAsync(_url + "Slow.zip", path, (result, file) => done.SetResult(result),
                    (received, total) => started.TrySetResult(true));

                await Within(started.Task);
                job.StopDownload();

                Assert.Equal(DownloadResult.Cancel, await Within(done.Task));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SelfUpdateTakesOnlyANewerVersionAndKeepsAutoLaunch()
        {
            var local = new LauncherVersionData { Version = "1.0.0", AutoLaunch = true };
            var latest = new LauncherVersionData { Version = "1.0.10", AutoLaunch = false };

            Assert.True(MyExtension.CheckUpdated(local, latest));
            Assert.False(MyExtension.CheckUpdated(latest, local));
            Assert.False(MyExtension.CheckUpdated(local, new LauncherVersionData { Version = "1.0.0" }));
            Assert.True(MyExtension.CheckUpdated(new LauncherVersionData(), latest));

            MyExtension.Update(local, latest);
            Assert.Equal("1.0.10", local.Version);
            Assert.True(local.AutoLaunch);
            Assert.Contains("\"%~1.new\" \"%~1\"", Utility.GetResourceText("update-launcher.bat"));
            Assert.Contains("move /y LauncherVersion.json.new LauncherVersion.json", Utility.GetResourceText("update-launcher.bat"));
        }
    }
}

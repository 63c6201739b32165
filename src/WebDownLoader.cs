using System;
using System.ComponentModel;
using System.Net;

namespace POCPCLauncher
{
    public enum DownloadResult
    {
        Success,
        Fail,
        Cancel
    }

    // WebClient raises its completion and progress events on the caller's synchronization context,
    // so the window's callbacks run on its own thread.
    public class WebDownLoader
    {
        public static WebDownLoader Instance { get; } = new WebDownLoader();

        public class DownloadJob
        {
            private readonly WebClient _client;

            internal DownloadJob(WebClient client)
            {
                _client = client;
            }

            public void StopDownload()
            {
                _client.CancelAsync();
            }
        }

        public void GetDataAsync(string url, Action<DownloadResult, byte[]> onComplete, Action<long, long> onProgress = null)
        {
            var client = CreateClient(onProgress);
            client.DownloadDataCompleted += (sender, e) =>
            {
                var result = GetResult(e);
                onComplete(result, result == DownloadResult.Success ? e.Result : null);
            };
            client.DownloadDataAsync(new Uri(url));
        }

        public DownloadJob GetFileAsync(string url, string path, Action<DownloadResult, string> onComplete, Action<long, long> onProgress)
        {
            var client = CreateClient(onProgress);
            client.DownloadFileCompleted += (sender, e) => onComplete(GetResult(e), path);
            client.DownloadFileAsync(new Uri(url), path);
            return new DownloadJob(client);
        }

        private static WebClient CreateClient(Action<long, long> onProgress)
        {
            var client = new WebClient();
            if (onProgress != null)
            {
                client.DownloadProgressChanged += (sender, e) => onProgress(e.BytesReceived, e.TotalBytesToReceive);
            }
            return client;
        }

        private static DownloadResult GetResult(AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                return DownloadResult.Cancel;
            }
            if (e.Error != null)
            {
                Console.WriteLine(e.Error);
                return DownloadResult.Fail;
            }
            return DownloadResult.Success;
        }
    }
}

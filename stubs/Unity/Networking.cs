// Stand-in for Unity's UnityWebRequest: a real HTTP GET whose body arrives in the background.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly string url;
        private readonly CancellationTokenSource abort = new CancellationTokenSource();
        private long downloaded;
        private long total = -1;

        private UnityWebRequest(string url)
        {
            this.url = url;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public ulong downloadedBytes => (ulong)Interlocked.Read(ref downloaded);
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        /// <summary>
        /// Unity exposes isDone as a public read-only property of UnityWebRequest; here it is an
        /// internal field, so outside code reads completion through the async operation.
        /// </summary>
        internal volatile bool isDone;

        internal float progress
        {
            get
            {
                long length = Interlocked.Read(ref total);
                return isDone ? 1f : length > 0 ? (float)Interlocked.Read(ref downloaded) / length : 0f;
            }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Task.Run(Receive);
            return new UnityWebRequestAsyncOperation(this);
        }

        private async Task Receive()
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, abort.Token))
                {
                    Interlocked.Exchange(ref total, response.Content.Headers.ContentLength ?? -1);
                    var body = new MemoryStream();
                    Stream stream = await response.Content.ReadAsStreamAsync(abort.Token);
                    byte[] buffer = new byte[16384];
                    int count;
                    while ((count = await stream.ReadAsync(buffer, abort.Token)) > 0)
                    {
                        body.Write(buffer, 0, count);
                        Interlocked.Add(ref downloaded, count);
                    }
                    downloadHandler.data = body.ToArray();
                    if (!response.IsSuccessStatusCode)
                    {
                        isHttpError = true;
                        error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = abort.IsCancellationRequested ? "Request aborted" : e.Message;
            }
            isDone = true;
        }

        public void Abort() => abort.Cancel();

        /// <summary>
        /// Dispose here only cancels the transfer and leaves downloadHandler and its data usable,
        /// whereas Unity's Dispose also frees the request and by default disposes its download
        /// handler.
        /// </summary>
        public void Dispose() => abort.Cancel();
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation
    {
        private readonly UnityWebRequest request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            this.request = request;
        }

        public bool isDone => request.isDone;
        public float progress => request.progress;
    }
}

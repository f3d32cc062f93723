// Stand-in for the Unity engine's UnityWebRequest: not the real engine. Requests run on one
// shared HttpClient that keeps cookies between requests; a coroutine waits for isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly CookieContainer cookies = new CookieContainer();
        private static readonly HttpClient http = new HttpClient(new SocketsHttpHandler { CookieContainer = cookies, UseProxy = false })
        {
            Timeout = Timeout.InfiniteTimeSpan,
        };

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource abort = new CancellationTokenSource();
        private readonly string url, method;
        private volatile float progress;
        private long responseCode;

        public UnityWebRequest(string url) : this(url, "GET") { }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");

        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; } // seconds; 0 waits for ever
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public float downloadProgress => progress;

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;
        public string GetResponseHeader(string name) => responseHeaders.TryGetValue(name, out string v) ? v : null;

        /// <summary>
        /// Each call here starts another send, while Unity throws InvalidOperationException when a
        /// request that was already sent is sent again.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try { await Send(); }
                finally { operation.isDone = true; }
            });
            return operation;
        }

        async Task Send()
        {
            using var timer = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            using var cancel = CancellationTokenSource.CreateLinkedTokenSource(timer.Token, abort.Token);
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data);
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", "application/octet-stream");
                }
                foreach (KeyValuePair<string, string> h in requestHeaders)
                {
                    if (message.Headers.TryAddWithoutValidation(h.Key, h.Value) || message.Content == null) continue;
                    message.Content.Headers.Remove(h.Key);
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }

                using HttpResponseMessage response = await http.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                responseCode = (long)response.StatusCode;
                foreach (var h in response.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                foreach (var h in response.Content.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);

                long? length = response.Content.Headers.ContentLength;
                using Stream body = await response.Content.ReadAsStreamAsync(cancel.Token);
                var buffer = new byte[16384];
                long received = 0;
                int n;
                while ((n = await body.ReadAsync(buffer, cancel.Token)) > 0)
                {
                    downloadHandler?.Receive(buffer, n);
                    received += n;
                    if (length > 0) progress = (float)received / length.Value;
                }
                downloadHandler?.Complete();
                progress = 1f;

                if (responseCode >= 400)
                {
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                    result = Result.ProtocolError;
                }
                else
                {
                    result = Result.Success;
                }
            }
            catch (OperationCanceledException) when (timer.IsCancellationRequested)
            {
                error = "Request timeout";
                result = Result.ConnectionError;
            }
            catch (Exception e)
            {
                bool replied = responseCode != 0 && !abort.IsCancellationRequested;
                error = abort.IsCancellationRequested ? "Request aborted" : replied ? e.Message : "Cannot connect to destination host";
                result = replied ? Result.DataProcessingError : Result.ConnectionError;
            }
        }

        /// <summary>
        /// Only the download handler is disposed here; Unity by default disposes the upload handler
        /// as well.
        /// </summary>
        public void Dispose()
        {
            abort.Cancel();
            downloadHandler?.Dispose();
        }

        // EngineHost.Reset: a fresh start keeps no cookies.
        internal static void ClearCookies()
        {
            foreach (Cookie c in cookies.GetAllCookies()) c.Expired = true;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public abstract class DownloadHandler : IDisposable
    {
        public virtual string text => null;
        internal abstract void Receive(byte[] data, int count);
        internal virtual void Complete() { }
        public virtual void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream bytes = new MemoryStream();

        public override string text
        {
            // Always decoded as UTF-8 here; Unity's handler takes the encoding from the reply's
            // Content-Type charset and falls back to UTF-8 only when none is given.
            get { lock (bytes) return Encoding.UTF8.GetString(bytes.GetBuffer(), 0, (int)bytes.Length); }
        }

        internal override void Receive(byte[] data, int count)
        {
            lock (bytes) bytes.Write(data, 0, count);
        }
    }

    // Writes the body to a file (created, or emptied, when the reply starts).
    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;
        private FileStream file;

        public DownloadHandlerFile(string path) { this.path = path; }

        internal override void Receive(byte[] data, int count)
        {
            file ??= new FileStream(path, FileMode.Create, FileAccess.Write);
            file.Write(data, 0, count);
        }

        internal override void Complete()
        {
            file ??= new FileStream(path, FileMode.Create, FileAccess.Write);
            Dispose();
        }

        public override void Dispose()
        {
            file?.Dispose();
        }
    }

    public abstract class UploadHandler
    {
        internal byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}

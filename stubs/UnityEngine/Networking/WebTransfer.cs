// Stand-in for the Unity engine: the HTTP transport under WWW and UnityWebRequest (no Unity counterpart). A
// request runs with System.Net.Http on a background task; its result is published on the main thread at the
// start of a frame, so the script-visible state changes only at frame boundaries, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class WebTransfer
    {
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private static readonly List<WebTransfer> pending = new List<WebTransfer>();

        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly Action<WebTransfer> published;
        private long received;
        private long expected = -1;
        private volatile bool finished;
        private bool aborted;

        static WebTransfer()
        {
            EngineHost.FrameStarted += Publish;
        }

        /// <summary>Starts the request (a body of null sends none); timeoutSeconds 0 waits without limit.
        /// published runs on the main thread once the result is visible.</summary>
        internal WebTransfer(string method, string url, byte[] body, IEnumerable<KeyValuePair<string, string>> headers, int timeoutSeconds, Action<WebTransfer> published)
        {
            this.published = published;
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url);
            if (body != null)
            {
                request.Content = new ByteArrayContent(body);
            }
            foreach (KeyValuePair<string, string> header in headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                {
                    request.Content.Headers.Remove(header.Key);
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            if (timeoutSeconds > 0)
            {
                cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            }
            lock (pending)
            {
                pending.Add(this);
            }
            Task.Run(() => Run(request));
        }

        #region Result (valid once isDone)

        internal bool isDone { get; private set; }

        /// <summary>HTTP status, 0 when no response came.</summary>
        internal long responseCode { get; private set; }

        internal string reason { get; private set; } = "";

        /// <summary>The transport failure as Unity words it, or null when a response came.</summary>
        internal string networkError { get; private set; }

        internal byte[] data { get; private set; } = new byte[0];

        internal Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();

        internal float progress
        {
            get
            {
                long total = Interlocked.Read(ref expected);
                return isDone ? 1f : total > 0 ? Interlocked.Read(ref received) / (float)total : 0f;
            }
        }

        internal long downloadedBytes
        {
            get { return Interlocked.Read(ref received); }
        }

        #endregion

        internal void Abort()
        {
            aborted = true;
            cancel.Cancel();
        }

        private async Task Run(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    responseCode = (long)response.StatusCode;
                    reason = response.ReasonPhrase ?? "";
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                    {
                        headers[header.Key] = string.Join(", ", header.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                    {
                        headers[header.Key] = string.Join(", ", header.Value);
                    }
                    headers["STATUS"] = "HTTP/" + response.Version + " " + responseCode + " " + reason;
                    responseHeaders = headers;
                    Interlocked.Exchange(ref expected, response.Content.Headers.ContentLength ?? -1);
                    MemoryStream body = new MemoryStream();
                    using (Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token))
                    {
                        byte[] buffer = new byte[81920];
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
                        {
                            body.Write(buffer, 0, read);
                            Interlocked.Add(ref received, read);
                        }
                    }
                    data = body.ToArray();
                }
            }
            catch (Exception e)
            {
                responseCode = 0;
                networkError = Describe(e);
            }
            finished = true;
        }

        private string Describe(Exception e)
        {
            if (aborted)
            {
                return "Request aborted";
            }
            if (e is OperationCanceledException)
            {
                return "Request timeout";
            }
            SocketException socket = e.InnerException as SocketException;
            if (socket != null && (socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.NoData || socket.SocketErrorCode == SocketError.TryAgain))
            {
                return "Cannot resolve destination host";
            }
            if (e is HttpRequestException)
            {
                return "Cannot connect to destination host";
            }
            return e.Message;
        }

        private static void Publish()
        {
            List<WebTransfer> done = new List<WebTransfer>();
            lock (pending)
            {
                done.AddRange(pending.FindAll(t => t.finished));
                pending.RemoveAll(t => t.finished);
            }
            foreach (WebTransfer transfer in done)
            {
                transfer.isDone = true;
                if (transfer.published != null)
                {
                    EngineHost.Call(() => transfer.published(transfer));
                }
            }
        }
    }
}

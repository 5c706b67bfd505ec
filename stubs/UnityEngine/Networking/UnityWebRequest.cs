// Stand-in for the Unity engine (UnityEngine.Networking.UnityWebRequest): real HTTP through the stand-in's
// transport. SendWebRequest gives an operation that is done, with the response in place, at a frame boundary.
// error is null on success, "HTTP/1.1 <code> <reason>" for a status of 400 or more (isHttpError, ProtocolError),
// or the transport failure (isNetworkError, ConnectionError).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        private WebTransfer transfer;

        public UnityWebRequest() : this(null, kHttpVerbGET)
        {
        }

        public UnityWebRequest(string url) : this(url, kHttpVerbGET)
        {
        }

        public UnityWebRequest(string url, string method) : this(url, method, null, null)
        {
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        #region Factories

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        /// <summary>POST of a url-encoded string body.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            UploadHandlerRaw upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(WebUtility.UrlEncode(postData)));
            upload.contentType = "application/x-www-form-urlencoded";
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UploadHandlerRaw upload = new UploadHandlerRaw(formData.data);
            upload.contentType = formData.headers["Content-Type"];
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        #endregion

        #region Request

        public string url { get; set; }

        public string method { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        /// <summary>Seconds before the request is given up; 0 waits without limit.</summary>
        public int timeout { get; set; }

        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        /// <summary>
        /// Each call here starts a new transfer and replaces the one held in transfer; Unity throws
        /// when a request that was already sent is sent again.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation(this);
            Dictionary<string, string> headers = new Dictionary<string, string>(requestHeaders);
            byte[] body = uploadHandler != null ? uploadHandler.data : null;
            if (body != null && !headers.ContainsKey("Content-Type"))
            {
                headers["Content-Type"] = uploadHandler.contentType ?? "application/octet-stream";
            }
            transfer = new WebTransfer(method, url, body, headers, timeout, done =>
            {
                if (downloadHandler != null && done.networkError == null)
                {
                    downloadHandler.Receive(done.data);
                }
                operation.Finish();
            });
            return operation;
        }

        public void Abort()
        {
            if (transfer != null && !transfer.isDone)
            {
                transfer.Abort();
            }
        }

        /// <summary>
        /// Dispose here only aborts an unfinished transfer; Unity also disposes the download and
        /// upload handlers by default.
        /// </summary>
        public void Dispose()
        {
            Abort();
        }

        #endregion

        #region Response

        public bool isDone
        {
            get { return transfer != null && transfer.isDone; }
        }

        /// <summary>
        /// result here is never DataProcessingError; Unity gives that value when the download
        /// handler fails to process the data.
        /// </summary>
        public Result result
        {
            get
            {
                if (!isDone)
                {
                    return Result.InProgress;
                }
                if (transfer.networkError != null)
                {
                    return Result.ConnectionError;
                }
                return transfer.responseCode >= 400 ? Result.ProtocolError : Result.Success;
            }
        }

        public bool isNetworkError
        {
            get { return result == Result.ConnectionError; }
        }

        public bool isHttpError
        {
            get { return result == Result.ProtocolError; }
        }

        public long responseCode
        {
            get { return isDone ? transfer.responseCode : -1; }
        }

        public string error
        {
            get
            {
                switch (result)
                {
                    case Result.ConnectionError:
                        return transfer.networkError;
                    case Result.ProtocolError:
                        return "HTTP/1.1 " + transfer.responseCode + " " + transfer.reason;
                    default:
                        return null;
                }
            }
        }

        public float downloadProgress
        {
            get { return transfer == null ? -1f : transfer.progress; }
        }

        public ulong downloadedBytes
        {
            get { return transfer == null ? 0ul : (ulong)transfer.downloadedBytes; }
        }

        public string GetResponseHeader(string name)
        {
            string value;
            return isDone && transfer.responseHeaders.TryGetValue(name, out value) ? value : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return isDone ? new Dictionary<string, string>(transfer.responseHeaders) : null;
        }

        #endregion
    }
}

// Stand-in for the Unity engine (UnityEngine.WWW): real HTTP through the stand-in's transport; a GET, or a POST
// when there is a body. Results appear at a frame boundary; a coroutine yielding it waits until isDone. error is
// null for a status below 400, "<code> <reason>" (e.g. "404 Not Found") above, with text still the body; on a
// transport failure error says what failed and text is "".
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly WebTransfer transfer;

        public WWW(string url) : this(url, null, new Dictionary<string, string>())
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, new Dictionary<string, string>())
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Dictionary<string, string> sent = new Dictionary<string, string>(headers);
            if (postData != null && !sent.ContainsKey("Content-Type"))
            {
                sent["Content-Type"] = "application/x-www-form-urlencoded";
            }
            transfer = new WebTransfer(postData != null ? "POST" : "GET", url, postData, sent, 0, null);
        }

        public string url { get; private set; }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public bool isDone
        {
            get { return transfer.isDone; }
        }

        public float progress
        {
            get { return transfer.progress; }
        }

        public string error
        {
            get
            {
                if (!transfer.isDone)
                {
                    return null;
                }
                if (transfer.networkError != null)
                {
                    return transfer.networkError;
                }
                return transfer.responseCode >= 400 ? transfer.responseCode + " " + transfer.reason : null;
            }
        }

        public byte[] bytes
        {
            get { return transfer.isDone ? transfer.data : new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return transfer.isDone ? transfer.responseHeaders : new Dictionary<string, string>(); }
        }

        public void Dispose()
        {
            if (!transfer.isDone)
            {
                transfer.Abort();
            }
        }
    }
}

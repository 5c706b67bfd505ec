/*
 * Runs fire-and-forget HTTP requests on background threads, with a cap on how many run at once.
 * AddRequest queues a task, and TryToStartThread starts threads until the cap is reached. Each
 * thread calls ThreadFinished on success or failure, which removes it from the running set and
 * starts the next queued task. The queue and the running set share a single lock on
 * currentThreads. Responses are discarded, and only a log line records the outcome.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Session {

    public class WebRequestManager {

        private static readonly Lorsavo.MagicLens.Core.Logger.ILogger Log = LoggerFactory.GetLoggerForClass ();

        private class WebClientWithTimeout:WebClient {
            private int timeout;
            private HttpWebRequest request = null;

            public WebClientWithTimeout (int timeout) {
                this.timeout = timeout;
            }

            /// <summary>
            /// Turns keep-alive off for every request and applies the timeout unless it is -1,
            /// which leaves the default. The request is stored so Abort can cancel it.
            /// </summary>
            protected override WebRequest GetWebRequest (Uri address) {
                request = (HttpWebRequest)base.GetWebRequest (address);
                if (request != null) {
                    request.KeepAlive = false;
                    if (timeout != -1) {
                        request.Timeout = timeout;
                    }
                }
                return request;
            }

            public void Abort () {
                if (request != null) {
                    request.Abort ();
                }
            }
        }

        private class RequestTask {

            public readonly Uri Uri;
            public readonly string Data;

            public RequestTask (Uri uri, string data) {
                Uri = uri;
                Data = data;
            }

            /// <summary>
            /// Posts Data with UploadString when it is present and otherwise sends a GET. Any
            /// exception, including a timeout, aborts the request, logs it and calls the failure
            /// callback.
            /// </summary>
            public Thread createThread (int timeout, Action success, Action failure) {

                return new Thread (() => {
                    using (var webclient = new WebClientWithTimeout (timeout)) {
                        try {
                            if (Data != null) {
                                webclient.UploadString (Uri, Data);
                            }
                            else {
                                webclient.DownloadString (Uri);
                            }
                            Log.Debug ("request for url " + Uri + " finished");
                            success.Invoke ();

                        }
                        catch(Exception e) {
                            webclient.Abort ();
                            Log.Warn ("request for url " + Uri + " failed with " + e);
                            failure.Invoke ();
                        }
                    }
                });
            }
        }

        private int maxThreads;
        private int timeout;
        private Queue<RequestTask> requestQueue = new Queue<RequestTask> ();
        private HashSet<Thread> currentThreads = new HashSet<Thread> ();

        /// <summary>
        /// concurrentRequests is the cap on running threads; a value of 0 or less leaves every
        /// request queued.
        /// </summary>
        public WebRequestManager (int concurrentRequests = 1, int timeout = -1) {
            maxThreads = concurrentRequests;
            this.timeout = timeout;
        }

        private void ThreadFinished (Thread thread) {
            lock (currentThreads) {
                currentThreads.Remove (thread);
            }
            TryToStartThread ();
        }

        private void TryToStartThread () {
            lock (currentThreads) {
                while (requestQueue.Count > 0 && currentThreads.Count < maxThreads) {
                    var nextRequest = requestQueue.Dequeue();
                    Thread thread = null;
                    // thread is captured by both callbacks and assigned before Start, so it
                    // already refers to this thread when they run.
                    thread = nextRequest.createThread (timeout, () => ThreadFinished (thread), () => ThreadFinished(thread));
                    currentThreads.Add (thread);
                    thread.Start ();
                }
            }
        }

        public void AddRequest (Uri uri, string data = null) {
            var requestTask = new RequestTask (uri, data);
            lock (currentThreads) {
                requestQueue.Enqueue (requestTask);
            }
            TryToStartThread ();
        }

        /// <summary>
        /// Clears pending tasks, then aborts and joins the running threads one at a time. An
        /// aborted thread lands in its catch block, which calls ThreadFinished and removes it from
        /// the set. The loop therefore picks another thread each round and ends when the set is
        /// empty.
        /// </summary>
        public void CancelAll () {
            lock (currentThreads) {
                requestQueue.Clear ();
            }
            while (true) {
                Thread thread = null;
                lock (currentThreads) {
                    if (currentThreads.Count > 0) {
                        var enumerator = currentThreads.GetEnumerator ();
                        enumerator.MoveNext ();
                        thread = enumerator.Current;
                    }
                }
                if (thread == null) {
                    break;
                }
                thread.Abort (); // when abort is called then we need to wait until thread joins
                thread.Join ();
            }
        }
    }
}

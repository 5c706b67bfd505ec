/*
 * Uploads session files to a URL as multipart POST requests, with at most maxThreads (default 2)
 * worker threads running at once. StartUpload queues a task, and TryToStartUpload moves queued
 * tasks onto new threads while slots are free. Each thread's end callback calls UploadFinished,
 * which frees the slot and moves a fully uploaded file into a "synced" folder beside it before
 * starting the next task. When both the queue and the thread set are empty,
 * UploadManagerFinishedEvent fires. The currentThreads dictionary doubles as the lock for both
 * collections.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Threading;
using System.Text;
using System.Net;


using UnityEngine;

using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Repository;

namespace Lorsavo.MagicLens.MLC.Settings
{
    public class SettingsScreenUploadManager
    {
        /// <summary>
        /// One queued upload. The HttpWebRequest is created up front so CancelAll can abort it
        /// while the thread is writing or waiting for the response.
        /// </summary>
        private class UploadTask {
            public readonly string url;
            public readonly string file;
            public readonly string token;
            public readonly HttpWebRequest request;

            /// <summary>
            /// Called from the worker thread with values from 0 to 100, or -1 on failure.
            /// </summary>
            public Action<int> reportProgress;
            
            public UploadTask(string url, string file, string token, Action<int> progress)
            {
                this.url = url;
                this.file = file;
                this.token = token;
                request = (HttpWebRequest)WebRequest.Create(url);

                reportProgress = progress;
            }

            /// <summary>
            /// Set to 100 only after the server response has been read; UploadFinished uses this
            /// value to decide whether to move the file.
            /// </summary>
            public int Progress { get; private set; }

            /// <summary>
            /// Builds the worker without starting it. The end callback runs on both the success
            /// path and the failure path, before the thread detaches.
            /// </summary>
            public Thread createThread (Action end)
            {
                return new Thread(() => {
                    try {
                        AndroidJNI.AttachCurrentThread();
                        // The boundary uses the current tick count in hex, so it differs between
                        // requests.
                        string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");

                        Log.Warn("START Thread " + url);
                        //create Http request
                        request.Headers["token"] = token;
                        request.ContentType = "multipart/form-data; boundary=" + boundary;
                        request.Method = "POST";
                        request.KeepAlive = true;
                        request.AllowWriteStreamBuffering = true;
                        Stream memStream = new MemoryStream();

                        //footer and header are always needed
                        byte[] boundarybytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
                        // The closing boundary ends with "--", as the multipart format requires.
                        byte[] trailer = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--");

                        string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                        FileInfo fileInfo = new FileInfo(file);

                        // The part header carries the full file path as filename under the field
                        // name sessionData.
                        string headerTemplateFile = string.Format(formdataTemplate, "sessionData", file);
                        byte[] fileformdataByte = Encoding.UTF8.GetBytes(headerTemplateFile);

                        string fileName = fileInfo.Name;

                        //Request content length is the sum of all byte lengths,
                        //files are read with a FileStream and need to be added
                        //manually (see below)
                        request.ContentLength =
                            + boundarybytes.Length +
                            fileformdataByte.Length +
                            fileInfo.Length +
                            trailer.Length;

                        // Number of 4096-byte reads, rounded up. Example: a 10000-byte file gives
                        // (10000+4095)/4096 = 3 reads, so progress goes 33, 66, 100 if each read
                        // fills the buffer. An empty file gives 0, which is raised to 1 to avoid
                        // dividing by zero.
                        int totalReadCount = Convert.ToInt32((fileInfo.Length + 4095) / 4096);
                        totalReadCount = Mathf.Max(totalReadCount, 1);

                        using (var filestream = fileInfo.OpenRead())
                        using (var reader = new BinaryReader(filestream))
                        {
                            byte[] buffer = new byte[4096];
                            int bytesRead = 0;
                            int readCount = 0;


                            using (var requestStream = request.GetRequestStream())
                            {
                                requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                                requestStream.Write(fileformdataByte, 0, fileformdataByte.Length);

                                while ((bytesRead = reader.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    requestStream.Write(buffer, 0, bytesRead);
                                    readCount ++;

                                    // Can reach 100 here before the response arrives; the final
                                    // 100 after the response is what marks success.
                                    Progress = Mathf.FloorToInt((readCount*100f) / totalReadCount);
                                    reportProgress(Progress);
                                }

                                //write footer
                                requestStream.Write(trailer, 0, trailer.Length);
                            }
                        }

                        // Blocks this worker thread until the server replies; the body is only
                        // logged.
                        using (var response = request.EndGetResponse(request.BeginGetResponse(null, null))) {
                            Stream responseStream = response.GetResponseStream();
                            StreamReader responseReader = new StreamReader(responseStream);
                            string responseString = responseReader.ReadToEnd();
                            
                            Log.Info("# # # # # # # # # # #");
                            Log.Info("RESPONSE FROM SERVER");
                            Log.Info(responseString);
                            Log.Info("# # # # # # # # # # #");
                        }
                        Progress = 100;
                        reportProgress(100);
                        end();
                        AndroidJNI.DetachCurrentThread();
                    } catch (Exception e) {
                        Log.Error("Session Upload Manager: ----------- ");
                        Log.Error(e.GetType().FullName);
                        Log.Error(e.GetBaseException().ToString());
                        Log.Error("----------------------------------- ");
                        // Any exception, including the one raised when CancelAll aborts the
                        // request, ends the task with progress -1, so its file stays in place.
                        Progress = -1;
                        reportProgress(-1);
                        end();
                        AndroidJNI.DetachCurrentThread();
                    }
                });
            }
        }

        private static Lorsavo.MagicLens.Core.Logger.ILogger Log = LoggerFactory.GetLoggerForClass();
        private Queue<UploadTask> uploadQueue = new Queue<UploadTask>();
        private Dictionary<Thread, UploadTask> currentThreads = new Dictionary<Thread, UploadTask>();
        private IRepository repository;
        /// <summary>
        /// Upper limit on concurrent upload threads.
        /// </summary>
        private int maxThreads;

        public SettingsScreenUploadManager(IRepository repository, int concurrentUploads = 2) {
            this.repository = repository;
            this.maxThreads = concurrentUploads;
        }
        #region public
        public event EventHandler UploadManagerFinishedEvent;

        public bool IsInProgress() {
            // True while any task is queued or running. CancelAll raises no event, so callers poll
            // this instead.
            return currentThreads.Count > 0 || uploadQueue.Count > 0;
        }

        public void StartUpload(string url, string file, string token,  Action<int> progress)
        {
            var uploadTask = new UploadTask(url, file, token, progress);

            lock (currentThreads) {
                uploadQueue.Enqueue(uploadTask);
            }

            TryToStartUpload();
        }

        /// <summary>
        /// First empties the queue so no new thread starts, then aborts and joins one running
        /// thread at a time. The lock is released before Join because the thread's end callback
        /// (UploadFinished) needs the same lock to remove itself. The loop ends when no thread is
        /// left.
        /// </summary>
        public void CancelAll() {
            lock (currentThreads) {
                uploadQueue.Clear();
            }

            while (true) {
                Thread thread = null;
                lock (currentThreads) {
                    if (currentThreads.Count > 0) {
                        var enumerator = currentThreads.GetEnumerator();
                        enumerator.MoveNext();
                        thread = enumerator.Current.Key;
                        enumerator.Current.Value.request.Abort();
                    }
                }

                if (thread == null)
                    break;

                thread.Join();
            }

            //there is no event for cancelation
            //...so the controller can only ask if upload manager is still running
        }

        #endregion

        #region protected/private
        /// <summary>
        /// Can run on a worker thread, because TryToStartUpload is called from UploadFinished.
        /// </summary>
        void OnUploadManagerFinished()
        {
            Log.Info("OnUploadManagerFinished");   

            if (UploadManagerFinishedEvent != null) {
                UploadManagerFinishedEvent(this, EventArgs.Empty);
            }
        }


        private void UploadFinished(Thread thread, UploadTask uploadTask) {
            lock (currentThreads) {
                currentThreads.Remove(thread);

                // Only a completed upload is moved to "synced"; other outcomes are reported again
                // with their final value.
                if (uploadTask.Progress == 100) {
                    FileInfo fileInfo = new FileInfo(uploadTask.file);
                    string destPath = Path.Combine(fileInfo.DirectoryName, "synced");

                    if (!Directory.Exists(destPath)) {
                        Directory.CreateDirectory(destPath);
                    }

                    var destFile = Path.Combine(destPath, fileInfo.Name);
                    File.Move(uploadTask.file, destFile);
                }
                else uploadTask.reportProgress(uploadTask.Progress);
            }

            TryToStartUpload();
        }

        /// <summary>
        /// Checks for completion before starting new work. Called from StartUpload after a task has
        /// been queued, so it does not fire for a fresh start.
        /// </summary>
        private void TryToStartUpload()
        {
            lock (currentThreads) {            
                if (uploadQueue.Count == 0 && currentThreads.Count == 0) {
                    OnUploadManagerFinished();
                }

                while (uploadQueue.Count > 0 && currentThreads.Count < maxThreads) {

                    var task = uploadQueue.Dequeue();
                    // Declared before the lambda so the callback captures the variable, which
                    // holds the thread by the time the callback runs.
                    Thread thread = null;
                    thread = task.createThread(() => UploadFinished(thread, task));

                    currentThreads.Add(thread, task);
                    thread.Start();
                }
            }			
        }
        #endregion
    }
}

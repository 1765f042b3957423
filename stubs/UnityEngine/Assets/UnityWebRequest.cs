// Stand-in for the Unity engine's UnityWebRequest and DownloadHandler (UnityEngine.Networking), with the old (5.x)
// API: Send() returns an AsyncOperation that completes at the start of the frame after the transfer (see
// WebFetch) ends. As in that engine, isError tells of a system error only (no connection, timeout, abort); an HTTP
// error status is read from responseCode. The timeout counts Time.realtimeSinceStartup seconds; a timed-out
// request reports "Request timeout" and keeps the data received before it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        private readonly string url;
        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private WebFetch fetch;
        private AsyncOperation operation;
        private float started;

        private UnityWebRequest(string url)
        {
            this.url = url;
        }

        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool isDone { get; private set; }

        public bool isError
        {
            get { return this.error != null; }
        }

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandler() };
        }

        public void SetRequestHeader(string name, string value)
        {
            this.requestHeaders[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            return this.fetch == null ? null : this.fetch.Header(name);
        }

        public AsyncOperation Send()
        {
            this.operation = new AsyncOperation();
            this.started = Time.realtimeSinceStartup;
            this.fetch = new WebFetch(this.url, this.requestHeaders);
            EngineLoop.NextFrame(this.Poll);
            return this.operation;
        }

        public void Abort()
        {
            if (this.fetch != null && !this.isDone)
            {
                this.fetch.Cancel();
                this.Finish("Request aborted");
            }
        }

        public void Dispose()
        {
            if (this.fetch != null)
            {
                this.fetch.Cancel();
            }
        }

        private void Poll()
        {
            if (this.isDone)
            {
                return;
            }

            if (this.fetch.IsDone)
            {
                this.Finish(this.fetch.Error(false));
            }
            else if (this.timeout > 0 && Time.realtimeSinceStartup - this.started >= this.timeout)
            {
                this.fetch.Cancel();
                this.Finish("Request timeout");
            }
            else
            {
                EngineLoop.NextFrame(this.Poll);
            }
        }

        private void Finish(string failure)
        {
            this.error = failure;
            this.responseCode = this.fetch.Status;
            this.downloadHandler.data = this.fetch.Data;
            this.isDone = true;
            this.operation.Complete();
        }
    }

    public partial class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }
}

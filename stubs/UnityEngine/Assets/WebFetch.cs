// Stand-in only (no such type in the Unity engine): the transfer behind the stand-in's WWW and UnityWebRequest.
// A file:// URL is read at once and counts as done from the next frame on; an http:// URL is fetched in the background with the runtime's HttpClient (no
// proxy), its body kept as it arrives so that a cancelled transfer still holds what came before.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal sealed class WebFetch
    {
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };

        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly MemoryStream body = new MemoryStream();
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Task task;
        private long status;
        private string reason;
        private string failure;

        internal WebFetch(string url, Dictionary<string, string> requestHeaders)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = new Uri(url).LocalPath;
                if (File.Exists(path))
                {
                    byte[] data = File.ReadAllBytes(path);
                    this.body.Write(data, 0, data.Length);
                    this.status = 200;
                }
                else
                {
                    this.failure = "Couldn't open file " + path;
                }

                TaskCompletionSource read = new TaskCompletionSource();
                EngineLoop.NextFrame(() => read.TrySetResult());
                this.task = read.Task;
            }
            else
            {
                this.task = Task.Run(() => this.Get(url, requestHeaders));
            }
        }

        internal bool IsDone
        {
            get { return this.task.IsCompleted; }
        }

        internal long Status
        {
            get { lock (this) { return this.status; } }
        }

        /// <summary>A failed transfer's message; an HTTP error status too when withStatus is set.</summary>
        internal string Error(bool withStatus)
        {
            lock (this)
            {
                return this.failure ?? (withStatus && this.status >= 400 ? this.status + " " + this.reason : null);
            }
        }

        internal byte[] Data
        {
            get { lock (this) { return this.body.ToArray(); } }
        }

        internal string Header(string name)
        {
            lock (this)
            {
                string value;
                return this.headers.TryGetValue(name, out value) ? value : null;
            }
        }

        internal void Cancel()
        {
            this.cancel.Cancel();
        }

        private async Task Get(string url, Dictionary<string, string> requestHeaders)
        {
            try
            {
                using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    foreach (KeyValuePair<string, string> header in requestHeaders ?? new Dictionary<string, string>())
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }

                    using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, this.cancel.Token))
                    {
                        lock (this)
                        {
                            this.status = (long)response.StatusCode;
                            this.reason = response.ReasonPhrase;
                            foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
                            {
                                this.headers[header.Key] = string.Join(", ", header.Value);
                            }
                        }

                        using (Stream stream = await response.Content.ReadAsStreamAsync(this.cancel.Token))
                        {
                            byte[] buffer = new byte[8192];
                            int read;
                            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, this.cancel.Token)) > 0)
                            {
                                lock (this)
                                {
                                    this.body.Write(buffer, 0, read);
                                }
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                lock (this)
                {
                    this.failure = e.Message;
                }
            }
        }
    }
}

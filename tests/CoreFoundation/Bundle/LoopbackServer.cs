/*
 * Runs a local HTTP file server on a free loopback port so update code can be tested over real
 * requests. Serve accepts contexts on a background task and starts Answer for each one without
 * awaiting it, so requests are handled concurrently. Answer reads the test-set Failing, Chunked
 * and Stalls switches under the Requests lock, logs the request, then replies with an error, a
 * full or ranged body, or a partial body that stalls. A stall lasts until the next request or 10
 * seconds. Pump ties this to the engine clock: it plays frames, using 5-second steps while a reply
 * is stalled so that client timeouts run out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Tests.CoreFoundation.Bundle
{
    /// <summary>
    /// The test's own update server on 127.0.0.1 (HttpListener): serves the files of a folder, with a Range
    /// request ("bytes=N-") answered 206. A path can be made to fail (500), to answer without Content-Length
    /// (chunked), or to stall once after some bytes until the next request comes. Every request is logged.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        public readonly string Url;
        public readonly List<string> Requests = new List<string>();
        public readonly HashSet<string> Failing = new HashSet<string>();
        public readonly HashSet<string> Chunked = new HashSet<string>();
        /// <summary>
        /// Bytes to send before stalling, per path; each entry is used by one request only.
        /// </summary>
        public readonly Dictionary<string, int> Stalls = new Dictionary<string, int>();

        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Completed by every incoming request; a stalled reply waits on it.
        /// </summary>
        private TaskCompletionSource nextRequest = new TaskCompletionSource();
        private readonly string root;
        /// <summary>
        /// Written by the server's tasks and read by Pump on the test thread.
        /// </summary>
        private volatile bool stalling;

        public LoopbackServer(string root)
        {
            this.root = root;
            // Port 0 lets the OS pick a free port, which is then reused for the listener's prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this.Url = "http://127.0.0.1:" + port + "/";
            this.listener.Prefixes.Add(this.Url);
            this.listener.Start();
            Task.Run(this.Serve);
        }

        /// <summary>True while a stalled reply holds its connection.</summary>
        public bool Stalling
        {
            get { return this.stalling; }
        }

        /// <summary>Plays frames until the condition holds: frames of 5 s while a reply stalls, so that a request's timeout passes.</summary>
        public bool Pump(Func<bool> condition, int maxFrames = 3000)
        {
            // The condition is checked before each frame. After maxFrames it is checked once more,
            // and false is returned if it still fails (3000 normal frames are about 100 s of
            // engine time).
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                bool stalled = this.stalling;
                EngineLoop.Frame(stalled ? 5f : 1f / 30f);
                // Real sleeps give the server thread time to answer between frames.
                Thread.Sleep(stalled ? 100 : 2);
            }

            return condition();
        }

        public string[] Log()
        {
            lock (this.Requests)
            {
                return this.Requests.ToArray();
            }
        }

        public void Dispose()
        {
            // Releases any stalled reply before the listener is closed.
            this.nextRequest.TrySetResult();
            this.listener.Close();
        }

        private async Task Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await this.listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // GetContextAsync throws once the listener is closed, which ends the accept
                    // loop.
                    return;
                }

                // Not awaited, so a new request can arrive and end a stall that is still pending.
                _ = this.Answer(context);
            }
        }

        private async Task Answer(HttpListenerContext context)
        {
            // A new request ends a stall (the client gave up on it).
            this.stalling = false;
            this.nextRequest.TrySetResult();
            string path = context.Request.Url.AbsolutePath.TrimStart('/');
            string range = context.Request.Headers["Range"];
            int stall;
            bool failing, chunked;
            lock (this.Requests)
            {
                // Logged as the path alone, or as the path plus the Range value, such as
                // "map.bundle bytes=100-".
                this.Requests.Add(range == null ? path : path + " " + range);
                failing = this.Failing.Contains(path);
                chunked = this.Chunked.Contains(path);
                if (this.Stalls.TryGetValue(path, out stall))
                {
                    // Removed here so the stall happens once; stall stays 0 when no entry exists.
                    this.Stalls.Remove(path);
                }
            }

            HttpListenerResponse response = context.Response;
            string file = Path.Combine(this.root, path);
            try
            {
                // A forced failure (500) takes precedence over a missing file (404).
                if (failing || !File.Exists(file))
                {
                    response.StatusCode = failing ? 500 : 404;
                    response.Close();
                    return;
                }

                byte[] data = File.ReadAllBytes(file);
                // Only the open form "bytes=N-" is parsed: "bytes=100-" gives start 100.
                int start = range == null ? 0 : int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                if (range != null)
                {
                    response.StatusCode = 206;
                    // For a 1000-byte file from 100 this sends "bytes 100-999/1000".
                    response.AddHeader("Content-Range", "bytes " + start + "-" + (data.Length - 1) + "/" + data.Length);
                }

                response.SendChunked = chunked;
                if (!chunked)
                {
                    // The length is the remaining bytes, 900 in that example; chunked replies send
                    // none.
                    response.ContentLength64 = data.Length - start;
                }

                if (stall > 0)
                {
                    await response.OutputStream.WriteAsync(data, start, stall);
                    await response.OutputStream.FlushAsync();
                    // A fresh source is made before stalling is set, so only a later request can
                    // release this reply.
                    this.nextRequest = new TaskCompletionSource();
                    this.stalling = true;
                    await Task.WhenAny(this.nextRequest.Task, Task.Delay(TimeSpan.FromSeconds(10)));
                    this.stalling = false;
                    // Aborting rather than closing leaves the client with a cut-off body.
                    response.Abort();
                    return;
                }

                await response.OutputStream.WriteAsync(data, start, data.Length - start);
                response.Close();
            }
            catch (Exception)
            {
                // Any failure while writing (such as a client that hung up) aborts the response.
                response.Abort();
            }
        }
    }
}

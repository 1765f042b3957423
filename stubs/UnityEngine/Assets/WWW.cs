// Stand-in for the Unity engine's WWW and Caching (UnityEngine): a WWW fetches a file:// or http:// URL (see
// WebFetch) and waits as a yield instruction until the transfer is done; its assetBundle reads the stand-in's
// bundle container (see AssetBundle). LoadFromCacheOrDownload downloads each time (nothing is cached) and checks
// the crc. Caching is always ready.
using System;
using System.Text;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly WebFetch fetch;
        private readonly uint crc;
        private AssetBundle bundle;
        private bool bundleRead;

        public WWW(string url) : this(url, 0)
        {
        }

        private WWW(string url, uint crc)
        {
            this.crc = crc;
            this.fetch = new WebFetch(url, null);
        }

        public override bool keepWaiting
        {
            get { return !this.isDone; }
        }

        public bool isDone
        {
            get { return this.fetch.IsDone; }
        }

        public float progress
        {
            get { return this.isDone ? 1f : 0f; }
        }

        /// <summary>Null while the transfer runs or when it succeeded; an HTTP error reads "404 Not Found".</summary>
        public string error
        {
            get { return this.isDone ? this.fetch.Error(true) : null; }
        }

        public byte[] bytes
        {
            get { return this.fetch.Data; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(this.bytes); }
        }

        /// <summary>The bundle in the downloaded data (read once), or null.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!this.bundleRead && this.isDone)
                {
                    this.bundleRead = true;
                    this.bundle = this.error == null ? AssetBundle.LoadFromMemory(this.bytes, this.crc) : null;
                }

                return this.bundle;
            }
        }

        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc)
        {
            return new WWW(url, crc);
        }

        public void Dispose()
        {
            this.fetch.Cancel();
        }
    }

    public static partial class Caching
    {
        public static bool ready
        {
            get { return true; }
        }
    }
}

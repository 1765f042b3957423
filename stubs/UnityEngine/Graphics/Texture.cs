// Stand-in for the Unity engine's Texture, Texture2D, RenderTexture and Sprite (UnityEngine, UnityEngine.Sprites):
// hold their size and settings, with no pixels; RenderTexture keeps a pool of released temporaries.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode
    {
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0
    }

    public enum RenderTextureFormat
    {
        Default = 7
    }

    public partial class Texture : Object
    {
        public int width { get; set; }

        public int height { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }
    }

    public partial class Texture2D : Texture
    {
        private static Texture2D black;
        private static Texture2D white;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public static Texture2D blackTexture
        {
            get { return black ? black : (black = new Texture2D(4, 4) { name = "UnityBlack" }); }
        }

        public static Texture2D whiteTexture
        {
            get { return white ? white : (white = new Texture2D(4, 4) { name = "UnityWhite" }); }
        }
    }

    public partial class RenderTexture : Texture
    {
        /// <summary>Stand-in only: temporaries handed back by ReleaseTemporary and not yet reused, oldest first.</summary>
        public static readonly List<RenderTexture> releasedTemporaries = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; } = RenderTextureFormat.Default;

        public bool isPowerOfTwo { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
        }

        /// <summary>Reuses a released temporary of the same size, depth and format, else makes a new one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            releasedTemporaries.RemoveAll(t => t == null);
            RenderTexture texture = releasedTemporaries.Find(t => t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
            if (texture != null)
            {
                releasedTemporaries.Remove(texture);
                return texture;
            }

            return new RenderTexture(width, height, depthBuffer) { name = "TempBuffer", format = format };
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !releasedTemporaries.Contains(temp))
            {
                releasedTemporaries.Add(temp);
            }
        }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; set; }
    }
}

namespace UnityEngine.Sprites
{
    public static partial class DataUtility
    {
        /// <summary>The sprite is taken to fill its whole texture.</summary>
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            return new Vector4(0f, 0f, 1f, 1f);
        }
    }
}

// Stand-in for the Unity engine's Image and RawImage (UnityEngine.UI): graphics that hold a sprite or a texture and
// build one quad over their rectangle, with the sprite's or the uvRect's texture coordinates.
namespace UnityEngine.UI
{
    public partial class Image : MaskableGraphic
    {
        [SerializeField]
        private Sprite m_Sprite;

        private Sprite m_OverrideSprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite != value)
                {
                    m_Sprite = value;
                    SetAllDirty();
                }
            }
        }

        /// <summary>The sprite shown: the override when one is set, else the sprite.</summary>
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set
            {
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        public override Texture mainTexture
        {
            get { return overrideSprite != null && overrideSprite.texture != null ? overrideSprite.texture : base.mainTexture; }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Always one quad over the whole rect; Unity's Image also draws sliced, tiled and
            // filled types and trims a simple quad by the sprite's padding.
            Vector4 uv = overrideSprite != null ? Sprites.DataUtility.GetOuterUV(overrideSprite) : new Vector4(0f, 0f, 1f, 1f);
            AddQuad(vh, new Rect(uv.x, uv.y, uv.z - uv.x, uv.w - uv.y));
        }
    }

    public partial class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;

        [SerializeField]
        private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture != value)
                {
                    m_Texture = value;
                    // Only the material is marked dirty; Unity's RawImage marks the vertices dirty
                    // too.
                    SetMaterialDirty();
                }
            }
        }

        public Rect uvRect
        {
            get { return m_UVRect; }
            set
            {
                if (m_UVRect != value)
                {
                    m_UVRect = value;
                    SetVerticesDirty();
                }
            }
        }

        public override Texture mainTexture
        {
            get { return m_Texture != null ? m_Texture : base.mainTexture; }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            AddQuad(vh, m_UVRect);
        }
    }
}

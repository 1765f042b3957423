// Stand-in for the Unity engine's Text (UnityEngine.UI) and its font and layout types (UnityEngine: Font, TextAnchor,
// TextGenerator, UICharInfo). No font is read: each visible character is laid out as a square glyph of fontSize,
// left to right from the rectangle's top left, and its quad goes into the mesh.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleCenter = 4
    }

    public partial class Font : Object
    {
        public Material material { get; set; }
    }

    public partial struct UICharInfo
    {
        public Vector2 cursorPos;
        public float charWidth;
    }

    /// <summary>The layout of the last text populated: one UICharInfo per visible character.</summary>
    public partial class TextGenerator
    {
        private static readonly Regex richTextTag = new Regex("</?(b|i|size|color)(=[^>]*)?>");
        private readonly List<UICharInfo> characters = new List<UICharInfo>();

        public int characterCountVisible
        {
            get { return characters.Count; }
        }

        public void GetCharacters(List<UICharInfo> characters)
        {
            characters.Clear();
            characters.AddRange(this.characters);
        }

        /// <summary>Stand-in only: lays the text out from origin; rich text tags give no glyph.</summary>
        internal void Populate(string text, bool richText, int fontSize, Vector2 origin)
        {
            characters.Clear();
            string visible = richText ? richTextTag.Replace(text, string.Empty) : text;
            for (int i = 0; i < visible.Length; i++)
            {
                characters.Add(new UICharInfo { cursorPos = origin + new Vector2(i * fontSize, 0f), charWidth = fontSize });
            }
        }
    }
}

namespace UnityEngine.UI
{
    public partial class Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_Text = string.Empty;

        [SerializeField]
        private Font m_Font;

        [SerializeField]
        private int m_FontSize = 14;

        [SerializeField]
        private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        [SerializeField]
        private bool m_RichText = true;

        private readonly TextGenerator generator = new TextGenerator();

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text != value)
                {
                    m_Text = value ?? string.Empty;
                    SetVerticesDirty();
                }
            }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; SetAllDirty(); }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; SetVerticesDirty(); }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; SetVerticesDirty(); }
        }

        public bool supportRichText
        {
            get { return m_RichText; }
            set { m_RichText = value; SetVerticesDirty(); }
        }

        /// <summary>The layout of the text as last built into the mesh.</summary>
        public TextGenerator cachedTextGenerator
        {
            get { return generator; }
        }

        /// <summary>One quad per visible character: top left, top right, bottom right, bottom left.</summary>
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            toFill.Clear();
            Rect r = rectTransform.rect;
            generator.Populate(text, supportRichText, fontSize, new Vector2(r.x, r.y + r.height));
            List<UICharInfo> glyphs = new List<UICharInfo>();
            generator.GetCharacters(glyphs);
            foreach (UICharInfo glyph in glyphs)
            {
                int first = toFill.currentVertCount;
                Vector2 p = glyph.cursorPos;
                toFill.AddVert(new Vector3(p.x, p.y), color, new Vector2(0f, 1f));
                toFill.AddVert(new Vector3(p.x + glyph.charWidth, p.y), color, new Vector2(1f, 1f));
                toFill.AddVert(new Vector3(p.x + glyph.charWidth, p.y - fontSize), color, new Vector2(1f, 0f));
                toFill.AddVert(new Vector3(p.x, p.y - fontSize), color, new Vector2(0f, 0f));
                toFill.AddTriangle(first, first + 1, first + 2);
                toFill.AddTriangle(first + 2, first + 3, first);
            }
        }
    }
}

/*
 * Animates a wave that walks across a UI Text one character per step. Update marks the vertices
 * dirty every speed seconds, and each mesh rebuild calls ModifyMesh, which moves on to the next
 * visible character, centres a box of 2*width by 2*size on it, and pushes each vertex inside that
 * box outward by the curve value times size while recolouring it. texCom is only set in Start, so
 * ModifyMesh does nothing before then.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    [RequireComponent(typeof(Text)), AddComponentMenu("MelvaLio/Extra/Text Curve Effect")]
    public class TextCurveEffect : BaseMeshEffect
    {
        /// <summary>
        /// Seconds between steps; at 0.1 the wave moves about ten characters per second, within the
        /// frame rate.
        /// </summary>
        public float speed = 0.1f;
        public float size = 60;
        public float width = 130;
        public AnimationCurve cruve = new AnimationCurve(new Keyframe(0, 0, 2, 2), new Keyframe(0.5f, 0.48f, 0.0584f, 0.0584f), new Keyframe(1, 0, -2.13f, -2.13f));
        public Color color = Color.green;
        public int minLength;

        private Text texCom;
        private float lastTime = 0f;
        private int curIndex = 0;
        /// <summary>
        /// Static, so all instances share one buffer, which is cleared before each fill.
        /// </summary>
        private static List<UICharInfo> characters = new List<UICharInfo>();

        public override void ModifyMesh(VertexHelper vh)
        {
            if (texCom == null)
                return;

            int textLength = texCom.text.Length;
            // Text no longer than minLength is left undeformed; with the default of 0, only empty
            // text is skipped.
            if (textLength == 0 || textLength <= minLength)
                return;

            textLength = texCom.cachedTextGenerator.characterCountVisible;
            if (textLength == 0)
                return;

            if (texCom.supportRichText)
            {
                characters.Clear();
                texCom.cachedTextGenerator.GetCharacters(characters);
                // Advances at most one full lap and stops on the first character wider than 0.1,
                // so zero-width entries are passed over; if none qualify, curIndex ends where it
                // started.
                for (int i = 0; i < textLength; i++)
                {
                    curIndex = (++curIndex) % textLength;
                    if (characters[curIndex].charWidth > 0.1f)
                        break;
                }
            }
            else
                curIndex = (++curIndex) % textLength;

            var vertCount = vh.currentVertCount;
            // Assumes every character has the same vertex count: 40 vertices over 10 characters
            // gives 4, so character 3 starts at vertex 12.
            var curVertCount = vertCount / textLength;
            var offsetIndex = curIndex * curVertCount;

            UIVertex vert = new UIVertex(), curVert = new UIVertex();
            // Vertices 1 and 3 of the character's quad are taken as opposite corners, so their
            // midpoint is its centre.
            vh.PopulateUIVertex(ref vert, offsetIndex + 1);
            vh.PopulateUIVertex(ref curVert, offsetIndex + 3);
            var height = Mathf.Abs(vert.position.y - curVert.position.y);
            var center = (Vector2)((vert.position + curVert.position) * 0.5f);

            Rect rect = new Rect();
            rect.position = center - new Vector2(width, size);
            rect.size = new Vector2(2 * width, 2 * size);
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref vert, i);
                Vector2 pos = vert.position;
                if (rect.Contains(pos))
                {
                    Vector2 offset = pos - center;
                    // Maps x from the box's left edge to its right edge onto 0..1. With the
                    // default curve, a vertex level with the centre gets 0.48, and 0.48 * 60 moves
                    // it 28.8 units away from the centre on both axes, while vertices at the box
                    // edges stay put.
                    var addOffset = cruve.Evaluate((offset.x + width) / (2 * width));
                    var newY = pos.y + Mathf.Sign(offset.y) * addOffset * size;
                    var newX = pos.x + Mathf.Sign(offset.x) * addOffset * size;
                    vert.position = new Vector3(newX, newY);
                    // Keeps each vertex's own alpha, so faded text stays faded.
                    Color c = color; c.a = vert.color.a;
                    vert.color = c;
                    vh.SetUIVertex(vert, i);
                }
            }
        }

        void Update()
        {
            if (texCom.text.Length == 0)
                return;
            if (lastTime + speed < Time.time)
            {
                texCom.SetVerticesDirty();
                lastTime = Time.time;
            }
        }

        protected override void Start()
        {
            base.Start();
            texCom = GetComponent<Text>();
        }
    }
}

/*
 * Checks the vertices, colours and materials that mesh effects and custom graphics hand to each
 * CanvasRenderer. Each test adds components to UI objects and steps the engine loop so the
 * graphics rebuild. It then reads the meshes back through MeshOf, or reads the state set on a
 * material. The pieces covered are a gradient, a curve over text, a mask with a hole cut in it, a
 * sprite sheet animated over tiles, a page curl driven through its material, a colour set on the
 * canvas renderer, and two graphics that draw nothing.
 */
using System.Collections.Generic;
using System.Linq;
using ExtraFoundation.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.ExtraFoundation
{
    /// <summary>Job 6: the meshes, colours and materials that the mesh effects and graphics give the engine.</summary>
    public class MeshEffectTests : UITest
    {
        /// <summary>
        /// Reads the mesh the graphic last gave its CanvasRenderer; the object passed in must carry
        /// a CanvasRenderer.
        /// </summary>
        private static Mesh MeshOf(Component c)
        {
            return c.GetComponent<CanvasRenderer>().GetMesh();
        }

        private static Gradient RedToBlue()
        {
            return new Gradient { colorKeys = new[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.blue, 1f) } };
        }

        /// <summary>A sheet of tiles over a sprite, as a scene holds it.</summary>
        private static ImageWithSheet Sheet(string json)
        {
            // The sheet's settings come from the JSON, and the sprite field is filled so the image
            // has a sprite to cut into tiles.
            return AddFilled<ImageWithSheet>(Ui("Sheet", null), json, ("m_Sprite", new Sprite()));
        }

        [Fact]
        public void EffectsAndGraphicsGiveTheirVerticesColoursAndMaterials()
        {
            GameObject gradientObject = Ui("Gradient", null, typeof(Image), typeof(UIGradient));
            gradientObject.GetComponent<UIGradient>().gradient = RedToBlue();

            Text text = Ui("Curve", null, typeof(TextCurveEffect)).GetComponent<Text>();
            text.text = "abcd";
            text.fontSize = 10;
            text.GetComponent<TextCurveEffect>().width = 10f;

            UIHollowedMask hollow = Ui("Hollow", null, typeof(UIHollowedMask)).GetComponent<UIHollowedMask>();
            hollow.disableGraphic = false;
            hollow.FillHollowedByLocalData(Vector2.zero, new Vector2(20f, 20f));

            ImageWithSheet sheet = Sheet("{\"tileX\":2,\"tileY\":2,\"end\":3}");

            PageCurlEffect curl = Ui("Curl", null, typeof(PageCurlEffect)).GetComponent<PageCurlEffect>();
            Texture2D page = new Texture2D(4, 4);
            curl.SetTexture(page, page);
            UICRenderColorEx renderColor = Ui("Color", null, typeof(UICRenderColorEx)).GetComponent<UICRenderColorEx>();
            renderColor.SetColor(Color.green);
            Graphic empty = Ui("Empty", null, typeof(EmptyGraphic)).GetComponent<Graphic>();
            Graphic emptyRaycast = Ui("Raycast", null, typeof(Empty4Raycast)).GetComponent<Graphic>();
            // Five frames let every graphic rebuild, and let the page curl advance, before
            // anything is read.
            EngineLoop.Frames(5);

            Color[] colors = MeshOf(gradientObject.transform).colors;
            // The first two vertices take the two ends of the red-to-blue gradient.
            Assert.Equal(Color.red, colors[0]);
            Assert.Equal(Color.blue, colors[1]);

            Mesh curved = MeshOf(text);
            // Four characters at four vertices each give 16 vertices.
            Assert.Equal(16, curved.vertices.Length);
            Assert.Contains(Color.green, curved.colors);
            Assert.Contains(Color.white, curved.colors);

            // A frame around the hole takes 8 vertices and 24 indices, which is 8 triangles.
            Assert.Equal(8, MeshOf(hollow).vertices.Length);
            Assert.Equal(24, MeshOf(hollow).triangles.Length);
            Camera camera = PixelCamera();
            Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            // The hole covers the centre, so no hit is taken there, while 50 pixels to the right
            // the mask takes the hit.
            Assert.False(hollow.IsRaycastLocationValid(centre, camera));
            Assert.True(hollow.IsRaycastLocationValid(centre + new Vector2(50f, 0f), camera));

            // With 2 tiles each way, a tile spans half the texture, so the tile shown runs from
            // 0.5 to 1 in both u and v.
            Assert.Equal(new Vector2(0.5f, 0.5f), MeshOf(sheet).uv[0]);
            Assert.Equal(new Vector2(1f, 1f), MeshOf(sheet).uv[2]);

            Material curlMaterial = curl.defaultMaterial;
            Assert.Same(page, curlMaterial.GetTexture("_FirstPageTex"));
            float ratio = curlMaterial.GetFloat("_PageTurnRatio");
            // Five frames in, the turn ratio has come down only a little;
            // PageCurlStopsAtItsEndAndOnStop follows it close to zero.
            Assert.InRange(ratio, 0.8f, 0.9f);

            Assert.Equal(Color.green, renderColor.GetComponent<CanvasRenderer>().GetColor());
            // Both empty graphics give their renderers no vertices.
            Assert.Empty(MeshOf(empty).vertices);
            Assert.Empty(MeshOf(emptyRaycast).vertices);
        }

        [Fact]
        public void HorizontalGradientShiftsByItsOffset()
        {
            UIGradient gradient = Ui("Gradient", null, typeof(RawImage), typeof(UIGradient)).GetComponent<UIGradient>();
            gradient.gradient = RedToBlue();
            gradient.GradientType = UIGradient.Type.Horizontal;
            // An offset of 0.5 shifts the gradient half way, so the far vertex takes its middle:
            // half red and half blue.
            gradient.Offset = 0.5f;
            EngineLoop.Frame();

            Color[] colors = MeshOf(gradient).colors;
            Assert.Equal(Color.red, colors[0]);
            Assert.InRange(colors[2].r, 0.49f, 0.51f);
            Assert.InRange(colors[2].b, 0.49f, 0.51f);
        }

        [Fact]
        public void HollowTakesATargetsRectAndWithoutAHoleBlocksEverywhere()
        {
            UIHollowedMask hollow = Ui("Hollow", null, typeof(UIHollowedMask)).GetComponent<UIHollowedMask>();
            Camera camera = PixelCamera();
            Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            // Before any hole is set, the mask takes hits everywhere, the centre included.
            Assert.True(hollow.IsRaycastLocationValid(centre, camera));

            RectTransform target = (RectTransform)Ui("Target", null).transform;
            target.sizeDelta = new Vector2(40f, 20f);
            target.position = new Vector3(100f, 0f, 0f);
            // The rect takes the target's position and its 40x20 size grown by the first vector,
            // giving a width of 40 + 10 and a height of 20 + 0.
            hollow.FillHollowedByRectTransform(target, new Vector2(10f, 0f), Vector2.zero);
            Assert.Equal(new Rect(100f, 0f, 50f, 20f), hollow.HollowedRect);
            // 120 pixels right of the centre lies inside the hole, so no hit is taken there, while
            // the centre is now covered.
            Assert.False(hollow.IsRaycastLocationValid(centre + new Vector2(120f, 0f), camera));
            Assert.True(hollow.IsRaycastLocationValid(centre, camera));
            // On a screen space overlay canvas no camera is given and the world is the screen.
            Assert.False(hollow.IsRaycastLocationValid(new Vector2(110f, 5f), null));
            // The target is moved after the fill, and the mask follows it: after the next frame
            // the rect has the new position.
            target.position = new Vector3(-100f, 50f, 0f);
            EngineLoop.Frame();
            Assert.Equal(new Rect(-100f, 50f, 50f, 20f), hollow.HollowedRect);

            hollow.ClearTarget();
            EngineLoop.Frame();
            // Clearing the target leaves the mask with no vertices at all.
            Assert.Empty(MeshOf(hollow).vertices);
        }

        [Fact]
        public void SheetRunsFromItsFirstFrameToItsLastAndAgain()
        {
            ImageWithSheet sheet = Sheet("{\"tileX\":3,\"end\":2}");

            List<int> tiles = new List<int>();
            // Each step is 0.05 seconds. A tile is kept only when it differs from the last one
            // kept, so frames spent on the same tile collapse into one entry.
            for (int i = 0; i < 14; i++)
            {
                EngineLoop.Frame(0.05f);
                // The first vertex's u times 3 gives the tile's column: 0, 1/3 and 2/3 become 0, 1
                // and 2.
                int tile = Mathf.RoundToInt(MeshOf(sheet).uv[0].x * 3f);
                if (tiles.Count == 0 || tiles[tiles.Count - 1] != tile)
                {
                    tiles.Add(tile);
                }
            }

            // After tile 2, the end, the sheet starts again at 0.
            Assert.Equal(new[] { 0, 1, 2, 0, 1, 2 }, tiles.Take(6));
        }

        [Fact]
        public void PageCurlStopsAtItsEndAndOnStop()
        {
            PageCurlEffect curl = Ui("Curl", null, typeof(PageCurlEffect)).GetComponent<PageCurlEffect>();
            EngineLoop.Frames(40);
            float end = curl.defaultMaterial.GetFloat("_PageTurnRatio");
            // Forty frames take the ratio to its end near zero.
            Assert.InRange(end, 0f, 0.05f);

            curl.Play(0.5f);
            EngineLoop.Frame();
            // Stop freezes the ratio, so three more frames leave it as it was, just under the 0.5
            // the curl was played from.
            curl.Stop();
            float stopped = curl.defaultMaterial.GetFloat("_PageTurnRatio");
            EngineLoop.Frames(3);
            Assert.Equal(stopped, curl.defaultMaterial.GetFloat("_PageTurnRatio"));
            Assert.InRange(stopped, 0.4f, 0.5f);
        }
    }
}

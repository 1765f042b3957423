/*
 * Checks clipping under a rectangular UI mask. Elements under the mask must stay unculled, and a
 * 3D model under it must pass the mask's rect and a clip keyword to its renderer's material. Each
 * test builds the same hierarchy with Build and steps one engine frame. It then reads the
 * material's _ClipRect vector and ENABLE_CLIP_RECT keyword. Later tests reparent the model and
 * step another frame, so the model can pick up its new mask or find none.
 */
using ExtraFoundation.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.ExtraFoundation
{
    /// <summary>Job 7: Rect2DMaskEx leaves its targets unculled; UIClipable3DObject gives its renderers the mask's rect.</summary>
    public class ClippingTests : UITest
    {
        private Rect2DMaskEx mask;
        private Image outside;
        private UIClipable3DObject model;
        private Material material;

        /// <summary>A 100x100 mask at the canvas's centre with an image far outside it and a 3D model under it.</summary>
        private void Build()
        {
            Canvas canvas = NewCanvas();
            mask = Ui("Mask", canvas.transform, typeof(Rect2DMaskEx)).GetComponent<Rect2DMaskEx>();
            // The image is placed 500 units right of a mask only 100 wide, so it lies wholly
            // outside the mask, yet the test expects it to stay unculled.
            outside = Ui("Outside", mask.transform, typeof(Image)).GetComponent<Image>();
            outside.rectTransform.anchoredPosition = new Vector2(500f, 0f);
            GameObject modelObject = Ui("Model", mask.transform);
            MeshRenderer renderer = new GameObject("Mesh", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            renderer.transform.SetParent(modelObject.transform);
            // The material is kept in a field so later asserts can read what the model set on the
            // shared material.
            material = renderer.sharedMaterial = new Material(Shader.Find("UI/Default"));
            model = modelObject.AddComponent<UIClipable3DObject>();
            EngineLoop.Frame();
        }

        [Fact]
        public void MaskClipsWithoutCullingAndModelsTakeTheClipRect()
        {
            Build();

            Assert.False(outside.canvasRenderer.cull);
            // The clip rect reaches half of the 100-unit mask each way from the canvas centre,
            // giving a minimum corner of (-50, -50) and a maximum of (50, 50).
            Assert.Equal(new Vector4(-50f, -50f, 50f, 50f), material.GetVector("_ClipRect"));
            Assert.True(material.IsKeywordEnabled("ENABLE_CLIP_RECT"));

            // Disabling the mask must turn the keyword off at once, without stepping another
            // frame.
            mask.enabled = false;
            Assert.False(material.IsKeywordEnabled("ENABLE_CLIP_RECT"));
        }

        [Fact]
        public void ModelMovedOutOfTheMaskIsNoLongerClipped()
        {
            Build();
            model.transform.SetParent(null);
            EngineLoop.Frame();

            Assert.False(material.IsKeywordEnabled("ENABLE_CLIP_RECT"));
        }

        [Fact]
        public void ModelMovedUnderAnotherCanvasTakesItsClipRectFromThatCanvas()
        {
            Build();
            Canvas other = NewCanvas();
            other.transform.position = new Vector3(1000f, 0f, 0f);
            Rect2DMaskEx otherMask = Ui("Mask", other.transform, typeof(Rect2DMaskEx)).GetComponent<Rect2DMaskEx>();
            model.transform.SetParent(otherMask.transform, false);
            EngineLoop.Frame();

            // The other mask sits at its canvas's x of 1000, so its rect runs 1000 ± 50 in x and ±
            // 50 in y.
            Assert.Equal(new Vector4(950f, -50f, 1050f, 50f), material.GetVector("_ClipRect"));
        }
    }
}

/*
 * Checks how 3D models are placed for display in the UI. DirectModelRender scales and places a
 * model to fill its panel, and DirectMultiModelRender hands models out to a list of such panels by
 * slot and shuts them down again. UIRenderToTexture moves a model under a root, aims a camera at
 * it and renders it into a texture shown by a RawImage. Every model's mesh comes from Model, so
 * the expected scales can be worked out from the box's size.
 */
using System.Collections.Generic;
using ExtraFoundation.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.ExtraFoundation
{
    /// <summary>Job 8: 3D models shown in the UI, fitted to a panel or rendered into a texture.</summary>
    public class ModelRenderTests : UITest
    {
        /// <summary>A model whose mesh is a 2x2x2 box around its origin.</summary>
        private static GameObject Model(string name)
        {
            // Two opposite corners are enough for the mesh's bounds to be the whole box.
            GameObject model = new GameObject(name, typeof(MeshFilter));
            Mesh mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-1f, -1f, -1f), new Vector3(1f, 1f, 1f) };
            model.GetComponent<MeshFilter>().sharedMesh = mesh;
            return model;
        }

        [Fact]
        public void ModelsAreFittedToPanelsAndRenderedIntoATexture()
        {
            Canvas canvas = NewCanvas();
            DirectModelRender panel = Ui("Panel", canvas.transform, typeof(DirectModelRender)).GetComponent<DirectModelRender>();
            GameObject model = Model("Model");
            panel.SetObject(model, Vector3.forward);
            EngineLoop.Frame();
            // A scale of 50 makes the 2-unit box 100 units across.
            Assert.Equal(new Vector3(50f, 50f, 50f), model.transform.localScale);
            Assert.Equal(new Vector3(0f, 0f, -Mathf.Sqrt(3f)), model.transform.position);
            // The model faces the direction passed to SetObject.
            Assert.Equal(Vector3.forward, model.transform.forward);

            DirectModelRender other = Ui("Other", canvas.transform, typeof(DirectModelRender)).GetComponent<DirectModelRender>();
            // displays is filled as a scene would hold it, with panel in slot 0 and other in slot
            // 1.
            DirectMultiModelRender multi = AddFilled<DirectMultiModelRender>(Ui("Multi", canvas.transform), null,
                ("displays", new List<DirectModelRender> { panel, other }));
            GameObject second = Model("Second");
            // Slot 1 goes to other, which takes the model as its Obj.
            Assert.True(multi.AddModel(second, 1, Vector3.forward));
            Assert.Same(second, other.Obj);
            // Adding the same model again, to slot 0 whose panel already holds a model, is
            // refused.
            Assert.False(multi.AddModel(second, 0));
            multi.SetTop(1, 2f);
            Assert.Equal(2f, other.DepthOffset);
            // Removing the model turns it off and disables its panel.
            Assert.True(multi.RemoveData(second));
            Assert.False(second.activeSelf);
            Assert.False(other.enabled);

            RawImage image = Ui("Image", canvas.transform, typeof(RawImage)).GetComponent<RawImage>();
            Camera camera = new GameObject("Camera", typeof(Camera)).GetComponent<Camera>();
            Transform modelRoot = new GameObject("Root").transform;
            modelRoot.gameObject.layer = 5;
            // The image, camera and model root are filled as serialized fields, and the texture is
            // expected to exist and be wired to the camera and the image as soon as the component
            // is added.
            UIRenderToTexture toTexture = AddFilled<UIRenderToTexture>(new GameObject("RenderToTexture"), null, ("m_RawImage", image),
                ("m_Camera", camera), ("m_ModeRoot", modelRoot));
            Assert.Equal(512, toTexture.RTexture.width);
            Assert.Same(toTexture.RTexture, camera.targetTexture);
            Assert.Same(toTexture.RTexture, image.texture);

            toTexture.SetGraphicTarget(model, new Vector2(1f, 2f), 3f, new Vector3(0f, 90f, 0f));
            // The camera takes the offset's x and y and stands at z -2, and the size passed in
            // becomes its orthographic size.
            Assert.Equal(new Vector3(1f, 2f, -2f), camera.transform.localPosition);
            Assert.Equal(3f, camera.orthographicSize);
            Assert.Same(modelRoot, model.transform.parent);
            Assert.Equal(Vector3.one, model.transform.localScale);
            // The model joins the root at unit scale and takes the root's layer, 5.
            Assert.Equal(5, model.layer);

            toTexture.SetGraphicTarget(second, Vector2.zero, 1f, Vector3.zero);
            // Switching to another target turns the previous model off.
            Assert.False(model.activeSelf);
            RenderTexture texture = toTexture.RTexture;
            toTexture.ShutDown(true);
            // ShutDown(true) destroys the current model and the texture; Unity's == operator
            // reports a destroyed object as null.
            Assert.True(second == null);
            Assert.True(texture == null);
            Assert.Null(image.texture);
            Assert.Null(camera.targetTexture);
        }

        [Fact]
        public void ImportantPartAloneSizesTheModelAndAMarginShrinksIt()
        {
            Canvas canvas = NewCanvas();
            DirectModelRender panel = Ui("Panel", canvas.transform, typeof(DirectModelRender)).GetComponent<DirectModelRender>();
            // edge is set directly on the private field, and the expected scale below depends on
            // it.
            Set(panel, "edge", 1f);
            GameObject model = Model("Model");
            GameObject part = Model("Part");
            part.transform.SetParent(model.transform);
            // The tagged part spans 8 units, its 2-unit mesh scaled by 4, and the scale is taken
            // from this part alone rather than from the whole model.
            part.transform.localScale = new Vector3(4f, 4f, 4f);
            part.tag = "Important";
            panel.SetObject(model, Vector3.forward);
            EngineLoop.Frame();

            Assert.Equal(new Vector3(6.25f, 6.25f, 6.25f), model.transform.localScale);
        }

        [Fact]
        public void StretchedPanelOnAScaledCanvasFitsAModelWithAPartNotYetMeshed()
        {
            Canvas canvas = NewCanvas();
            canvas.transform.localScale = new Vector3(2f, 2f, 2f);
            DirectModelRender panel = Ui("Panel", canvas.transform, typeof(DirectModelRender)).GetComponent<DirectModelRender>();
            RectTransform rect = (RectTransform)panel.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = new Vector2(-200f, -100f);
            GameObject model = Model("Model");
            // This child has a MeshFilter with no mesh yet, and fitting must still succeed.
            new GameObject("Part", typeof(MeshFilter)).transform.SetParent(model.transform);
            panel.SetObject(model, Vector3.forward);
            EngineLoop.Frame();

            // The panel is 200x200 canvas units, 400x400 in the world: the 2-unit model is scaled to fill it.
            Assert.Equal(new Vector3(200f, 200f, 200f), model.transform.localScale);
        }

        [Fact]
        public void ClearingTheSlotsShutsEveryPanelDown()
        {
            DirectModelRender panel = Ui("Panel", null, typeof(DirectModelRender)).GetComponent<DirectModelRender>();
            // Slot 1 is null, so adding there is refused while slot 0 takes the model.
            DirectMultiModelRender multi = AddFilled<DirectMultiModelRender>(Ui("Multi", null), "{\"disableClear\":true}",
                ("displays", new List<DirectModelRender> { panel, null }));
            GameObject model = Model("Model");
            Assert.False(multi.AddModel(model, 1, Vector3.forward));
            Assert.True(multi.AddModel(model, 0, Vector3.forward));

            // Turning the multi renderer off shuts its panels down: the model goes inactive, and
            // the panel is disabled and forgets the model.
            multi.gameObject.SetActive(false);
            Assert.False(model.activeSelf);
            Assert.False(panel.enabled);
            Assert.Null(panel.Obj);
        }
    }
}

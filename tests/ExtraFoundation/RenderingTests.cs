/*
 * Checks rendering components by the state they leave on cameras, materials, renderers and global
 * shader values, not by pixels. The tests cover fog, a custom light, ambient and lightmap
 * handling, layer culling and distortion flags. They also cover render textures fed from cameras
 * into UI images, a screen blur, tiled multi-model rendering, a background manager that draws
 * registered elements by index, and water, billboard and depth-baked meshes. Several components
 * change shared state, such as the main camera, LightmapSettings, global keywords, the background
 * manager and the distortion count. So tests read that state before and after, or undo it in
 * finally. Graphics.calls holds the calls issued through Graphics, and some asserts inspect it.
 */
using System.Collections.Generic;
using System.Linq;
using ExtraFoundation.Components;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;

namespace Tests.ExtraFoundation
{
    /// <summary>Job 9: the rendering components, checked by what they set on cameras, materials and renderers.</summary>
    public class RenderingTests : UITest
    {
        /// <summary>
        /// Only a camera named Main gets the MainCamera tag, so components that look for the main
        /// camera find that one.
        /// </summary>
        private static Camera NewCamera(string name)
        {
            Camera camera = new GameObject(name, typeof(Camera)).GetComponent<Camera>();
            camera.tag = name == "Main" ? "MainCamera" : "Untagged";
            return camera;
        }

        /// <summary>A background element that records the order it is drawn in.</summary>
        private sealed class Element : IRenderElement
        {
            /// <summary>
            /// index is a public field so the test can change an element's order between renders.
            /// </summary>
            public int index;
            public List<int> drawn;

            public int Index
            {
                get { return index; }
            }

            /// <summary>
            /// Each element records its index when the manager asks it for draw data, which logs
            /// the draw order.
            /// </summary>
            public void SetRenderData(CommandBuffer buffer)
            {
                drawn.Add(index);
            }
        }

        [Fact]
        public void ComponentsSetTheirStateOnCamerasMaterialsAndRenderers()
        {
            Camera main = NewCamera("Main");
            main.depthTextureMode = DepthTextureMode.DepthNormals;
            GameObject fog = new GameObject("Fog");
            fog.transform.localScale = new Vector3(1f, 2f, 3f);
            fog.AddComponent<VolumeFog>();
            // While the fog is active, Depth is added to the main camera's mode and DepthNormals
            // is kept.
            Assert.Equal(DepthTextureMode.DepthNormals | DepthTextureMode.Depth, main.depthTextureMode);
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            fog.GetComponent<Renderer>().GetPropertyBlock(block);
            Assert.Equal(new Vector4(0f, 0f, 0f, 1f), block.GetVector("FogParam"));
            Assert.EndsWith("/Effect/VolumeFog", fog.GetComponent<Renderer>().sharedMaterial.shader.name);
            fog.SetActive(false);
            // Turning the fog off takes Depth away again and leaves the mode as it was.
            Assert.Equal(DepthTextureMode.DepthNormals, main.depthTextureMode);

            GameObject light = new GameObject("Light");
            light.transform.forward = Vector3.down;
            light.AddComponent<CustomLight>();
            // The light points down, and the global direction's y is 1, pointing back up.
            Assert.Equal(1f, Shader.GetGlobalVector("_WorldSpaceCustomLightDir").y, 4);
            Assert.True(Shader.IsKeywordEnabled("_CUSTOM_LIGHT"));
            light.SetActive(false);
            Assert.False(Shader.IsKeywordEnabled("_CUSTOM_LIGHT"));

            MeshRenderer renderer = new GameObject("Renderer", typeof(MeshRenderer), typeof(UnityAmbientFilter), typeof(UIRenderSort)).GetComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Find("Standard"));
            // The sorting order passes straight through to the renderer.
            renderer.GetComponent<UIRenderSort>().ResortingOrder = 7;
            Assert.Equal(7, renderer.sortingOrder);

            // One lightmap already exists, so the maps added here are expected at index 1.
            LightmapSettings.lightmaps = new[] { new LightmapData() };
            Texture2D map = new Texture2D(1, 1);
            // The lists line up by index: renderer 0 uses map 0, lightmap index 0 and scale offset
            // 0.
            ExpansionLightmap expansion = AddFilled<ExpansionLightmap>(new GameObject("Lightmapped"), null, ("lightmapLights", new List<Texture2D> { map }),
                ("lightmapDirs", new List<Texture2D> { map }), ("renders", new List<Renderer> { renderer }), ("lightmapIndex", new List<int> { 0 }),
                ("lightmapScaleOffset", new List<Vector4> { new Vector4(0.5f, 0.5f, 0f, 0f) }));

            CameraCull cull = main.gameObject.AddComponent<CameraCull>();
            // The component is disabled while its private arrays are set, so enabling it again
            // applies them.
            cull.enabled = false;
            Set(cull, "layer", new[] { 3 });
            Set(cull, "distance", new[] { 50f });
            cull.enabled = true;
            // Layer 3 gets a cull distance of 50; the other layers are not checked.
            Assert.Equal(50f, main.layerCullDistances[3]);

            // The count is static and may already include flags from elsewhere, so the test
            // compares against this baseline.
            int flags = DistortEffectManager.GetCount();
            GameObject distorted = new GameObject("Distorted", typeof(DistortEffectFlag));
            DistortEffectManager.SetLayer(9);
            Assert.Equal(flags + 1, DistortEffectManager.GetCount());
            Assert.Equal(9, distorted.layer);
            // One frame lets the ambient filter and the lightmap expansion act on the renderer.
            EngineLoop.Frame();

            Assert.Equal(LightProbeUsage.Off, renderer.lightProbeUsage);
            Assert.Equal(1f, renderer.sharedMaterial.GetFloat("_UnityAmbientFilter"));
            Assert.Equal(2, LightmapSettings.lightmaps.Length);
            // The renderer's listed index of 0 is moved past the lightmap already present, to 1.
            Assert.Equal(1, renderer.lightmapIndex);
            Assert.Same(map, LightmapSettings.lightmaps[1].lightmapLight);
            Object.DestroyImmediate(expansion.gameObject);
            // Destroying the component takes its lightmap back out, leaving only the original
            // empty one.
            Assert.Null(LightmapSettings.lightmaps.Single().lightmapLight);
            cull.enabled = false;
            // Disabling the cull component puts layer 3's distance back to 0.
            Assert.Equal(0f, main.layerCullDistances[3]);
            distorted.SetActive(false);
            // A deactivated flag no longer counts.
            Assert.Equal(flags, DistortEffectManager.GetCount());
        }

        [Fact]
        public void RenderTexturesGoToTheirCamerasAndImages()
        {
            Canvas canvas = NewCanvas();
            // The canvas needs a world camera, because the blur below attaches its command buffer
            // to it.
            canvas.worldCamera = PixelCamera();
            Camera source = NewCamera("Source");
            source.clearFlags = CameraClearFlags.Skybox;
            AutoUIRenderTexture auto = Ui("Auto", canvas.transform, typeof(AutoUIRenderTexture)).GetComponent<AutoUIRenderTexture>();
            auto.SrcCamera = source;
            EngineLoop.Frame();
            // The auto texture is 150 wide, the camera renders into it, and the camera clears with
            // a solid colour while it does.
            Assert.Equal(150, source.targetTexture.width);
            Assert.Same(source.targetTexture, auto.texture);
            Assert.Equal(CameraClearFlags.SolidColor, source.clearFlags);
            auto.enabled = false;
            // Disabling leaves the camera with no target and gives back its Skybox clear.
            Assert.Null(source.targetTexture);
            Assert.Equal(CameraClearFlags.Skybox, source.clearFlags);

            GameObject textureObject = Ui("Texture", canvas.transform);
            // The component is added while inactive so that enableFade is set before it first
            // enables.
            textureObject.SetActive(false);
            UIRenderTexture texture = textureObject.AddComponent<UIRenderTexture>();
            texture.SrcCamera = source;
            Set(texture, "enableFade", true);
            textureObject.SetActive(true);
            EngineLoop.Frame();
            Assert.Equal(200, source.targetTexture.width);
            // With fade on, the image shows a texture other than the camera's target, and the
            // camera carries one buffer before opaque drawing and one before image effects.
            Assert.NotSame(source.targetTexture, texture.texture);
            Assert.Single(source.GetCommandBuffers(CameraEvent.BeforeForwardOpaque));
            Assert.Single(source.GetCommandBuffers(CameraEvent.BeforeImageEffects));
            textureObject.SetActive(false);
            // Deactivating the object removes the buffer it added before opaque drawing.
            Assert.Empty(source.GetCommandBuffers(CameraEvent.BeforeForwardOpaque));

            UIScreenBlur blur = Ui("Blur", canvas.transform, typeof(UIScreenBlur)).GetComponent<UIScreenBlur>();
            RawImage blurImage = blur.GetComponent<RawImage>();
            // The blur stays culled until its capture is done. A buffer sits after image effects
            // for that capture; two frames later the image is shown with a texture half the screen
            // wide, and the buffer is gone.
            Assert.True(blurImage.canvasRenderer.cull);
            Assert.Single(canvas.worldCamera.GetCommandBuffers(CameraEvent.AfterImageEffects));
            EngineLoop.Frames(2);
            Assert.False(blurImage.canvasRenderer.cull);
            Assert.Equal(Screen.width / 2, blurImage.texture.width);
            Assert.Empty(canvas.worldCamera.GetCommandBuffers(CameraEvent.AfterImageEffects));

            GameObject multiObject = Ui("Multi", canvas.transform);
            multiObject.SetActive(false);
            MultiModelRender multi = multiObject.AddComponent<MultiModelRender>();
            // Three RawImage displays are made under the inactive multi renderer and set before it
            // enables.
            List<RawImage> displays = Enumerable.Range(0, 3).Select(i => Ui("Display" + i, multiObject.transform, typeof(RawImage)).GetComponent<RawImage>()).ToList();
            Set(multi, "displays", displays);
            multi.SrcCamera = source;
            multiObject.SetActive(true);
            GameObject[] models = Enumerable.Range(0, 3).Select(i => new GameObject("Model" + i)).ToArray();
            for (int i = 0; i < 3; i++)
            {
                Assert.True(multi.AddModel(models[i], i));
            }

            EngineLoop.Frame();
            // Three models are laid out on 2 by 2 tiles.
            Assert.Equal(2, Get<int>(multi, "tileX"));
            Assert.Equal(2, Get<int>(multi, "tileY"));
            // Slot 2 is the third tile, half the texture wide and high, starting at u 0 and v 0.5.
            Assert.Equal(new Rect(0f, 0.5f, 0.5f, 0.5f), displays[2].uvRect);
            Assert.False(displays[2].canvasRenderer.cull);
            // The model is placed at the world origin.
            Assert.Equal(Vector3.zero, models[2].transform.position);
            multi.RemoveData(models[2]);
            // Removing the model culls its display.
            Assert.True(displays[2].canvasRenderer.cull);
        }

        [Fact]
        public void InspectorCameraGetsItsClearFlagsBackAndFollowsTheBackground()
        {
            Canvas canvas = NewCanvas();
            canvas.worldCamera = PixelCamera();
            Camera source = NewCamera("Source");
            source.clearFlags = CameraClearFlags.Skybox;
            // srcCamera is filled as the serialized field here, rather than through the SrcCamera
            // property.
            AutoUIRenderTexture auto = AddFilled<AutoUIRenderTexture>(Ui("Auto", canvas.transform), null, ("srcCamera", source));
            EngineLoop.Frame();
            Assert.Equal(CameraClearFlags.SolidColor, source.clearFlags);

            // A background drawn into the texture from a later frame on leaves the camera clearing depth alone.
            Ui("Background", canvas.transform, typeof(Image), typeof(UIBackgroundElement));
            EngineLoop.Frames(2);
            // Two frames after the background appears, the camera clears depth only; disabling the
            // component gives back Skybox.
            Assert.Equal(CameraClearFlags.Depth, source.clearFlags);
            auto.enabled = false;
            Assert.Equal(CameraClearFlags.Skybox, source.clearFlags);
        }

        [Fact]
        public void RenderTextureAndBlurFollowNewCameras()
        {
            // The root canvas stands away from the world's origin, as a screen-space canvas does.
            Canvas canvas = NewCanvas(Screen.width, Screen.height);
            // The canvas sits at the centre of a screen-sized canvas, where such a canvas stands
            // in the world.
            canvas.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            Camera first = NewCamera("First"), second = NewCamera("Second");
            UIRenderTexture texture = AddFilled<UIRenderTexture>(Ui("Texture", canvas.transform), null, ("srcCamera", first), ("enableFade", true));
            EngineLoop.Frame();
            // Switching the camera moves the target texture over to the new camera.
            texture.SrcCamera = second;
            EngineLoop.Frame();
            Assert.NotNull(second.targetTexture);
            Set(texture, "enableFade", false);
            // Turning fade off takes effect through OnValidate, after which the image shows the
            // camera's target directly.
            Call(texture, "OnValidate");
            EngineLoop.Frame();
            Assert.Same(second.targetTexture, texture.texture);

            Camera capture = NewCamera("Capture");
            canvas.worldCamera = capture;
            UIScreenBlur blur = AddFilled<UIScreenBlur>(Ui("Blur", canvas.transform), null, ("froceFull", true));
            // With full-screen capture forced, the blur sits at the canvas's position.
            Assert.Equal(canvas.transform.position, blur.transform.position);

            // The camera goes with its scene before the capture; the next capture comes from a camera of another size.
            Object.DestroyImmediate(capture.gameObject);
            canvas.worldCamera = NewCamera("Next");
            canvas.worldCamera.rect = new Rect(0f, 0f, 0.5f, 0.5f);
            // Refersh sets the capture up on the new camera, and the copy's destination is read
            // from the first call in its buffer.
            blur.Refersh();
            Graphics.Call copy = canvas.worldCamera.GetCommandBuffers(CameraEvent.AfterImageEffects).Single().calls[0];
            EngineLoop.Frames(2);
            // The Blit picked out by a fourth argument of 1 must read from the texture the copy
            // wrote into.
            Assert.Same(((RenderTargetIdentifier)copy.args[1]).texture, Graphics.calls.Last(c => c.name == "Blit" && (int)c.args[3] == 1).args[0]);
        }

        [Fact]
        public void BackgroundElementsRenderInIndexOrder()
        {
            List<int> drawn = new List<int>();
            Element[] elements = { new Element { index = 3, drawn = drawn }, new Element { index = 1, drawn = drawn }, new Element { index = 2, drawn = drawn } };
            RenderTexture target = new RenderTexture(8, 8, 0);
            Camera camera = NewCamera("Main");
            // With no elements there is nothing to draw, and Render returns false.
            Assert.False(BackgroundManager.Instance.Render(target, camera));
            try
            {
                foreach (Element e in elements)
                {
                    BackgroundManager.Instance.AddElement(e);
                }

                // Elements added as 3, 1, 2 are drawn as 1, 2, 3.
                Assert.True(BackgroundManager.Instance.Render(target, camera));
                // Moving the element with index 1 to 5 makes the next render draw 2, 3, 5, so the
                // order is worked out again at each render.
                elements[1].index = 5;
                BackgroundManager.Instance.Render(target, camera);
                Assert.Equal(new[] { 1, 2, 3, 2, 3, 5 }, drawn);
            }
            finally
            {
                // The manager is a shared instance, so the elements are removed even when an
                // assert fails.
                foreach (Element e in elements)
                {
                    BackgroundManager.Instance.RemoveElement(e);
                }
            }

            Canvas canvas = NewCanvas();
            GameObject background = Ui("Background", canvas.transform, typeof(Image), typeof(UIBackgroundElement));
            EngineLoop.Frame();
            Assert.True(BackgroundManager.Instance.Render(target, camera));
            // The last call's second argument holds the commands sent, and the element's draw is
            // the last of them.
            Graphics.Call[] commands = (Graphics.Call[])Graphics.calls.Last().args[1];
            Assert.Equal("DrawMesh", commands.Last().name);

            // Turned off, the element hands its image back to the canvas, which keeps drawing it.
            background.GetComponent<UIBackgroundElement>().enabled = false;
            background.GetComponent<Image>().sprite = new Sprite();
            EngineLoop.Frame();
            // Changing the sprite after disabling throws nothing, and the manager then has nothing
            // to draw.
            Assert.Empty(EngineLoop.Exceptions);
            Assert.False(BackgroundManager.Instance.Render(target, camera));
        }

        /// <summary>The folder of the project's effect shaders, as VolumeFog names its own shader.</summary>
        private static string EffectShaders()
        {
            // This fog is made and destroyed at once; it only lends its shader's name.
            GameObject fog = new GameObject("Fog", typeof(VolumeFog));
            string name = fog.GetComponent<Renderer>().sharedMaterial.shader.name;
            Object.DestroyImmediate(fog);
            // Everything before the last '/' is the folder.
            return name.Substring(0, name.LastIndexOf('/'));
        }

        [Fact]
        public void WaterBillboardAndDepthWaterFollowTheCamera()
        {
            Camera main = NewCamera("Main");
            // The camera is turned 90 degrees about y so the billboard has a direction to follow.
            main.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            MeshRenderer water = new GameObject("Water", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            water.sharedMaterial = new Material(Shader.Find(EffectShaders() + "/ReflectionWater"));
            water.gameObject.AddComponent<WaterEffect>();
            GameObject billboard = new GameObject("Billboard", typeof(MeshRenderer), typeof(AdvanceBillboard));

            GameObject depthObject = new GameObject("Depth", typeof(MeshFilter), typeof(MeshRenderer));
            Mesh mesh = new Mesh();
            // The mesh has two vertices, the second one unit along x.
            mesh.vertices = new[] { Vector3.zero, Vector3.right };
            mesh.uv = new[] { Vector2.zero, Vector2.one };
            depthObject.GetComponent<MeshFilter>().sharedMesh = mesh;
            depthObject.transform.position = new Vector3(0f, 1f, 0f);
            // The object stands 1 unit up, so the baked vertices carry that offset.
            depthObject.AddComponent<DepthWater>();
            EngineLoop.Frame();

            // The water is put on layer 4.
            Assert.Equal(4, water.gameObject.layer);
            Assert.NotNull(water.sharedMaterial.GetTexture("_WaterReflectionTex"));
            Camera reflection = water.GetComponentsInChildren<Camera>().Single();
            // The reflection camera leaves layer 4 out, so it does not draw the water itself.
            Assert.Equal(0, reflection.cullingMask & (1 << 4));
            // The reflection camera is not among those the engine lists in Camera.allCameras.
            Assert.DoesNotContain(reflection, Camera.allCameras);
            Assert.True(main.transform.forward == billboard.transform.forward);

            Mesh baked = depthObject.GetComponent<MeshFilter>().sharedMesh;
            // The filter gets a new mesh, and the original is left as it was.
            Assert.NotSame(mesh, baked);
            // Vertex (1, 0, 0) plus the object's position (0, 1, 0) gives (1, 1, 0).
            Assert.Equal(new Vector3(1f, 1f, 0f), baked.vertices[1]);
            List<Vector3> uvs = new List<Vector3>();
            baked.GetUVs(0, uvs);
            // The second uv keeps (1, 1) and gains a third component, 100 here.
            Assert.Equal(new Vector3(1f, 1f, 100f), uvs[1]);
        }
    }
}

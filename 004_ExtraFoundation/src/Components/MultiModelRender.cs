/*
 * Renders several models with one camera into a single grid texture and shows each model's tile
 * through its own RawImage in `displays`. Models are registered by display index in `objs`. When
 * `BackgroundTextureUpdate` runs, the grid size comes from the first display and the model count.
 * `DrawBackground` then copies the patch of background behind each display into that model's tile,
 * and `RenderModel` renders each model alone into its tile while the others are parked far away
 * and restored afterwards. The mesh, command buffer, blit material and vertex arrays are static
 * and shared by every instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Rendering;
using CoreFoundation;

namespace ExtraFoundation.Components
{
    [UnityEngine.ExecuteInEditMode]
    [UnityEngine.AddComponentMenu("MelvaLio/Extra/Multi Model Render")]
    public class MultiModelRender : AutoUIRenderTexture
    {
        [UnityEngine.SerializeField]
        private List<UnityEngine.UI.RawImage> displays = new List<RawImage>();
        [UnityEngine.SerializeField]
        private float gridRatio = 1.5f;

        [UnityEngine.SerializeField]
        private int tileX = 1;
        [UnityEngine.SerializeField]
        private int tileY = 1;
        /// <summary>
        /// Last non-zero culling mask seen on the camera. It is kept because RenderModel leaves the
        /// camera's mask at 0 when done, and this value is put back before the next render.
        /// </summary>
        private int layerMask = 0;
        private UnityEngine.RenderTexture gridTex;
        /// <summary>
        /// Pixel size of the whole grid texture; GetTempTexture truncates it to ints.
        /// </summary>
        private UnityEngine.Vector2 gridSize;
        /// <summary>
        /// Display index to model root: one model per display, though the same GameObject may sit
        /// under several indices.
        /// </summary>
        private Dictionary<int, UnityEngine.GameObject> objs = new Dictionary<int, UnityEngine.GameObject>();

        private static UnityEngine.Mesh mesh;
        private static CommandBuffer buffer = null;

        private static UnityEngine.Vector3[] tempVec = new UnityEngine.Vector3[4];
        /// <summary>
        /// Original world positions of the models moved away by HideModles, keyed by transform so a
        /// model listed under two indices is stored and restored once.
        /// </summary>
        private static Dictionary<UnityEngine.Transform, UnityEngine.Vector3> tempPos = new Dictionary<UnityEngine.Transform, UnityEngine.Vector3>();
        /// <summary>
        /// These four arrays only grow and hold four vertices per model; slots past the models
        /// drawn are zeroed before each use.
        /// </summary>
        private static UnityEngine.Vector3[] posCahce;
        private static UnityEngine.Vector2[] uvCahce;
        private static UnityEngine.Color[] colorCahce;
        private static int[] indexCahce;

        private static UnityEngine.Material biltMat;
        /// <summary>
        /// Created on first use and shared by all instances; its main texture is reassigned on
        /// every background draw.
        /// </summary>
        private static UnityEngine.Material BiltMat
        {
            get
            {
                if (biltMat == null)
                {
                    biltMat = new UnityEngine.Material(Shaders.Find("MelvaLio/Unlit/Blit"));
                }
                return biltMat;
            }
        }
        #region public methods

        /// <summary>
        /// add a model need to render
        /// </summary>
        /// <param name="obj">root render model</param>
        /// <param name="index">display index</param>
        public bool AddModel(UnityEngine.GameObject obj, int index)
        {
            // The index must address an existing display. A null model or an out-of-range index is
            // refused with false and nothing changes, and adding at a taken index replaces the old
            // model.
            if (obj != null && index >= 0 && displays.Count > index)
            {
                if (objs.ContainsKey(index))
                {
                    objs[index] = obj;
                }
                else
                {
                    objs.Add(index, obj);
                }
                return true;
            }
            return false;
        }

        public bool RemoveData(int index)
        {
            return objs.Remove(index);
        }

        public bool RemoveData(UnityEngine.GameObject obj)
        {
            if (obj == null) return false;
            foreach (var o in objs)
            {
                if (o.Value == obj)
                {
                    // Removing and then returning at once leaves the loop before the enumerator
                    // moves on, so the changed dictionary is never enumerated further.
                    objs.Remove(o.Key);
                    // A destroyed or unassigned RawImage tests false here and is skipped.
                    if (displays[o.Key])
                    {
                        displays[o.Key].canvasRenderer.cull = true;
                    }
                    return true;
                }
            }
            return false;
        }

        public void ClearData()
        {
            // Also culls every display so none keeps showing a stale tile.
            objs.Clear();
            for (int i = 0; i < displays.Count; i++)
            {
                displays[i].canvasRenderer.cull = true;
            }
        }
        #endregion

        #region private methods

        protected override void Awake()
        {
            base.Awake();
            // Displays start hidden; RenderModel unculls only the ones that receive a model.
            for (int i = 0; i < displays.Count; i++)
            {
                displays[i].canvasRenderer.cull = true;
            }
        }
        protected override void OnDisable()
        {
            // The grid texture is released before the base disable runs. ClearData then empties
            // all registrations, so models must be added again after re-enabling.
            ReleaseTempTexture();
            base.OnDisable();
            ClearData();
        }

        protected override void OnPopulateMesh(UnityEngine.UI.VertexHelper vh)
        {
            // This component draws no quad of its own; its content appears only through the
            // displays.
            vh.Clear();
        }

        protected override void BackgroundTextureUpdate(bool change, UnityEngine.RenderTexture tex,bool texChange)
        {
            // With nothing to lay out, the grid size and the textures stay as they were.
            if (displays.Count == 0 || objs.Count == 0)
            {
                return;
            }
            // Near-square grid: 5 models give tileX = ceil(sqrt 5) = 3 and tileY = ceil(5 / 3) =
            // 2, which is six tiles with one unused.
            tileX = UnityEngine.Mathf.CeilToInt(UnityEngine.Mathf.Sqrt(objs.Count));
            tileY = UnityEngine.Mathf.CeilToInt((float)objs.Count / tileX);

            var root = canvas.rootCanvas.transform as UnityEngine.RectTransform;
            //calculate TextureResolution
            var ui1Size = displays[0].rectTransform.rect.size;
            // The first display sets the size of every tile. For a 200 x 300 display in a root
            // canvas 1000 wide on a 1920-pixel screen: 0.2 x 1920 = 384 x 576, times 1.5 = 576 x
            // 864, times 3 by 2 tiles = a 1728 x 1728 grid.
            float ui1RootPad = ui1Size.x / root.rect.size.x;
            gridSize.x = UnityEngine.Screen.width * ui1RootPad;
            gridSize.y = ui1Size.y / ui1Size.x * gridSize.x;
            gridSize *= gridRatio;
            gridSize.x *= tileX;
            gridSize.y *= tileY;
            RenderModel(SrcCamera, tex);

            if (change)
            {
                uvRect = new UnityEngine.Rect(0, 0, 1, 1);
                texture = tex;
            }
        }

        protected override void OnResetCamera(UnityEngine.Camera camera)
        {
            base.OnResetCamera(camera);
            // RenderModel leaves the viewport on the last tile and the mask at zero, so a reset
            // restores the full viewport and the remembered mask.
            camera.rect = new UnityEngine.Rect(0, 0, 1, 1);
            if (layerMask != 0)
            {
                camera.cullingMask = layerMask;
            }
        }

        private void RenderModel(UnityEngine.Camera camera, UnityEngine.RenderTexture texture)
        {
            if (camera == null || texture == null) return;

            // No clearing, so each per-tile render keeps the background DrawBackground put in the
            // grid and the tiles rendered before it.
            camera.clearFlags = UnityEngine.CameraClearFlags.Nothing;
            // A zero mask means the previous pass zeroed it, so the remembered mask is restored;
            // otherwise the current mask is remembered.
            if (camera.cullingMask != 0)
            {
                layerMask = camera.cullingMask;
            }
            else
            {
                camera.cullingMask = layerMask;
            }
            float width = 1f / tileX;
            float height = 1f / tileY;

            var temp = GetTempTexture();
            // Must come before any camera render because it clears the whole grid texture.
            DrawBackground(texture);
            camera.targetTexture = temp;
            // Every active model is moved away first so each tile shows only its own model.
            HideModles();
            for (int i = 0; i < displays.Count; i++)
            {
                displays[i].canvasRenderer.cull = true;
            }
            // cnt counts only entries actually drawn, and the loop walks objs in the same order as
            // ConstructionMesh, so tile n here matches background quad n.
            int cnt = 0;
            foreach (var pair in objs)
            {
                var image = displays[pair.Key];
                if (image == null || pair.Value == null || !pair.Value.activeSelf) continue;
                var modle = pair.Value.transform;

                if (image.canvasRenderer.cull)
                {
                    image.canvasRenderer.cull = false;
                }
                // The lookup finds an entry because HideModles stored every non-null active model,
                // the same filter as the skip above.
                modle.position = tempPos[pair.Value.transform];

                // Tiles fill row by row from the bottom left of the viewport. With tileX = 3, the
                // fifth model (cnt 4) gets x 1, y 1, rect (1/3, 1/2, 1/3, 1/2) when tileY is 2.
                int x = cnt % tileX;
                int y = cnt / tileX;
                var targetRect = new UnityEngine.Rect(x * width, y * height, width, height);
                camera.rect = targetRect;
                // The display samples the same normalized rect of the grid texture that the camera
                // renders into.
                if (image.uvRect != targetRect)
                {
                    image.uvRect = targetRect;
                }

                camera.Render();
                
                image.texture = temp;
                // Parked again so the next tile's render does not include it.
                modle.position = new UnityEngine.Vector3(100000, 100000, 100000);
                cnt++;
            }
            // A zero mask keeps the camera from rendering the models on its own between passes;
            // ResetModles then puts every model back.
            camera.cullingMask = 0;
            ResetModles();
        }

        /// <summary>
        /// Positions are recorded before moving, once per transform, so ResetModles restores the
        /// originals even when a model is listed twice.
        /// </summary>
        private void HideModles()
        {
            tempPos.Clear();
            foreach (var pair in objs)
            {
                if (pair.Value != null && pair.Value.activeSelf)
                {
                    var obj = pair.Value.transform;
                    if (!tempPos.ContainsKey(obj))
                    {
                        tempPos.Add(obj, obj.position);
                        obj.position = new UnityEngine.Vector3(100000, 100000, 100000);
                    }
                }
            }
        }
        private void ResetModles()
        {
            foreach (var pair in tempPos)
            {
                pair.Key.position = pair.Value;
            }
        }

        /// <summary>
        /// Builds one quad per drawn model, using its display's place inside this component as UVs
        /// and its tile as position. It draws them with the background as texture into the grid
        /// texture after clearing that texture to transparent black.
        /// </summary>
        private void DrawBackground(UnityEngine.RenderTexture background)
        {
            if (buffer == null)
            {
                buffer = new CommandBuffer();
            }
            buffer.Clear();

            var temp = GetTempTexture();
            buffer.SetRenderTarget(temp);//set to RT for drawmesh
            buffer.ClearRenderTarget(true, true, new UnityEngine.Color(0, 0, 0, 0));

            BiltMat.mainTexture = background;
            buffer.DrawMesh(ConstructionMesh(), UnityEngine.Matrix4x4.identity, BiltMat, 0);

            // LoadOrtho maps 0..1 onto the full viewport set here, so the mesh's normalized tile
            // positions cover the grid texture.
            UnityEngine.GL.Viewport(new UnityEngine.Rect(0, 0, temp.width, temp.height));
            UnityEngine.GL.PushMatrix();
            UnityEngine.GL.LoadOrtho();
            UnityEngine.Graphics.ExecuteCommandBuffer(buffer);
            UnityEngine.GL.End();
            UnityEngine.GL.PopMatrix();
        }

        private UnityEngine.Mesh ConstructionMesh()
        {
            float width = 1f / tileX;
            float height = 1f / tileY;

            int cnt = objs.Count;
            int total = cnt * 4;
            if (posCahce == null || posCahce.Length < total)
            {
                posCahce = new UnityEngine.Vector3[total];
                colorCahce = new UnityEngine.Color[total];
                indexCahce = new int[total];
                uvCahce = new UnityEngine.Vector2[total];
            }

            int drawnCount = 0;
            foreach (var pair in objs)
            {
                var image = displays[pair.Key];
                if (image == null || pair.Value == null || !pair.Value.activeSelf) continue;

                int x = drawnCount % tileX;
                int y = drawnCount / tileX;

                var newRect = new UnityEngine.Rect(x * width, y * height, width, height);
                // Where the display sits inside this component, as 0..1 fractions; used as UVs so
                // each tile copies the part of the background lying behind its display.
                var oldRect = GetRect(this.rectTransform, image.rectTransform);
                var oldPos = new UnityEngine.Vector4(oldRect.x, oldRect.y, oldRect.x + oldRect.width, oldRect.y + oldRect.height);
                var newPos = new UnityEngine.Vector4(newRect.x, newRect.y, newRect.x + newRect.width, newRect.y + newRect.height);

                FillMesh(oldPos, newPos, drawnCount * 4);
                drawnCount++;
            }
            // Vertices left over from a larger earlier count are zeroed with index 0, collapsing
            // them into degenerate quads that draw nothing.
            for (int i = drawnCount*4; i < posCahce.Length; i++)
            {
                posCahce[i] = UnityEngine.Vector3.zero;
                colorCahce[i] = UnityEngine.Color.white;
                uvCahce[i] = UnityEngine.Vector2.zero;
                indexCahce[i] = 0;
            }

            if (mesh == null)
            {
                mesh = new UnityEngine.Mesh();
            }
            mesh.Clear();
            mesh.vertices = posCahce;
            mesh.colors = colorCahce;
            mesh.uv = uvCahce;
            // Quads topology reads four indices per quad; each vertex indexes itself.
            mesh.SetIndices(indexCahce, UnityEngine.MeshTopology.Quads, 0);
            return mesh;
        }

        /// <summary>
        /// The first argument is the UV rect and the second the position rect, both as (xMin, yMin,
        /// xMax, yMax). Four vertices are written from offset in the order bottom-left, top-left,
        /// top-right, bottom-right.
        /// </summary>
        private void FillMesh(UnityEngine.Vector4 uv, UnityEngine.Vector4 pos, int offset)
        {
            uvCahce[offset] = new UnityEngine.Vector2(uv.x, uv.y);
            posCahce[offset] = new UnityEngine.Vector3(pos.x, pos.y, 0);
            colorCahce[offset] = UnityEngine.Color.white;
            indexCahce[offset] = (offset);
            offset++;

            uvCahce[offset] = new UnityEngine.Vector2(uv.x, uv.w);
            posCahce[offset] = new UnityEngine.Vector3(pos.x, pos.w, 0);
            colorCahce[offset] = UnityEngine.Color.white;
            indexCahce[offset] = (offset);
            offset++;

            uvCahce[offset] = new UnityEngine.Vector2(uv.z, uv.w);
            posCahce[offset] = new UnityEngine.Vector3(pos.z, pos.w, 0);
            colorCahce[offset] = UnityEngine.Color.white;
            indexCahce[offset] = (offset);
            offset++;

            uvCahce[offset] = new UnityEngine.Vector2(uv.z, uv.y);
            posCahce[offset] = new UnityEngine.Vector3(pos.z, pos.y, 0);
            colorCahce[offset] = UnityEngine.Color.white;
            indexCahce[offset] = (offset);
        }

        /// <summary>
        /// World corners 0 and 2 are bottom-left and top-right. A parent spanning x 0..100 and a
        /// child spanning 25..75 give x 0.25 and width 0.5.
        /// </summary>
        private UnityEngine.Rect GetRect(UnityEngine.RectTransform parent, UnityEngine.RectTransform child)
        {
            parent.GetWorldCorners(tempVec);
            var leftbottom = tempVec[0];

            var parentSize = tempVec[2] - tempVec[0];

            child.GetWorldCorners(tempVec);
            var childPos = tempVec[0];

            var childSize = tempVec[2] - tempVec[0];
            UnityEngine.Rect newRect = new UnityEngine.Rect();
            UnityEngine.Vector2 offset = childPos - leftbottom;
            newRect.x = offset.x / parentSize.x;
            newRect.y = offset.y / parentSize.y;
            newRect.width = childSize.x / parentSize.x;
            newRect.height = childSize.y / parentSize.y;
            return newRect;
        }

        /// <summary>
        /// The grid texture is kept across passes and reallocated, with a 24-bit depth buffer, only
        /// when the truncated grid size changes, so DrawBackground and RenderModel get the same
        /// texture within one pass.
        /// </summary>
        private UnityEngine.RenderTexture GetTempTexture()
        {
            int width = (int)gridSize.x;
            int height = (int)gridSize.y;
            if (gridTex == null)
            {
                gridTex = UnityEngine.RenderTexture.GetTemporary(width, height, 24);
            }
            else if (gridTex.width != width || gridTex.height != height)
            {
                ReleaseTempTexture();
                gridTex = UnityEngine.RenderTexture.GetTemporary(width, height, 24);
            }
            return gridTex;
        }

        private void ReleaseTempTexture()
        {
            if (gridTex)
            {
                UnityEngine.RenderTexture.ReleaseTemporary(gridTex);
                gridTex = null;
            }
        }
        #endregion

    }
}

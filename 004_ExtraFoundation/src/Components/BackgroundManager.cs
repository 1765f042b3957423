/*
 * Draws a shared, ordered set of IRenderElement objects into a given RenderTexture on request.
 * Elements register with AddElement and leave with RemoveElement. Render sorts them by Index when
 * flagged, or when their indices no longer match the cached ones. It then records a transparent
 * clear plus each element's SetRenderData into one reused command buffer. It runs that buffer at
 * once under the camera's view, with a projection narrowed to a viewport sub-rectangle; Instance
 * creates the singleton on first access.
 */
#region Using Statement

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

#endregion

namespace ExtraFoundation.Components
{
    //渲染管理器
    public class BackgroundManager
    {
        private CommandBuffer renderCmd;

        private static BackgroundManager instance;

        public static BackgroundManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BackgroundManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// AddElement refuses duplicates, so each element appears once.
        /// </summary>
        private List<IRenderElement> elements = new List<IRenderElement>();

        private bool isNeedSort = false;

        /// <summary>
        /// The Index of every element as of the last sort, in list order.
        /// </summary>
        private List<int> depthCache = new List<int>();

        private BackgroundManager()
        {
        }

        #region public

        //添加元素
        public void AddElement(IRenderElement element)
        {
            if (!elements.Contains(element))
            {
                elements.Add(element);
                isNeedSort = true;
            }
        }

        public void RemoveElement(IRenderElement element)
        {
            if (elements.Contains(element))
            {
                elements.Remove(element);
            }
        }

        /// <summary>
        /// The full viewport (0, 0, 1, 1) yields an identity TSMatrix, so the whole camera view
        /// fills the texture.
        /// </summary>
        public bool Render(RenderTexture tex, Camera camera)
        {
            Vector4 clipRegionPoint = new Vector4(0, 0, 1, 1);
            return Render(tex, camera, clipRegionPoint);
        }

        public bool Render(RenderTexture tex, Camera camera, Vector4 clipRegionPoint)
        {
            // Returns false without drawing when nothing is registered, and true after drawing;
            // AutoUIRenderTexture uses this to pick its camera clear flags.
            if (elements.Count == 0 || camera == null || tex == null)
            {
                return false;
            }

            PreRender();

            UpdateRender(tex);

            UpdataRenderTexture(tex, camera, clipRegionPoint);

            return true;
        }

        public void SetSortDirty()
        {
            isNeedSort = true;
        }

        #endregion

        #region private

        private void UpdateRender(RenderTexture target)
        {
            CommandBuffer cmd = BaseCmd;
            // The buffer is cleared and refilled on each call, so elements record their commands
            // anew for every render.
            cmd.Clear();
            cmd.SetRenderTarget(target);
            cmd.ClearRenderTarget(true, true, new Color(0, 0, 0, 0));

            for (int i = 0; i < elements.Count; i++)
            {
                elements[i].SetRenderData(cmd);
            }
        }

        private void UpdataRenderTexture(RenderTexture target, Camera camera, Vector4 clipRegionPoint)
        {
            // Push and pop keep the caller's GL matrices intact around the immediate execution.
            GL.PushMatrix();
            GL.LoadProjectionMatrix(TSMatrix(clipRegionPoint) * camera.projectionMatrix);
            GL.modelview = camera.worldToCameraMatrix;
            GL.Viewport(new Rect(0, 0, target.width, target.height));
            Graphics.ExecuteCommandBuffer(BaseCmd);
            GL.PopMatrix();
        }

        private CommandBuffer BaseCmd
        {
            get
            {
                if (renderCmd == null)
                {
                    renderCmd = new CommandBuffer();
                }

                return renderCmd;
            }
        }

        private void PreRender()
        {
            // Removal does not set isNeedSort; ElementChange catches it through a count mismatch.
            // For example, cached [1, 3] and an element whose Index becomes 0 no longer match, so
            // the list is sorted again.
            if (isNeedSort || ElementChange())
            {
                isNeedSort = false;
                elements.Sort(Compare);

                depthCache.Clear();
                for (int i = 0, c = elements.Count; i < c; i++)
                {
                    depthCache.Add(elements[i].Index);
                }
            }
        }

        private bool ElementChange()
        {
            if (depthCache.Count != elements.Count)
                return true;
            for (int i = 0, c = elements.Count; i < c; i++)
            {
                if (depthCache[i] != elements[i].Index)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps the clip region onto the whole of clip space. Region (0.25, 0.25, 0.75, 0.75)
        /// becomes (-0.5, -0.5, 0.5, 0.5), so the scale is 2 / 1 = 2 and the offset -(1 + -0.5 * 2)
        /// = 0. That stretches clip space -0.5..0.5 to -1..1.
        /// </summary>
        private Matrix4x4 TSMatrix(Vector4 clipRegionPoint)
        {
            //-- Scale = (2 / (r - l), 2 / (t - b), 1)
            //-- Offset = (-1 - 2x, -1 - 2y, 0)
            clipRegionPoint = clipRegionPoint * 2 - Vector4.one;
            float left = clipRegionPoint.x;
            float bottom = clipRegionPoint.y;
            float right = clipRegionPoint.z;
            float top = clipRegionPoint.w;

            float offL = right - left;
            float offT = top - bottom;

            float sclX = 2 / offL;
            float scly = 2 / offT;
            float posX = -(1 + left * sclX);
            float posy = -(1 + bottom * scly);

            return Matrix4x4.TRS(new Vector3(posX, posy, 0), Quaternion.identity,
                new Vector3(sclX, scly, 1));
        }

        #endregion

        #region CompareElement

        /// <summary>
        /// Sorts ascending by Index, so a lower Index is recorded, and drawn, first.
        /// </summary>
        public int Compare(IRenderElement a, IRenderElement b)
        {
            return a.Index.CompareTo(b.Index);
        }

        #endregion
    }
}

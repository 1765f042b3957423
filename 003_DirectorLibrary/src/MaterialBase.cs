/*
 * Base for clips that change a Renderer's values through a MaterialPropertyBlock rather than its
 * materials. Caching snapshots the renderer's existing block. Each stay reads the current block
 * into a working copy, then derived classes call the Modify methods and ApplyModify to write it
 * back. A derived OnStay must call base first, or its changes are overwritten by the read.
 * Restoring reapplies the snapshot, or clears the block when stopping or when the snapshot is
 * empty.
 */
using Director;
using UnityEngine;
using CoreFoundation.Variables;
using UnityEngine.Rendering;

namespace DirectorLibrary
{
    /// <summary>
    /// 用于 SetPropertyBlock 修改属性，这需要 Shader 有一 PerRendererData 块
    /// 如果运行时修改共享材质，建议使用材质实例修改相关属性
    /// </summary>
    [AddComponentMenu("")]
    public abstract class MaterialBase : DirectorClip
    {
        [SerializeField]
        [HideInInspector]
        private string baseOnShaderName = string.Empty;

        private Renderer rendererCache = null;

        private MaterialPropertyBlock lastPropertyBlock = null;
        
        private MaterialPropertyBlock propertyBlockCache = null;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Both blocks must exist before caching or stay touches them, so initialize has to run
            // first.
            lastPropertyBlock = new MaterialPropertyBlock();
            propertyBlockCache = new MaterialPropertyBlock();
        }

        protected override void OnRefresh()
        {
            rendererCache = GetRenderer();
            base.OnRefresh();
        }

        protected override void OnCaching()
        {
            base.OnCaching();

            Renderer rend = GetRenderer();
            if (rend != null)
            {
                rend.GetPropertyBlock(lastPropertyBlock);
            }
        }

        protected override void OnRestoring()
        {
            base.OnRestoring();

            Renderer rend = GetRenderer();
            if (rend != null)
            {
                // Clearing with null removes every override, so values set during play do not
                // outlive a stop.
                if (InStopping || lastPropertyBlock.isEmpty)
                {
                    rend.SetPropertyBlock(null);
                }
                else
                {
                    rend.SetPropertyBlock(lastPropertyBlock);
                }
            }
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);

            Renderer rend = GetRenderer();
            if (rend != null)
            {
                // Reading fresh each stay means modifications land on top of whatever else has set
                // on the renderer this frame.
                rend.GetPropertyBlock(propertyBlockCache);
            }
        }

        protected void ApplyModify()
        {
            Renderer rend = GetRenderer();
            if (rend != null)
            {
                // Writes the whole working block, replacing the renderer's block entirely.
                rend.SetPropertyBlock(propertyBlockCache);
            }
        }

        protected virtual void ModifyFloat(string name, float value)
        {
            propertyBlockCache.SetFloat(name, value);
        }

        protected virtual void ModifyVector(string name, Vector4 value)
        {
            propertyBlockCache.SetVector(name, value);
        }

        /// <summary>
        /// Set as a color, so the engine converts it to the project's color space.
        /// </summary>
        protected virtual void ModifyColor(string name, Vector4 value)
        {
            propertyBlockCache.SetColor(name, value);
        }

        protected virtual void ModifyTexture(string name, Texture value)
        {
            propertyBlockCache.SetTexture(name, value);
        }

        protected Renderer GetRenderer()
        {
            // When optimized, the renderer cached by OnRefresh is reused; during a refresh, or
            // when not optimized, it is looked up again.
            if(Optimized && !InRefreshing)
            {
                return rendererCache;
            }

            if (Target == null)
                return null;

            return Target.GetComponent<Renderer>();
        }
    }
}

/*
 * Base class for image effects driven from inside the assembly. Each internal Do or Check method
 * forwards straight to a protected virtual hook, so subclasses override only the hooks they need
 * and outside callers cannot run them directly. Only OnRenderImage is abstract. Every other hook
 * is empty by default, and IsValid returns true. The class keeps no state beyond its name,
 * priority and enabled flag.
 */
using UnityEngine;

namespace CoreFoundation.Managers
{
    // 图像效果基类
    public abstract class ImageEffect
    {
        public string Name { get; set; }        // 名称
        public int Priority { get; set; }       // 优先级
        public bool IsEnabled { get; set; }     // 启用状态

        /// <summary>
        /// Defaults are Name as the concrete subclass's type name (a subclass MyEffect gets
        /// "MyEffect"), Priority -1, and enabled.
        /// </summary>
        public ImageEffect()
        {
            Name = GetType().Name;
            Priority = -1;
            IsEnabled = true;
        }

        public virtual void Refresh(int key, float value)
        {
        }

        public virtual void Commond(params object[] args)
        {
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnShutdown()
        {
        }

        // 有效性检查
        protected virtual bool IsValid()
        {
            return true;
        }

        protected virtual void OnUpdating()
        {
        }

        protected virtual void OnPreCull()
        {
        }

        protected virtual void OnPreRender()
        {
        }

        protected virtual void OnPostRender()
        {
        }

        /// <summary>
        /// The one hook a subclass must implement; it gets the source and destination textures
        /// exactly as DoRenderImage receives them.
        /// </summary>
        protected abstract void OnRenderImage(RenderTexture src, RenderTexture dst);   // 渲染

        internal void DoInitialize()
        {
            OnInitialize();
        }

        internal void DoShutdown()
        {
            OnShutdown();
        }

        internal bool CheckIsValid()
        {
            return IsValid();
        }

        internal void DoUpdating()
        {
            OnUpdating();
        }

        internal void DoPreCull()
        {
            OnPreCull();
        }

        internal void DoPreRender()
        {
            OnPreRender();
        }

        internal void DoPostRender()
        {
            OnPostRender();
        }

        internal void DoRenderImage(RenderTexture src, RenderTexture dst)
        {
            OnRenderImage(src, dst);
        }
    }
}

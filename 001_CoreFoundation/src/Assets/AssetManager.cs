/*
 * Exposes a static facade that forwards every load, unload, scene and refresh call to the single
 * AssetLoader set through SetLoader. SetLoader must run before Prepare, Initialize or any load,
 * because those members use the loader without a null check. Only Shutdown, ReStart and Update
 * tolerate a missing loader. Prepare and Initialize forward the loader's enumerator steps so the
 * caller can run them as coroutines. After Shutdown the loader is cleared, and SetLoader has to be
 * called again before further use.
 */
using System;
using System.Collections;
using CoreFoundation.Helpers;
using UnityEngine;

namespace CoreFoundation.Assets
{
    /// <summary>
    ///   <para>资产管理器，提供资产异步加载功能。</para>
    ///   <para>它是一个独立的组件可以单独使用, 没有任何依赖。如果你需要一个<see cref="Behaviour"/>行为， 建议基于此类进行重新包装。</para>
    /// </summary>
    public static class AssetManager
    {
        #region 基本功能

        /// <summary>资产管理器帧更新前(支持监听此事件进行手动更新)。</summary>
        internal static event Action Updating = null;

        /// <summary>获取无效的资产ID。</summary>
        public static int InvaildId
        {
            get
            {
                // A fixed -1 is returned as the invalid id.
                return -1;
            }
        }

        /// <summary>最大资产加载并发数量。</summary>
        public static int LoadConcurrency { get; internal set; }

        /// <summary> 资产加载辅助器。</summary>
        public static AssetLoader Loader
        {
            get
            {
                return loader;
            }
        }

        /// <summary>获取资产ID。</summary>
        public static int AssetId(string name)
        {
            // Ids are the path hash of the name, so equal paths share one id. The default loader's
            // unload looks up its cache with this same id.
            return IOHelper.PathHashCode(name);
        }

        /// <summary>加载资产。</summary>
        public static UnityEngine.Object Load(string name)
        {
            // Passes a null type, which the default loader treats as UnityEngine.Object.
            return loader.Load(name, null);
        }
        /// <summary>加载资产。</summary>
        public static UnityEngine.Object Load(string name, Type type)
        {
            return loader.Load(name, type);
        }

        /// <summary>异步加载资产。</summary>
        public static AssetHandle LoadAsync(string name)
        {
            return loader.LoadAsync(name, null);
        }
        /// <summary>异步加载资产。</summary>
        public static AssetHandle LoadAsync<T>(string name) where T : UnityEngine.Object
        {
            return loader.LoadAsync(name, typeof(T));
        }
        /// <summary>异步加载资产。</summary>
        public static AssetHandle LoadAsync(string name, Type type)
        {
            return loader.LoadAsync(name, type);
        }

        /// <summary>卸载资产。</summary>
        public static bool Unload(string name)
        {
            return loader.Unload(name);
        }

        /// <summary>异步执行卸载 当前资产管理器内部尚未被卸载的资产。</summary>
        /// <param name="deepMode">是否深度回收内存。</param>
        public static YieldHandle RefreshAsync(bool deepMode)
        {
            return loader.Refresh(deepMode);
        }

        /// <summary>
        /// Replaces the current loader without shutting down the previous one.
        /// </summary>
        internal static void SetLoader(AssetLoader assetLoader)
        {
            loader = assetLoader;
        }
        internal static IEnumerator Prepare()
        {
            var iter = loader.Prepare();
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }
        }
        /// <summary> 初始化资产管理器。</summary>
        internal static IEnumerator Initialize()
        {
            var iter = loader.Initialize();
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }
        }

        /// <summary>关闭并清理资产管理器。</summary>
        internal static void Shutdown()
        {
            if (loader == null)
                return;

            // The loader shuts down before the reference is dropped, so its cleanup still runs.
            loader.Shutdown();
            loader = null;
        }

        /// <summary>重新启动资产管理器。</summary>
        public static void ReStart()
        {
            if (loader == null)
                return;
            loader.ReStart();
        }

        /// <summary>
        /// 每帧轮询
        /// </summary>
        internal static void Update()
        {
            if (loader != null)
            {
                // Wraps the loader tick in a profiler sample so the time it takes appears under
                // its own label.
                Profiler.BeginSample("AssetLoader.Update");
                loader.Update();
                Profiler.EndSample();
            }

            // Raised after the loader tick, and raised even when no loader is set.
            if (Updating != null)
            {
                Updating();
            }
        }
        internal static bool LoadScene(string name)
        {
            return loader.LoadScene(name);
        }
        internal static bool UnloadScene(string name)
        {
            return loader.UnloadScene(name);
        }
        internal static YieldHandle LoadSceneAsync(string name)
        {
            return loader.LoadSceneAsync(name);
        }
        internal static YieldHandle UnloadSceneAsync(string name)
        {
            return loader.UnloadSceneAsync(name);
        }
        #endregion
        #region Loading
        static AssetLoader loader = null;

        #endregion
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFoundation.Assets
{
    /// <summary>
    ///   <para>资产加载器基类，由PlatformSetting按类名创建。</para>
    ///   <para>加载到的资产按资产ID缓存，再次加载时直接返回；子类只实现真正的加载与卸载。</para>
    /// </summary>
    public abstract class AssetLoader
    {
        private Dictionary<int, UnityEngine.Object> assetCache = new Dictionary<int, UnityEngine.Object>();

        public UnityEngine.Object Load(string name)
        {
            return Load(name, null);
        }

        /// <summary>
        /// A cached asset of the type is returned at once; otherwise LoadImpl loads it and a
        /// non-null result is cached.
        /// </summary>
        public UnityEngine.Object Load(string name, Type type)
        {
            int assetId = AssetManager.AssetId(name);
            UnityEngine.Object asset = GetCacheAsset(assetId, type);
            if (asset != null)
            {
                return asset;
            }

            asset = LoadImpl(name, type);
            if (asset != null)
            {
                assetCache[assetId] = asset;
            }

            return asset;
        }

        /// <summary>
        /// Loads on a coroutine. The handle completes on a later frame even for a cached asset, so
        /// listeners can always be added to the handle returned.
        /// </summary>
        public AssetHandle LoadAsync(string name, Type type)
        {
            AssetHandle handle = new AssetHandle(name, type);
            handle.Listen<AssetHandle>(OnAssetLoaded);

            UnityEngine.Object asset = GetCacheAsset(AssetManager.AssetId(name), type);
            return Depend(handle, asset != null
                ? StartCoroutine(CompleteNextFrame, new KeyValuePair<YieldHandle, UnityEngine.Object>(handle, asset))
                : StartCoroutine(LoadAsyncImpl, handle));
        }

        /// <summary>
        /// Lets the loader unload the asset, then drops it from the cache; true if it was cached.
        /// </summary>
        public bool Unload(string name)
        {
            int assetId = AssetManager.AssetId(name);
            bool cached = assetCache.ContainsKey(assetId);
            UnloadImpl(name);
            assetCache.Remove(assetId);
            return cached;
        }

        /// <summary>
        /// 异步卸载未使用的资产；deepMode时同时清空缓存并回收托管内存
        /// </summary>
        public YieldHandle Refresh(bool deepMode)
        {
            DefaultHandle handle = new DefaultHandle();
            StartCoroutine(RefreshAsyncWrapper, new KeyValuePair<YieldHandle, bool>(handle, deepMode));
            return handle;
        }

        public YieldHandle LoadSceneAsync(string name)
        {
            AssetSceneHandle handle = new AssetSceneHandle(name);
            return Depend(handle, StartCoroutine(LoadSceneAsyncImpl, handle));
        }

        public YieldHandle UnloadSceneAsync(string name)
        {
            AssetSceneHandle handle = new AssetSceneHandle(name);
            return Depend(handle, StartCoroutine(UnloadSceneAsyncImpl, handle));
        }

        public virtual IEnumerator Prepare()
        {
            yield break;
        }

        public virtual IEnumerator Initialize()
        {
            yield break;
        }

        public virtual void Update()
        {
        }

        /// <summary>
        /// 关闭时清空资产缓存
        /// </summary>
        public virtual void Shutdown()
        {
            assetCache.Clear();
        }

        public virtual void ReStart()
        {
        }

        public abstract bool LoadScene(string name);

        public abstract bool UnloadScene(string name);

        protected abstract UnityEngine.Object LoadImpl(string name, Type type);

        /// <summary>
        /// Must complete the handle with the asset (or with nothing on failure).
        /// </summary>
        protected abstract IEnumerator LoadAsyncImpl(AssetHandle context);

        protected abstract void UnloadImpl(string name);

        protected abstract IEnumerator LoadSceneAsyncImpl(AssetSceneHandle context);

        protected abstract IEnumerator UnloadSceneAsyncImpl(AssetSceneHandle context);

        /// <summary>
        /// Drops cached assets that were destroyed (every cached asset in deep mode), then waits
        /// for the engine to unload unused assets.
        /// </summary>
        protected virtual IEnumerator RefreshAsyncImpl(YieldHandle handle, bool deepMode)
        {
            List<int> assetIds = new List<int>(assetCache.Keys);
            for (int i = 0; i < assetIds.Count; i++)
            {
                if (deepMode || assetCache[assetIds[i]] == null)
                {
                    assetCache.Remove(assetIds[i]);
                }
            }

            yield return Resources.UnloadUnusedAssets();

            if (deepMode)
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// The cached asset with the id, or null.
        /// </summary>
        protected UnityEngine.Object GetCacheAsset(int assetId)
        {
            UnityEngine.Object asset = null;
            assetCache.TryGetValue(assetId, out asset);
            return asset;
        }

        /// <summary>
        /// Runs the routine on the App's coroutine runner, which stops it at the first
        /// CoroutineState it yields.
        /// </summary>
        protected Coroutine StartCoroutine<T>(Func<T, IEnumerator> callback, T arg)
        {
            return App.StartCoroutine(callback, arg);
        }

        private UnityEngine.Object GetCacheAsset(int assetId, Type type)
        {
            UnityEngine.Object asset = GetCacheAsset(assetId);
            return asset != null && (type == null || type.IsInstanceOfType(asset)) ? asset : null;
        }

        /// <summary>
        /// Makes the handle wait for the coroutine that completes it, unless it has completed already.
        /// </summary>
        private static T Depend<T>(T handle, Coroutine coroutine) where T : YieldHandle
        {
            if (coroutine != null && !handle.IsCompleted)
            {
                handle.Depend(coroutine);
            }

            return handle;
        }

        private void OnAssetLoaded(AssetHandle handle)
        {
            if (handle.Asset != null)
            {
                assetCache[AssetManager.AssetId(handle.Name)] = handle.Asset;
            }
        }

        private static IEnumerator CompleteNextFrame(KeyValuePair<YieldHandle, UnityEngine.Object> context)
        {
            yield return null;
            context.Key.Complete(context.Value);
        }

        private IEnumerator RefreshAsyncWrapper(KeyValuePair<YieldHandle, bool> context)
        {
            var iter = RefreshAsyncImpl(context.Key, context.Value);
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }

            context.Key.Complete();
        }
    }
}

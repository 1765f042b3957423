/*
 * Loads assets from Unity's Resources folders and scenes through SceneManager, as the default
 * AssetLoader. Initialize caches every shader already in memory and warms up every
 * ShaderVariantCollection, then runs the base initialization and forwards its yields. Sync and
 * async loads strip the extension and try Resources first, falling back to the ExtendLoader
 * callback when one is set. Scenes are always loaded additively and addressed by the name
 * GetFileNameWithoutExt returns. RefreshAsyncImpl wraps the base refresh and logs how long it
 * took.
 */
using CoreFoundation.Helpers;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CoreFoundation.Assets
{
    [DisplayName("Default Loader")]
    public class AssetDefaultLoader : AssetLoader
    {
        /// <summary>
        /// Raised with the full handle name before each async load; synchronous loads do not raise
        /// it.
        /// </summary>
        public static event Action<string> LoadImplEvent = null;

        /// <summary>
        /// Fallback consulted only when Resources returns null; if it also returns null, the
        /// failure is logged.
        /// </summary>
        public static ExtendLoaderCallback ExtendLoader { get; set; }

        public override IEnumerator Initialize()
        {
            // FindObjectsOfTypeAll also returns loaded objects that are not in any scene, so
            // shaders from already-loaded assets are cached too.
            var shaders = Resources.FindObjectsOfTypeAll<Shader>();
            Shaders.Cache(shaders);

            var variants = Resources.FindObjectsOfTypeAll<ShaderVariantCollection>();
            for (int i = 0; i < variants.Length; i++)
            {
                variants[i].WarmUp();
            }

            // The base initialization runs only after shader warm-up, and its steps are yielded
            // one at a time so the caller drives them.
            var iter = base.Initialize();
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }
        }

        public override bool LoadScene(string name)
        {
            // Two paths that give the same scene name refer to the same scene.
            string sceneName = IOHelper.GetFileNameWithoutExt(name);
            SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
            // The result reports whether a scene with that name is registered right after the load
            // call.
            return SceneManager.GetSceneByName(sceneName).IsValid();
        }

        public override bool UnloadScene(string name)
        {
            string sceneName = IOHelper.GetFileNameWithoutExt(name);
            Scene scene = SceneManager.GetSceneByName(sceneName);
            // Returns false when no scene of that name exists; otherwise the async unload is
            // started and true is returned without waiting for it.
            if (scene.IsValid() == false)
                return false;

            SceneManager.UnloadSceneAsync(scene);
            return true;
        }

        protected override UnityEngine.Object LoadImpl(string name, Type type)
        {
            // A null type means any UnityEngine.Object.
            type = type ?? typeof(UnityEngine.Object);

            // Resources paths take no extension, so it is stripped here, as for async loads.
            UnityEngine.Object obj = Resources.Load(IOHelper.GetPathWithoutExt(name), type);
            if (obj == null && ExtendLoader != null)
            {
                obj = ExtendLoader(name, type);
            }
            if (obj == null)
            {
                // The failure is logged, but null is still returned to the caller.
                Log.Error("Load asset failed: " + name);
            }

            return obj;
        }

        protected override IEnumerator LoadAsyncImpl(AssetHandle context)
        {
            Type type = context.Type ?? typeof(UnityEngine.Object);

            // The event receives the name before the extension is stripped.
            if (LoadImplEvent != null)
                LoadImplEvent(context.Name);
            string assetName = IOHelper.GetPathWithoutExt(context.Name);

            ResourceRequest request = Resources.LoadAsync(assetName, type);
            UnityEngine.Object asset;

            // A pending request is registered as a dependency and awaited, and ExtendLoader is not
            // consulted on that path. A request that is already done uses the fallback and yields
            // once, so completion still comes one step later.
            if (request.isDone == false)
            {
                context.Depend(new AsyncOperationHandle(request));
                yield return request;
                asset = request.asset;
            }
            else
            {
                asset = request.asset;
                if (asset == null && ExtendLoader != null)
                {
                    asset = ExtendLoader(context.Name, type);
                }
                yield return null;
            }

            if (asset == null)
            {
                Log.Error("Load asset failed: " + context.Name);
            }

            // Complete is called on both outcomes, so a failed load completes the handle with a
            // null asset.
            context.Complete(asset);
        }

        protected override void UnloadImpl(string name)
        {
            // The id is derived the same way as AssetManager.AssetId, so it matches the key used
            // for the cache.
            int assetId = AssetManager.AssetId(name);
            UnityEngine.Object cachedAsset = base.GetCacheAsset(assetId);
            if (cachedAsset != null)
            {
                // Resources.UnloadAsset does not accept GameObjects, so cached prefabs are skipped
                // here.
                if (!(cachedAsset is GameObject))
                {
                    Resources.UnloadAsset(cachedAsset);
                }
            }
        }

        protected override IEnumerator LoadSceneAsyncImpl(AssetSceneHandle context)
        {
            string sceneName = IOHelper.GetFileNameWithoutExt(context.Name);
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            context.Depend(new AsyncOperationHandle(operation));
            yield return operation;
            context.Complete();
        }

        protected override IEnumerator UnloadSceneAsyncImpl(AssetSceneHandle context)
        {
            string sceneName = IOHelper.GetFileNameWithoutExt(context.Name);
            Scene scene = SceneManager.GetSceneByName(sceneName);
            // When the scene is not found, the method yields once and still completes the handle.
            if (scene.IsValid())
            {
                AsyncOperation operation = SceneManager.UnloadSceneAsync(sceneName);
                context.Depend(new AsyncOperationHandle(operation));
                yield return operation;
            }
            else
            {
                yield return null;
            }
            context.Complete();
        }

        protected override IEnumerator RefreshAsyncImpl(YieldHandle handle, bool deepMode)
        {
            // realtimeSinceStartup ignores timeScale, so the measured time is wall-clock time.
            float beginTime = Time.realtimeSinceStartup;
            var iter = base.RefreshAsyncImpl(handle, deepMode);
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }

            float usedTime = Time.realtimeSinceStartup - beginTime;
            string valueFormatStr = "<color=#FFA500>{0}</color>";
            Log.InfoFormat("<color=#7FFFD4>[GCAsset]:</color> Mode={0} Time={1}ms"
                , string.Format(valueFormatStr, deepMode ? "Deep" : "Normal")
                , string.Format(valueFormatStr, (usedTime * 1000f).ToString("#.##"))
                );
        }
    }
}

/*
 * Defines how a BundleLoader unloads bundles, and an automatic policy that frees a bundle once
 * none of its loaded assets are alive. AutoUnloadStrategy records every loaded bundle and holds
 * weak references to the assets taken from it, grouped by asset id. UnloadUnused drops dead
 * references and asks Loader whether an empty bundle may go before unloading it. Scene bundles,
 * which have no asset objects to track, are only released after UnloadAsset marks them for forced
 * unload.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CoreFoundation.Assets.Bundle
{
    /// <summary>
    /// Callbacks a BundleLoader uses to report loads and request unloads; Loader must be set before
    /// a strategy calls back into it.
    /// </summary>
    public abstract class BundleUnloadStrategy
    {
        public BundleLoader Loader = null;

        public abstract void OnBundleLoaded(int bundleId, AssetBundle bundle);
        public abstract void OnAssetLoaded(int bundleId, int assetId, params Object[] assets);

        public abstract void UnloadAsset(int bundleId, int assetId);

        public abstract void UnloadUnused();

        public abstract void UnloadAll();
    }
    /// <summary>
    /// 自动卸载bundle策略
    /// </summary>
    public class AutoUnloadStrategy : BundleUnloadStrategy
    {
        private class BundleCacheData
        {
            public AssetBundle bundle = null;
            /// <summary>
            /// Set by UnloadAsset on scene bundles so UnloadUnused may release them; a new asset
            /// load clears it again.
            /// </summary>
            public bool forceUnload = false;

            /// <summary>
            /// Asset id to weak references of the objects loaded for it; weak references let the
            /// garbage collector free assets, and UnloadUnused detects that.
            /// </summary>
            public Dictionary<int, List<System.WeakReference>> assetDict =
                new Dictionary<int, List<System.WeakReference>>();

            public BundleCacheData(AssetBundle bundle)
            {
                this.bundle = bundle;
            }
        }

        /// <summary>
        /// One entry per loaded bundle id, added by OnBundleLoaded and removed only on unload.
        /// </summary>
        private Dictionary<int, BundleCacheData> bundleDataDict = new Dictionary<int, BundleCacheData>();

        /// <summary>
        /// Walks bundles and asset lists by index over live collections, stepping the index back
        /// after each removal so the entry now at that position is not skipped.
        /// </summary>
        public override void UnloadUnused()
        {
            var keys = bundleDataDict.Keys;
            for (int i = 0; i < keys.Count; ++i)
            {
                var bundleId = keys.ElementAt(i);
                var bundleData = bundleDataDict[bundleId];
                // Scene bundles are kept unless UnloadAsset has flagged them for forced unload.
                if (bundleData.bundle.isStreamedSceneAssetBundle && bundleData.forceUnload == false)
                    continue;

                var assetIds = bundleData.assetDict.Keys;
                for (int j = 0; j < assetIds.Count; ++j)
                {
                    var assetId = assetIds.ElementAt(j);
                    var assetList = bundleData.assetDict[assetId];
                    for (int k = 0; k < assetList.Count; ++k)
                    {
                        System.WeakReference assetRef = assetList[k];
                        // A reference counts as dead when its target was collected.
                        if (!assetRef.IsAlive || assetRef.Target == null)
                        {
                            assetList.RemoveAt(k--);
                        }
                    }

                    if (assetList.Count == 0)
                    {
                        bundleData.assetDict.Remove(assetId);
                        --j;
                    }
                }

                // A bundle with no live assets is unloaded only if the loader agrees; otherwise it
                // is checked again on the next call.
                if (bundleData.assetDict.Count == 0)
                {
                    if (Loader.RequestUnloadBundle(bundleId))
                    {
                        // Unload(false) frees the bundle but leaves any objects already loaded
                        // from it.
                        bundleData.bundle.Unload(false);
                        bundleDataDict.Remove(bundleId);
                        --i;
                    }
                }
            }
        }

        /// <summary>
        /// Destroys every tracked object for one asset; for scene bundles it instead clears
        /// tracking and forces release on the next UnloadUnused.
        /// </summary>
        public override void UnloadAsset(int bundleId, int assetId)
        {
            BundleCacheData bundleData = null;
            if (!bundleDataDict.TryGetValue(bundleId, out bundleData))
                return;

            if (bundleData.bundle.isStreamedSceneAssetBundle)
            {
                bundleData.assetDict.Clear();
                bundleData.forceUnload = true;
                return;
            }

            List<System.WeakReference> assetList = null;
            bundleData.assetDict.TryGetValue(assetId, out assetList);
            if (assetList == null)
                return;

            for (int k = 0; k < assetList.Count; ++k)
            {
                var assetRef = assetList[k];
                var asset = assetRef.Target as UnityEngine.Object;
                // allowDestroyingAssets is true, so objects loaded from the bundle can be
                // destroyed.
                if (asset != null)
                    UnityEngine.Object.DestroyImmediate(asset, true);
            }

            bundleData.assetDict.Remove(assetId);
        }

        /// <summary>
        /// Unload(true) also destroys every object loaded from each bundle; all tracking is then
        /// dropped.
        /// </summary>
        public override void UnloadAll()
        {
            var enumerator = bundleDataDict.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var bundleData = enumerator.Current.Value;
                bundleData.bundle.Unload(true);
            }
            bundleDataDict.Clear();
        }

        /// <summary>
        /// A repeated load of the same id keeps the first bundle object.
        /// </summary>
        public override void OnBundleLoaded(int bundleId, AssetBundle bundle)
        {
            if (bundleDataDict.ContainsKey(bundleId))
                return;

            bundleDataDict.Add(bundleId, new BundleCacheData(bundle));
        }

        /// <summary>
        /// Records loaded objects under their bundle and asset id; a bundle that was never reported
        /// is only warned about, and its assets go untracked.
        /// </summary>
        public override void OnAssetLoaded(int bundleId, int assetId, params Object[] assets)
        {
            BundleCacheData bundleData = null;
            if (!bundleDataDict.TryGetValue(bundleId, out bundleData))
            {
                Log.WarningFormat("The bundle not loaded: {0}", bundleId);
                return;
            }

            // A fresh load cancels a pending forced unload, so a scene bundle in use is kept.
            bundleData.forceUnload = false;

            List<System.WeakReference> assetList = null;
            bundleData.assetDict.TryGetValue(assetId, out assetList);
            if (assetList == null)
            {
                assetList = new List<System.WeakReference>();
                bundleData.assetDict.Add(assetId, assetList);
            }

            for (int i = 0; i < assets.Length; ++i)
            {
                var asset = assets[i];
                // Duplicate objects are skipped, so each object appears at most once per asset id.
                if (ContainAsset(assetList, asset))
                    continue;

                assetList.Add(new System.WeakReference(asset));
            }
        }

        private bool ContainAsset(List<System.WeakReference> assetList, Object asset)
        {
            for (int i = 0; i < assetList.Count; ++i)
            {
                var assetRef = assetList[i];
                // Compares with UnityEngine.Object equality, so a destroyed target also matches a
                // null asset.
                if ((Object)assetRef.Target == asset)
                    return true;
            }

            return false;
        }
    }
}

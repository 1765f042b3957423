/*
 * Acts as a bundle processor that works on shaders when a bundle is loaded. Shaders already in
 * memory and shaders inside the bundle are both handed to the shared Shaders cache, and every
 * ShaderVariantCollection in the bundle is then warmed up. Per-asset processing returns each asset
 * unchanged.
 */
using CoreFoundation;
using UnityEngine;

namespace CoreFoundation.Assets.Bundle
{
    /// <summary>
    /// Warm up shader variants.
    /// 预热的着色器变种
    /// </summary>
    [DisplayName("Shaders Processor")]
    public class BundleShaderProcessor : IBundleProcessor
    {
        /// <summary>
        /// Processes the bundle while loading.
        /// </summary>
        /// <param name="assetBundle">The asset bundle.</param>
        public void ProcessBundle(AssetBundle assetBundle)
        {
            // FindObjectsOfTypeAll also returns loaded shaders that no scene references, not just
            // the ones in use.
            Shader[] shaders = Resources.FindObjectsOfTypeAll<Shader>();
            Shader[] bundleShaders = assetBundle.LoadAllAssets<Shader>();
            Shaders.Cache(shaders);
            Shaders.Cache(bundleShaders);
            // WarmUp compiles each collection's variants now, so the cost is paid during loading
            // rather than on first draw.
            ShaderVariantCollection[] variantCollections = assetBundle.LoadAllAssets<ShaderVariantCollection>();
            for (int i = 0; i < variantCollections.Length; ++i)
            {
                variantCollections[i].WarmUp();
            }
            Log.Info("<color=#7FFFD4>[Bundle]</color> Warm up shader variants.");
        }

        /// <summary>
        /// 组替资产对象的进程。
        /// </summary>
        public Object ProcessAsset(string name, Object asset)
        {
            // Returns the same asset, so this processor only does work at bundle level.
            return asset;
        }
    }
}

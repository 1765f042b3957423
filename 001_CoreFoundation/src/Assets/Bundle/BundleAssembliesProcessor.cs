/*
 * Loads each non-empty TextAsset in an asset bundle into the current AppDomain as an assembly,
 * logging each success or parse failure, then calls ReflectHelper.RefreshTypes once. On WebGL it
 * does nothing, and ProcessAsset hands every asset back unchanged.
 */
using CoreFoundation.Helpers;
using System;
using System.Reflection;
using UnityEngine;


namespace CoreFoundation.Assets.Bundle
{
    [DisplayName("Assemblies Processor")]
    public class BundleAssembliesProcessor : IBundleProcessor
    {
        public void ProcessBundle(AssetBundle assetBundle)
        {
            // Returning here also skips ReflectHelper.RefreshTypes, so on WebGL neither assemblies
            // nor the type refresh are processed.
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                return;
            }

            UnityEngine.Object[] assets = assetBundle.LoadAllAssets();
            for (int i = 0; i < assets.Length; i++)
            {
                TextAsset textAsset = assets[i] as TextAsset;
                // Assets of other types and empty text assets are skipped, so a bundle may mix
                // assembly bytes with other content.
                if (textAsset == null || textAsset.bytes == null || textAsset.bytes.Length == 0)
                {
                    continue;
                }

                // Only BadImageFormatException is caught; any other exception from Load leaves
                // ProcessBundle and skips the remaining assets and the type refresh.
                try
                {
                    AppDomain appDomain = AppDomain.CurrentDomain;
                    Assembly assembly = appDomain.Load(textAsset.bytes);
                    if (assembly == null)
                    {
                        Log.ErrorFormat("Failed to parse assemblies file: {0}", textAsset.name);
                    }
                    else
                    {
                        Log.InfoFormat("<color=#7FFFD4>[Bundle]</color> Load Assembly: {0}", textAsset.name);
                    }
                }
                catch (BadImageFormatException ex)
                {
                    Log.Error(ex.Message);
                }
            }

            ReflectHelper.RefreshTypes();
            Log.Info("<color=#7FFFD4>[Bundle]</color> Assemblies processing completed.");
        }


        /// <summary>
        /// 返回源对象，或者返回替换后的对象
        /// </summary>
        public UnityEngine.Object ProcessAsset(string name, UnityEngine.Object asset)
        {
            return asset;
        }
    }
}

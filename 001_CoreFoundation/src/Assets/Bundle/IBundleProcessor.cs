using System;
using UnityEngine;
using UnityEngine.Events;

namespace CoreFoundation.Assets.Bundle
{
	/// <summary>
	/// ProcessBundle receives the whole bundle. ProcessAsset returns the object used in place of
	/// the given asset.
	/// </summary>
	public interface IBundleProcessor
	{
        /// <summary>
        /// 过程束流
        /// </summary>
        /// <param name="assetBundle">Asset bundle.</param>
		void ProcessBundle(AssetBundle assetBundle);

        /// <summary>
        /// 组替资产对象的进程。
        /// </summary>
		UnityEngine.Object ProcessAsset(string name, UnityEngine.Object asset);
	}
}

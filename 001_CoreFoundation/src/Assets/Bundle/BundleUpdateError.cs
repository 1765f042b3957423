using UnityEngine;
using CoreFoundation;
using CoreFoundation.Json;
using CoreFoundation.Assets;
using CoreFoundation.Helpers;

namespace CoreFoundation.Assets.Bundle
{
	/// <summary>
	/// 资源包更新错误。
	/// </summary>
	public enum BundleUpdateError
	{
		/// <summary>
		/// 应用已过期
		/// </summary>
		AppExpired,

		/// <summary>
		/// 加载配置错误
		/// </summary>
		LoadConfig,

		/// <summary>
		/// 下载配置错误
		/// </summary>
		DownloadConfig,

		/// <summary>
		/// 下载资源包错误
		/// </summary>
		DownloadBundle,

		/// <summary>
		/// 保存配置错误
		/// </summary>
		SaveConfig,

		/// <summary>
		/// 保存包文件错误
		/// </summary>
		SaveBundle
	}
}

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
		SaveBundle,

		/// <summary>
		/// 需要下载新版应用（与应用已过期相同，消息为下载地址）
		/// </summary>
		PoorNetwork = AppExpired,

		/// <summary>
		/// 保存包文件错误（SaveBundle的另一拼写）
		/// </summary>
		SaveBunlde = SaveBundle,

		/// <summary>
		/// 审核状态
		/// </summary>
		AuditState
	}
}

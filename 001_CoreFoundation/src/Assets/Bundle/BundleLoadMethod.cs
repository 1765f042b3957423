/*
 * Enumerates the ways an asset bundle can be loaded, starting with Default.
 */
namespace CoreFoundation.Assets.Bundle
{
	/// <summary>
	/// 资产包加载方式。
	/// </summary>
	public enum BundleLoadMethod
	{
		Default,
		FromCache,
		FromFile,
		FromMemory
	}
}

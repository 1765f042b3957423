///自动生成版本，请勿修改
namespace ExtraFoundation
{
	/// <summary>
	/// Both fields are static and writable, so any code can reassign them at runtime.
	/// </summary>
	public static class Version
	{
		/// <summary>
		/// 当前程序集的修订版本
		/// </summary>
		public static int resvision = 4542;
		
		/// <summary>
		/// 打包时间
		/// </summary>
		public static string time = "2018/09/11 20:11:24";
	}
}

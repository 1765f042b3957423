/*
 * Holds two public static fields: a revision number and a time string.
 */
namespace Director
{
	public static class Version
	{
		#region Fields (2)

		public static int resvision = 4260;
		public static string time = "2018/09/06 20:42:26";

		#endregion Fields
	}
}

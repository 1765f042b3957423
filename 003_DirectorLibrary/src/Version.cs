/*
 * Holds two public static fields, an integer and a timestamp string.
 */
namespace DirectorLibrary
{
    public static class Version
    {
        public static int resvision = 4260;

        public static string time = "2018/09/06 20:42:26";
    }
}

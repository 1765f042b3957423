/*
 * Holds a static build number and a build time string.
 */
namespace CoreFoundation
{
    public static class Version
    {
        public static int resvision = 4820;
        public static string time = "2018/09/15 14:37:10";
    }
}

// Stand-in for the voice SDK's Java init (com.yunva.im.sdk.lib.YvLoginInit): records the application context and
// app id it is given; the voice SDK's work is on its C# side (stubs/YunvaIM).
using UnityEngine;
using UnityEngine.Android;

namespace NativeSdks
{
    [JavaClass]
    public class YvLoginInit
    {
        /// <summary>Stand-in only: the app id of the last initApplicationOnCreate.</summary>
        public static string AppId;

        public static void initApplicationOnCreate(Context context, string appId)
        {
            AppId = appId;
        }
    }
}

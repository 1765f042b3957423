using UnityEngine;
using System;
using CoreFoundation.Managers;
using CoreFoundation;
using CoreFoundation.Assets;


namespace SDKs
{
    public class BuglySDK : SDKAdapter
    {
        private string appID =
#if BUGLY_RELEASE
"YOUR_BUGLY_RELEASE_APP_ID"
#else
"YOUR_BUGLY_APP_ID"
#endif
;

        public BuglySDK()
        {

        }
        public override bool Initialize()
        {
            var channel = App.GetAppArg("ChannelName");
            BuglyAgent.ConfigDebugMode(false);
            var version = string.Empty;
            if (AssetManager.Loader is CoreFoundation.Assets.Bundle.BundleLoader)
            {
                version = (AssetManager.Loader as CoreFoundation.Assets.Bundle.BundleLoader).Version.Version;
            }
            BuglyAgent.ConfigDefault(channel, version, null, 0);
            BuglyAgent.ConfigAutoReportLogLevel(LogSeverity.LogException);
            BuglyAgent.ConfigAutoQuitApplication(false);
            BuglyAgent.InitWithAppId(appID);
            BuglyAgent.EnableExceptionHandler();
            OnInitialized(true);
            return true;
        }
    } 
}

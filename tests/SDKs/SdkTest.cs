using System;
using CoreFoundation;
using CoreFoundation.Managers;
using Example;
using Tests.ExtraFoundation;
using UnityEngine;
using Xunit;

namespace Tests.SDKs
{
    /// <summary>Starts the app as a game does (SDKManager creates and initializes every adapter) and sends commands.</summary>
    public abstract class SdkTest : UITest
    {
        /// <summary>A first scene's Launcher data with the loader class and more of the platform setting's fields.</summary>
        protected static string LauncherData(string loaderClass, string setting = "")
        {
            return "{\"entryClass\":\"Example.ExampleApp\",\"defaultSetting\":{\"loaderClass\":\"" + loaderClass + "\",\"debugLevel\":3"
                + (setting.Length > 0 ? "," + setting : string.Empty) + "}}";
        }

        protected static void Start(string launcherData = FirstScene.LauncherData, Action<GameObject> content = null)
        {
            FirstScene.Build(launcherData, true, content);
            Assert.True(EngineLoop.RunUntil(() => App.IsInitialized, 300));
        }

        /// <summary>Sends a command and plays frames until its reply: the reply's parameters, or null if none came.</summary>
        protected static object[] Command(string name, params object[] args)
        {
            object[] reply = null;
            Assert.True(SDKManager.Command(name, (n, p) => reply = p, args));
            EngineLoop.RunUntil(() => reply != null, 10);
            return reply;
        }
    }
}

using CoreFoundation;
using CoreFoundation.Managers;
using Example;
using UnityEngine;
using Xunit;

namespace Tests.SDKs
{
    /// <summary>Starts the app as a game does (SDKManager creates and initializes every adapter) and sends commands.</summary>
    public abstract class SdkTest : EngineTest
    {
        protected static void Start(string launcherData = FirstScene.LauncherData)
        {
            FirstScene.Build(launcherData);
            Assert.True(EngineLoop.RunUntil(() => App.IsInitialized, 100));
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

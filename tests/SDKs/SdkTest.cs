using CoreFoundation.Managers;
using Tests.ExtraFoundation;
using UnityEngine;
using Xunit;

namespace Tests.SDKs
{
    /// <summary>Sends commands to the adapters that SDKManager creates and initializes at start-up, as a game does.</summary>
    public abstract class SdkTest : UITest
    {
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

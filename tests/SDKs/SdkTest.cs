using CoreFoundation.Managers;
using Tests.CoreFoundation.Assets;
using Tests.CoreFoundation.Bundle;
using Tests.ExtraFoundation;
using UnityEngine;
using UnityEngine.UI;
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

    /// <summary>
    /// A screen that a game's first scene holds under Launcher/UIRoot, against the test's own server: the bundle folders,
    /// the server on their Server folder, the package's bundles, and the screen's message box.
    /// </summary>
    public abstract class ScreenTest : UITest
    {
        protected readonly BundleFolders folders = new BundleFolders();
        protected readonly LoopbackServer server;
        protected readonly BundleSet set = new BundleSet();
        protected GameObject messageBox;
        protected Text messageText;
        protected GameObject ok;
        protected GameObject retry;
        protected GameObject quit;

        protected ScreenTest()
        {
            this.server = this.folders.Serve();
        }

        /// <summary>Launcher/UIRoot/name with its message box: the message text and the OK, Retry and Quit buttons.</summary>
        protected GameObject MessageScreen(GameObject launcher, string name)
        {
            GameObject screen = Ui(name, Ui("UIRoot", launcher.transform).transform);
            this.messageBox = Ui("MessageBox", screen.transform);
            this.messageText = Ui("Message", this.messageBox.transform, typeof(Text)).GetComponent<Text>();
            this.ok = Ui("OK", this.messageBox.transform, typeof(Button));
            this.retry = Ui("Retry", this.messageBox.transform, typeof(Button));
            this.quit = Ui("Quit", this.messageBox.transform, typeof(Button));
            return screen;
        }

        public override void Dispose()
        {
            base.Dispose();
            this.folders.Dispose();
        }
    }
}

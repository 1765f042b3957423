/*
 * Connects an SDK adapter to a static Android Java class for push messaging. Initialize first
 * builds a hidden GameObject under the scene's "Launcher" object with a UMengMsgReceiver, then
 * initializes the Java side with that object's name and binds each command name to a handler. Each
 * handler forwards its parameters to the Java static method of matching name. Most handlers report
 * success at once through OnCommanded, while the GetTags result is reported only when OnGetTags is
 * called with the message.
 */
using CoreFoundation.Managers;
using UnityEngine;

namespace SDKs
{
    public class UMengSDK : SDKAdapter
    {
        AndroidJavaObject javaUMeng;
        private UMengMsgReceiver receiver;
        #region override
        public UMengSDK()
        { }

        public override string Prefix { get { return "UMeng"; } }
        public override bool Initialize()
        {
            var newObj = new GameObject("UMengMsgObj");
            GameObject launcher = GameObject.Find("Launcher");

            // A GameObject named "Launcher" must already exist in the scene, or this line throws.
            newObj.transform.parent = launcher.transform;
            // HideAndDontSave keeps the receiver out of the hierarchy and stops it from being
            // saved with the scene.
            newObj.hideFlags = HideFlags.HideAndDontSave;
            receiver = newObj.AddComponent<UMengMsgReceiver>();
            receiver.Sdk = this;

            // InitSDK has to run after the receiver is set up, because it reads receiver.name. It
            // also has to run before any bound command, because every handler uses javaUMeng.
            InitSDK();
            BindCommand("GetRegistrationId", GetRegistrationId);
            BindCommand("AddAlias", AddAlias);
            BindCommand("AddTags", AddTags);
            BindCommand("DeleteTags", DeleteTags);
            BindCommand("GetTags", GetTags);
            BindCommand("NotificationUnicast", NotificationUnicast);
            BindCommand("NotificationCustomizedcast", NotificationCustomizedcast);
            BindCommand("SendNotification", SendNotification);

            OnInitialized(true);
            return true;
        }

        bool InitSDK()
        {
            javaUMeng = new AndroidJavaClass("com.melvalio.umeng.umengActivity");
            if (null != javaUMeng)
            {
                // The Java side gets "UMengMsgObj", the name of the receiver's GameObject.
                javaUMeng.CallStatic("init", receiver.name);
            }
            return true;
        }

        bool GetRegistrationId(string name, object[] parameters)
        {
            var deviceToken = javaUMeng.CallStatic<string>("getRegistrationId");

            OnCommanded(name, deviceToken);
            return true;
        }

        bool AddAlias(string name, object[] parameters)
        {
            // parameters must hold at least two elements. True is reported straight after the
            // call, whatever the Java side does.
            javaUMeng.CallStatic("addAlias", parameters[0], parameters[1]);
            OnCommanded(name, true);

            return true;
        }

        bool AddTags(string name, object[] parameters)
        {
            javaUMeng.CallStatic("addTags", parameters[0]);
            OnCommanded(name, true);

            return true;
        }

        bool DeleteTags(string name, object[] parameters)
        {
            javaUMeng.CallStatic("deleteTags", parameters[0]);
            OnCommanded(name, true);

            return true;
        }

        bool GetTags(string name, object[] parameters)
        {
            // Nothing is reported here. The result arrives later through OnGetTags.
            javaUMeng.CallStatic("getTags");
            return true;
        }

        bool NotificationUnicast(string name, object[] parameters)
        {
            // This needs four parameters. NotificationCustomizedcast needs five, and
            // SendNotification needs two.
            javaUMeng.CallStatic("notificationUnicast",parameters[0], parameters[1], parameters[2], parameters[3]);
            OnCommanded(name, true);

            return true;
        }

        bool NotificationCustomizedcast(string name, object[] parameters)
        {
            javaUMeng.CallStatic("notificationCustomizedcast", parameters[0], parameters[1], parameters[2], parameters[3],parameters[4]);
            OnCommanded(name, true);

            return true;
        }

        bool SendNotification(string name, object[] parameters)
        {
            javaUMeng.CallStatic("sendNotification", parameters[0], parameters[1]);
            OnCommanded(name, true);

            return true;
        }
        #endregion

        public void OnInitialized(bool ret)
        {
            // Casting null to the dictionary type picks the base overload that takes a
            // Dictionary<string, string>.
            base.OnInitialized(ret, (System.Collections.Generic.Dictionary<string, string>)null);
        }

        public void OnGetTags(string msg)
        {
            OnCommanded("GetTags", msg);
        }

        public void OnAddAlias(string msg)
        {
            OnCommanded("AddAlias", msg);
        }
    }
}

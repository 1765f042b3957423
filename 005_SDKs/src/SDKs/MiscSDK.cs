/*
 * Bridges the SDK command layer to a Java helper on Android. Initialize creates a hidden
 * MiscMsgObj GameObject under Launcher that carries a MiscMsgReceiver linked back to this
 * instance. It then calls the Java Init with that object's name and binds command names to
 * handlers. Query handlers call Java synchronously and report through OnCommanded under their own
 * command name. Initialization, photo or pick results, and battery or signal updates arrive later
 * as strings through the receiver.
 */
using CoreFoundation.Managers;
using SDKs;
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace SDKs
{
    public class MiscSDK : SDKAdapter
    {
        /// <summary>
        /// Separator inside TouchCommanded messages. It is used as a regex pattern, which works
        /// because '#' and '@' have no special regex meaning here.
        /// </summary>
        public static readonly string delimiter = "#@#";
        /// <summary>
        /// Holds the Java helper class and is used only for static calls. Every query handler
        /// depends on it, so no handler can run before InitSDK.
        /// </summary>
        private AndroidJavaObject javaMisc;
        private MiscMsgReceiver receiver;

        public MiscSDK()
        {

        }

        public override string Prefix
        {
            get { return "Misc"; }
        }

        public override bool Initialize()
        {
            var msgObj = new GameObject("MiscMsgObj");
            var launcher = GameObject.Find("Launcher");
            // GameObject.Find returns null when no object named Launcher exists, so that object
            // must already be in the scene when Initialize runs.
            msgObj.transform.parent = launcher.transform;
            msgObj.hideFlags = HideFlags.HideAndDontSave;
            receiver = msgObj.AddComponent<MiscMsgReceiver>();
            // Set before InitSDK so that receiver callbacks arriving after Init already have an
            // SDK to forward to.
            receiver.Sdk = this;
            var ret = InitSDK();
            if (ret)
            {
                BindCommand("NetInfo", GetNetInfo);
                BindCommand("BatteryInfo", GetBatteryInfo);
                BindCommand("Threshold", SetThreshold);
                BindCommand("IsEmulator", IsEmulator);
                BindCommand("TakePhotoChoose", TakePhotoChoose);
                BindCommand("TakePickChoose", TakePickChoose);
                BindCommand("GetReadSystem", GetReadSystem);
                BindCommand("GetSDReadSystem", GetSDReadSystem);
                BindCommand("Restart", Restart);
				BindCommand("RemoveView",RemoveView);
            }
            // Returns true whatever InitSDK gives. The initialization outcome itself is reported
            // later through OnInitialized.
            return true;
        }

        private bool InitSDK()
        {
            javaMisc = new AndroidJavaClass("com.melvalio.misc.MiscHelp");
            if (javaMisc != null)
            {
                // The name passed is "MiscMsgObj", the receiver GameObject's name.
                javaMisc.CallStatic("Init", receiver.name);
            }
            return true;
        }

        private bool GetBatteryInfo(string name, object[] parameters)
        {
            int battType = 0;
            float battLevel = 0.0f;
            var content = javaMisc.CallStatic<string>("GetBatteryInfo");
            // Java returns "type_level", so "1_0.5" gives battType 1 and battLevel 0.5, and a
            // field that fails to parse stays 0.
            var parts = content.Split('_');
            int.TryParse(parts[0], out battType);
            float.TryParse(parts[1], out battLevel);
            OnCommanded(name, new object[] { battType, battLevel });
            return true;
        }

        private bool GetNetInfo(string name, object[] parameters)
        {
            int singalType = 0;
            float rssiVal = 0.0f;
            var content = javaMisc.CallStatic<string>("GetNetInfo");
            var parts = content.Split('_');
            int.TryParse(parts[0], out singalType);
            float.TryParse(parts[1], out rssiVal);
            OnCommanded(name, new object[] { singalType, rssiVal });
            return true;
        }

        public bool SetThreshold(string name, object[] parameters)
        {
            // The first two parameters go to Java unchanged, and success is reported as a fixed
            // true.
            javaMisc.CallStatic("SetThreshold", parameters[0], parameters[1]);
            OnCommanded(name, new object[] { true });
            return true;
        }

        public bool IsEmulator(string name, object[] parameters)
        {
            var isEmulator = javaMisc.CallStatic<bool>("IsEmulator");
            OnCommanded(name, new object[] { isEmulator });
            return true;
        }

        public bool TakePhotoChoose(string name, object[] parameters)
        {
            // Nothing is reported here; the chosen item comes back through TouchCommanded with
            // code 1.
            var misc = new AndroidJavaClass("com.melvalio.misc.MiscActivity");
            if (misc != null)
            {
                misc.CallStatic("TakePhotoChoose");
            }
            return true;
        }

        public bool TakePickChoose(string name, object[] parameters)
        {
            // The result arrives later through TouchCommanded with code 2.
            var misc = new AndroidJavaClass("com.melvalio.misc.MiscActivity");
            if (misc != null)
            {
                misc.CallStatic("TakePickChoose");
            }
            return true;
        }

        public bool GetReadSystem(string name, object[] parameters)
        {
            var status = javaMisc.CallStatic<long>("GetReadSystem");
            OnCommanded(name, new object[] { status });
            return true;
        }

        public bool GetSDReadSystem(string name, object[] parameters)
        {
            var status = javaMisc.CallStatic<long>("GetSDReadSystem");
            OnCommanded(name, new object[] { status });
            return true;
        }

        public bool Restart(string name, object[] parameters)
        {
            javaMisc.CallStatic("Restart");
            OnCommanded(name, new object[] { true });
            return true;
        }

		public bool RemoveView(string name, object[] parameters)
		{
			javaMisc.CallStatic("RemoveView");
			OnCommanded(name, new object[] { true });
			return true;
		}


        /// <summary>
        /// Pushed updates reuse the NetInfo and BatteryInfo command names and the same
        /// int-then-float shape as the polled queries, so one listener handles both.
        /// </summary>
        public void OnSingal(int type, float rssi)
        {
            OnCommanded("NetInfo", new object[] { type, rssi });
        }

        public void OnBatter(int type, float power)
        {
            OnCommanded("BatteryInfo", new object[] { type, power });
        }

        public void OnInitialized(bool ret)
        {
            base.OnInitialized(ret);
        }

        public void TouchCommanded(string msg)
        {
            // For "1#@#abc" data is ["1", "abc"] and TakePhotoChoose receives "abc". Code "2" maps
            // to TakePickChoose, and any other code is ignored.
            string[] data = Regex.Split(msg, delimiter, RegexOptions.IgnoreCase);
            if (data[0] == "1")
            {
                OnCommanded("TakePhotoChoose", new object[] { data[1] });
            }
            else if (data[0] == "2")
            {
                OnCommanded("TakePickChoose", new object[] { data[1] });
            }
        }
    }
}

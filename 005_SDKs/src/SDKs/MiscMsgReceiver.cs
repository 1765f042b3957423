/*
 * Receives string messages on a MonoBehaviour and turns them into typed calls on its MiscSDK. Sdk
 * must be set before any message arrives, since every method forwards to it.
 */
using UnityEngine;
using CoreFoundation;
using CoreFoundation.Managers;
using DG.Tweening;

namespace SDKs
{
    public class MiscMsgReceiver : MonoBehaviour
    {
        public MiscMsgReceiver()
        {

        }

        public MiscSDK Sdk
        {
            get;
            set;
        }

        public void OnInitialized(string arg)
        {
            bool ret = false;
            // TryParse leaves ret false for any text other than "true" or "false", ignoring case.
            bool.TryParse(arg, out ret);
            Sdk.OnInitialized(ret);
        }

        protected void OnCommanded(string argsContent)
        {
            Sdk.TouchCommanded(argsContent);
        }

        public void OnBattery(string msg)
        {
            // Messages have the form "type_level", so "2_0.85" forwards 2 and 0.85, and a part
            // that fails to parse stays 0.
            string[] parts = msg.Split('_');
            int battType = 0;
            float battLevel = 0.0f;
            int.TryParse(parts[0], out battType);
            float.TryParse(parts[1], out battLevel);
            Sdk.OnBatter(battType, battLevel);
        }

        public void OnSingal(string msg)
        {
            string[] parts = msg.Split('_');
            int singalType = 0;
            float rssiVal = 0.0f;
            int.TryParse(parts[0], out singalType);
            float.TryParse(parts[1], out rssiVal);
            Sdk.OnSingal(singalType, rssiVal);
        }
    }
}

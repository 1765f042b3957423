/*
 * Forwards native string callbacks to its UMengSDK: the initialization flag is parsed as a bool,
 * while tag and alias messages pass through unchanged. Sdk must be set first.
 */
using UnityEngine;

namespace SDKs
{
    public class UMengMsgReceiver : MonoBehaviour
    {
        public UMengMsgReceiver()
        {

        }

        public UMengSDK Sdk
        {
            get;
            set;
        }

        public void OnInitialized(string arg)
        {
            bool ret = false;
            // Text other than "true" or "false" in any case leaves ret false.
            bool.TryParse(arg, out ret);
            Sdk.OnInitialized(ret);
        }

        protected void OnCommanded(string argsContent)
        {
        }

        public void OnGetTags(string msg)
        {
            Sdk.OnGetTags(msg);
        }

        public void OnAddAlias(string msg)
        {
            Sdk.OnAddAlias(msg);
        }
    }
}

/*
 * Receives callback strings on the SDK's receiver GameObject and forwards each unchanged to the
 * Account37SDK that Initialize assigned.
 */
using CoreFoundation;
using CoreFoundation.Managers;
using UnityEngine;


namespace SDKs
{
    public class Account37SDKBehaviour : MonoBehaviour
    {
        public Account37SDK SDK { private get; set; }

        protected void OnInitialized(string argsContent)
        {
            SDK.TouchInitialized(argsContent);
        }

        protected void OnCommanded(string argsContent)
        {
            SDK.TouchCommanded(argsContent);
        }
    }
}

/*
 * Works like the actor-track SetActive but on a GameObject supplied through a variable. Caching
 * records that object's activeSelf and applies the configured value, and restoring reapplies the
 * recorded value.
 */
using Director;
using UnityEngine;
using CoreFoundation.Variables;
using CoreFoundation;
using CoreFoundation.Helpers;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Misc/Set Active", typeof(DirectorTrack))]
    public class SetGameObjectActive : DirectorAction
    {
        [SerializeField]
        [DirectorRequiredField]
        [CustomNamedVariable(typeof(GameObject))]
        private NObject target = new NObject();

        [SerializeField]
        private NBool active = new NBool();

        // Values that are cached before processing for restoring afterwards.
        private bool activeCache = false;


        protected override void OnCaching()
        {
            base.OnCaching();

            GameObject go = target.Value as GameObject;
            // A null or non-GameObject value skips both the record and the change, leaving the
            // previous cache.
            if (go != null)
            {
                activeCache = go.activeSelf;
                UObjectHelper.SetActive(go, active.Value);
            }
        }

        protected override void OnRestoring()
        {
            base.OnRestoring();

            // The variable is resolved again here, so if it now names another object, that object
            // receives the cached state.
            GameObject go = target.Value as GameObject;
            if (go != null)
            {
                UObjectHelper.SetActive(go, activeCache);
            }
        }
    }
}

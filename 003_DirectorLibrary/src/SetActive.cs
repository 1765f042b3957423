/*
 * Sets Target's active state to the configured bool on caching, and on restoring puts back the
 * activeSelf recorded just before.
 */
using Director;
using UnityEngine;
using CoreFoundation.Variables;
using CoreFoundation.Helpers;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Transform/Set Active", typeof(DirectorActorTrack))]
    public class SetActive : DirectorAction
    {
        [SerializeField]
        private NBool active = new NBool();

        // Values that are cached before processing for restoring afterwards.
        private bool activeCache = false;


        protected override void OnCaching()
        {
            base.OnCaching();

            // Target is used without a null check, so it must be assigned before caching.
            activeCache = Target.gameObject.activeSelf;
            UObjectHelper.SetActive(Target, active.Value);

        }

        protected override void OnRestoring()
        {
            base.OnRestoring();
            UObjectHelper.SetActive(Target, activeCache);
        }
    }
}

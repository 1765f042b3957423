/*
 * On caching, tests one condition and sets every assigned GameObject's active state to the result,
 * recording each object's previous activeSelf. On restoring, it puts the recorded states back.
 */
using Director;
using UnityEngine;
using CoreFoundation.Variables;
using CoreFoundation;
using CoreFoundation.Helpers;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Misc/Condition Active", typeof(DirectorTrack))]
    public class ConditionActive : DirectorAction
    {
        [SerializeField]
        [Tooltip("When true, use conditional results to activate")]
        private NCondition condition = new NCondition();

        [SerializeField]
        [DirectorRequiredField]
        [CustomNamedVariable(typeof(GameObject))]
        private NObject[] targets = new NObject[0];

        // Values that are cached before processing for restoring afterwards.
        private bool[] activeCache = new bool[0];

        protected override void OnCaching()
        {
            base.OnCaching();
            // The cache is only reallocated when the target count changed, and otherwise reused.
            if (activeCache.Length != targets.Length)
            {
                activeCache = new bool[targets.Length];
            }
            // The condition is evaluated once, so every target takes the same result.
            bool result = condition.Test();
            for (int i = 0; i < targets.Length; i++)
            {
                GameObject go = targets[i].Value as GameObject;
                // Null entries, or entries whose value is not a GameObject, are skipped, and their
                // cache slot keeps its old value.
                if (go != null)
                {
                    activeCache[i] = go.activeSelf;
                    UObjectHelper.SetActive(go, result);
                }
            }
        }

        protected override void OnRestoring()
        {
            base.OnRestoring();
            // Bounded by both lengths, so restoring without a matching cache cannot index past
            // either array.
            for (int i = 0; i < targets.Length && i < activeCache.Length; i++)
            {
                GameObject go = targets[i].Value as GameObject;
                if (go != null)
                {
                    UObjectHelper.SetActive(go, activeCache[i]);
                }
            }
        }
    }
}

/*
 * Without ExecuteInEditMode it only wakes in play mode, then deletes its whole GameObject at once.
 */
using CoreFoundation.Helpers;
using UnityEngine;

namespace ExtraFoundation.Components {
    [AddComponentMenu("MelvaLio/Extra/Destroy At Runtime")]
    public class DestroyAtRuntime : MonoBehaviour {
        private void Awake() {
            UObjectHelper.DestroyImmediate(gameObject);
        }
    }
}

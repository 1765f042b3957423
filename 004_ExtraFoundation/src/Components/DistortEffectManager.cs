/*
 * Keeps a static registry of enabled DistortEffectFlag objects, which add themselves on enable and
 * leave on disable. The manager can then move all of them to one layer at once or report how many
 * there are.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ExtraFoundation.Components {
    [ExecuteInEditMode]
    [AddComponentMenu("MelvaLio/Extra/Distort Effect Flag")]
    public class DistortEffectFlag : MonoBehaviour {

        private void OnEnable() {
            DistortEffectManager.Add(this);
        }

        private void OnDisable() {
            DistortEffectManager.Remove(this);
        }
    }

    public static class DistortEffectManager {

        private static List<DistortEffectFlag> flags = new List<DistortEffectFlag>();

        public static void Add(DistortEffectFlag flag) {

            if (flags == null) return;

            // Each flag is listed at most once.
            if (!flags.Contains(flag)) {
                flags.Add(flag);
            }
        }

        public static void Remove(DistortEffectFlag flag) {
            flags.Remove(flag);
        }

        public static void SetLayer(int layer) {
            for (int i = 0; i < flags.Count; i++) {
                // Skips entries whose object has been destroyed.
                if (flags[i] != null) {
                    flags[i].gameObject.layer = layer;
                }
            }
        }

        public static int GetCount() {
            return flags.Count;
        }
    }
}

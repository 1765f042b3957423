/*
 * Sets per-layer culling distances on a camera from paired layer and distance arrays. One instance
 * tagged "default" in any letter case becomes the fallback that is reapplied whenever another
 * instance is disabled.
 */
using UnityEngine;

namespace ExtraFoundation.Components {
    public class CameraCull : MonoBehaviour {

        [SerializeField]
        private Camera camera;
        [SerializeField]
        private string tag = string.Empty;
        [SerializeField, HideInInspector]
        private int[] layer;
        [SerializeField, HideInInspector]
        private float[] distance;

        /// <summary>
        /// One slot per Unity layer, reused for each write; a zero leaves that layer to the
        /// camera's far clip plane.
        /// </summary>
        private float[] setting = new float[32];
        private static CameraCull defaultSetting;

        private void OnEnable() {
            Execute();
        }

        private void OnDisable() {
            Clear(camera);
            // If the disabled instance is itself the default, its Execute returns early because it
            // is no longer enabled.
            if (defaultSetting != null) {
                defaultSetting.Execute();
            }
        }

        private void OnValidate() {
            Execute();
        }

        /// <summary>
        /// Camera lookup order: the serialized one, then a Camera on this object, then Camera.main.
        /// </summary>
        private void Execute() {

            if (!isActiveAndEnabled) return;

            if (camera == null) {
                camera = GetComponent<Camera>();
            }

            if (camera == null) {
                camera = Camera.main;
            }

            Apply(camera);

            if (tag.ToLower() == "default") {
                defaultSetting = this;
            }
        }

        private void Apply(Camera camera) {

            if (layer == null || distance == null) return;
            if (camera == null) return;

            for (int i = 0, imax = setting.Length; i < imax; i++) {
                setting[i] = 0;
            }

            for (int i = 0, imax = layer.Length; i < imax; i++) {
                // layer and distance are parallel arrays: layer[i] gets distance[i].
                setting[layer[i]] = distance[i];
            }

            camera.layerCullDistances = setting;
        }
        

        private void Clear(Camera camera) {

            if (camera == null) return;

            for (int i = 0, imax = setting.Length; i < imax; i++) {
                setting[i] = 0;
            }

            camera.layerCullDistances = setting;
        }
    }
}

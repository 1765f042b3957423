/*
 * Publishes one global light to shaders: its colour and direction as global vectors plus the
 * _CUSTOM_LIGHT keyword. These are refreshed on enable, on inspector edits and on every gizmo
 * pass, so moves in the editor take effect.
 */
using UnityEngine;

namespace ExtraFoundation.Components {
    [ExecuteInEditMode]
    [AddComponentMenu("MelvaLio/Extra/Custom Light")]
    public class CustomLight : MonoBehaviour {
        [SerializeField]
        private Color color = Color.white;

        [SerializeField, Range(0, 10)]
        private float strength = 1;

        [SerializeField]
        private Vector3 forward;

        private void OnEnable() {
            UpdateParameters();
        }

        private void OnDisable() {
            Shader.DisableKeyword("_CUSTOM_LIGHT");
        }

        private void OnValidate() {
            UpdateParameters();
        }

        private void UpdateParameters() {
            // Opposite of the transform's forward; the serialized field is overwritten on each
            // refresh.
            forward = -transform.forward;
            // Alpha is scaled too: white at strength 2 gives (2, 2, 2, 2).
            Shader.SetGlobalVector("_CustomLightColor", new Vector4(color.r, color.g, color.b, 1) * strength);
            Shader.SetGlobalVector("_WorldSpaceCustomLightDir", forward);
            Shader.EnableKeyword("_CUSTOM_LIGHT");
        }

        private void OnDrawGizmosSelected() {
            UpdateParameters();
        }

        private void OnDrawGizmos() {
            UpdateParameters();
        }
    }
}

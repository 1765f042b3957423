/*
 * Each frame, in edit mode too, turns off light and reflection probes on a renderer and sets
 * _UnityAmbientFilter on its shared material to 1 minus ambientFactor.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace ExtraFoundation.Components
{
    [ExecuteInEditMode]
    [AddComponentMenu("MelvaLio/Extra/Unity Ambient Filter")]
    public class UnityAmbientFilter : MonoBehaviour
    {
        [SerializeField]
        private Renderer targetRenderer = null;
        [SerializeField] [Range(0f, 1f)]
        private float ambientFactor = 0f;

        private void Awake()
        {
            if (targetRenderer == null)
            {
                // Falls back to a renderer on the same GameObject.
                targetRenderer = GetComponent<Renderer>();
            }
        }

        void Update()
        {
            if (targetRenderer == null) return;

            targetRenderer.lightProbeUsage = LightProbeUsage.Off;
            targetRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

            if(targetRenderer.sharedMaterial != null)
            {
                // Example: a factor of 0.25 writes 0.75; the shared material changes for every
                // renderer that uses it.
                targetRenderer.sharedMaterial.SetFloat("_UnityAmbientFilter",1 - ambientFactor);
            }
        }
    }
}

/*
 * Feeds volume fog shader data to the attached mesh renderer. Enabling registers the component
 * with VolumeFogManager, and disabling unregisters it and clears the applied property block.
 * UpdateProperty runs on enable, on inspector edits and while the object is selected. It makes the
 * material use the VolumeFog shader, sets the shader's LOD cap by shape, and writes position,
 * size, color and box values into a MaterialPropertyBlock.
 */
using System;
using CoreFoundation;
using UnityEngine;

namespace ExtraFoundation.Components
{
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
    [AddComponentMenu("MelvaLio/Volume Fog")]
    public class VolumeFog : MonoBehaviour
    {
        enum Type
        {
            Cube,
            Sphere,
        }

        [SerializeField]
        Type type = Type.Sphere;
        [SerializeField]
        Color fogColor = Color.red;
        [SerializeField]
        float strength = 1;
        /// <summary>
        /// Only read in cube mode, where it becomes the w of _BoxMax.
        /// </summary>
        [SerializeField]
        float visibility = 1;

        Renderer render;
        MeshFilter filter;
        /// <summary>
        /// Created lazily by UpdateProperty; OnDisable treats a non-null block as the sign that one
        /// was applied.
        /// </summary>
        MaterialPropertyBlock property;

        void OnEnable()
        {
            VolumeFogManager.Instance.Open(this);
            UpdateProperty();
        }

        void OnDisable()
        {
            VolumeFogManager.Instance.Close(this);
            if (property != null)
            {
                render.SetPropertyBlock(null);
            }
        }

        /// <summary>
        /// Runs on each gizmo redraw while selected, so moving or scaling the object in the editor
        /// refreshes the shader data.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            if (isActiveAndEnabled)
            {
                UpdateProperty();
            }
        }

        void OnValidate()
        {
            if (!isActiveAndEnabled) return;
            UpdateProperty();
        }

        void UpdateProperty()
        {
            if (property == null)
            {
                property = new MaterialPropertyBlock();
            }

            if (render == null)
            {
                render = GetComponent<Renderer>();
            }


            // Keeps an existing material and swaps in the fog shader if it differs, or creates a
            // new material when none is assigned.
            Shader fogShader = null;
            if (render.sharedMaterial == null)
            {
                fogShader = Shaders.Find("MelvaLio/Effect/VolumeFog");
                render.sharedMaterial = new Material(fogShader);
            }
            else if (render.sharedMaterial.shader.name != "MelvaLio/Effect/VolumeFog")
            {
                fogShader = Shaders.Find("MelvaLio/Effect/VolumeFog");
                render.sharedMaterial.shader = fogShader;
            }
            else
            {
                fogShader = render.sharedMaterial.shader;
            }


            if (type == Type.Sphere)
            {
                // maximumLOD is set on the Shader object, so it affects every material using this
                // shader, not just this renderer.
                fogShader.maximumLOD = 300;
                SphereFogProperty();
            }
            else
            {
                fogShader.maximumLOD = 200;
                CubeFogProperty();
            }

            render.SetPropertyBlock(property);
        }

        void SphereFogProperty()
        {
            Vector4 fogParam = transform.position;
            // w is half the mean of the three scale axes; scale (2,4,6) gives 12/6 = 2.
            fogParam.w = (transform.localScale.x + transform.localScale.y + transform.localScale.z) / 6.0f;
            property.SetVector("FogParam", fogParam);

            fogColor.a = strength;
            property.SetVector("_FogColor", fogColor);
        }

        void CubeFogProperty()
        {
            Vector4 fogParam = transform.position;
            fogParam.w = (transform.localScale.x + transform.localScale.y + transform.localScale.z) / 6.0f;
            property.SetVector("FogParam", fogParam);

            fogColor.a = strength;

            var scale = transform.localScale;
            // Bounds sit at plus or minus half the scale around zero, so scale (2,2,2) gives
            // (-1,-1,-1) to (1,1,1); the w values carry strength and visibility.
            Vector4 boxmin = scale * -0.5f;
            boxmin.w = strength;
            property.SetVector("_BoxMin", boxmin);
            Vector4 boxmax = scale * 0.5f;
            boxmax.w = visibility;
            property.SetVector("_BoxMax", boxmax);

            property.SetVector("_FogColor", fogColor);
        }
    }
}

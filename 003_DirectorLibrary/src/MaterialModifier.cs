/*
 * Drives material properties of the actor's renderer over a clip's length. Each frame, OnStay
 * turns the clip-relative time into a progress factor, evaluates the configured values at it,
 * queues each change through the MaterialBase Modify calls and then commits them with one
 * ApplyModify. Main-texture tiling and offset are handled as a pair, while a list of named shader
 * properties, kept out of the default inspector, covers colors, vectors, floats and textures.
 */
using UnityEngine;
using Director;
using CoreFoundation.Variables;
using CoreFoundation;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Renderer/Material Modifier", typeof(DirectorActorTrack))]
    public class MaterialModifier : MaterialBase
    {
        /// <summary>
        /// The kind of property
        /// </summary>
        [System.Serializable]
        public enum PropertyType
        {
            Color,
            Vector,
            Float,
            Range,
            Texture
        }

        /// <summary>
        /// Single property data.
        /// </summary>
        [System.Serializable]
        public class PropertyData
        {
            /// <summary>
            /// Shader property name passed unchanged to the Modify calls.
            /// </summary>
            [SerializeField]
            public string name;

            [SerializeField]
            public PropertyType type;

            /// <summary>
            /// Read for both Float and Range entries.
            /// </summary>
            [SerializeField]
            public NSFloat floatValue;

            [SerializeField]
            public NSColor colorValue;

            /// <summary>
            /// Vector entries use this value as is, without the progress factor.
            /// </summary>
            [SerializeField]
            public NVector4 vectorValue;

            [SerializeField]
            public NObject textureValue;
        }

        [SerializeField]
        bool tiling = false;

        [SerializeField]
        NSFloat tilingX = new NSFloat(1);

        [SerializeField]
        NSFloat tilingY = new NSFloat(1);

        [SerializeField]
        bool offset = false;

        [SerializeField]
        NSFloat offsetX = new NSFloat(0);

        [SerializeField]
        NSFloat offsetY = new NSFloat(0);

        /// <summary>
        /// Hidden from the default inspector; an empty array means only tiling and offset are
        /// applied.
        /// </summary>
        [SerializeField, HideInInspector]
        PropertyData[]  propertyDatas = new PropertyData[0];

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);

            Renderer renderer = GetRenderer();
            // Without a shared material there is nothing to read the current scale and offset
            // from, so the whole frame is skipped.
            if (renderer == null || renderer.sharedMaterial == null)
                return;

            float duration = Duration;
            // Progress through the clip: for example, selfTime 1.5 of a 3-second clip gives 0.5; a
            // zero duration pins it to 0 instead of dividing by zero.
            float factor = duration == 0 ? 0 : (selfTime / duration);

            if (tiling || offset)
            {
                Vector2 mainTextureScale = renderer.sharedMaterial.mainTextureScale;
                Vector2 mainTextureOffset = renderer.sharedMaterial.mainTextureOffset;
                // Starts from the material's current scale and offset so that a disabled half
                // keeps its value, packed as (scaleX, scaleY, offsetX, offsetY), the layout Unity
                // uses for _ST vectors.
                Vector4 value = new Vector4(mainTextureScale.x, mainTextureScale.y, mainTextureOffset.x, mainTextureOffset.y);

                if (tiling)
                {
                    value.x = tilingX.GetValue(factor);
                    value.y = tilingY.GetValue(factor);
                }

                if (offset)
                {
                    value.z = offsetX.GetValue(factor);
                    value.w = offsetY.GetValue(factor);
                }

                ModifyVector("_MainTex_ST", value);
            }

            for (int i = 0; i < propertyDatas.Length; ++i)
            {
                PropertyData data = propertyDatas[i];
                switch (data.type)
                {
                    case PropertyType.Color:
                        ModifyColor(data.name, data.colorValue.GetValue(factor));
                        break;
                    case PropertyType.Vector:
                        ModifyVector(data.name, data.vectorValue.Value);
                        break;
                    case PropertyType.Float:
                        ModifyFloat(data.name, data.floatValue.GetValue(factor));
                        break;
                    case PropertyType.Range:
                        ModifyFloat(data.name, data.floatValue.GetValue(factor));
                        break;
                    case PropertyType.Texture:
                        // An object that is not a Texture becomes null through the as cast.
                        ModifyTexture(data.name, data.textureValue.Value as Texture);
                        break;
                    default:
                        break;
                }
            }

            // Called once after every property, so all changes queued for this frame are committed
            // together.
            ApplyModify();
        }
    }
}

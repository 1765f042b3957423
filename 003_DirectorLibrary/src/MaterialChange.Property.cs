/*
 * Writes a single material property from a MaterialModifier.PropertyData entry, picking the
 * Material setter and the data field that match its type.
 */
using UnityEngine;

namespace DirectorLibrary
{
    public partial class MaterialChange
    {
        /// <summary>
        /// Sets one property of the material from its data, by the data's kind.
        /// </summary>
        private static void SetProperty(MaterialModifier.PropertyData data, Material material)
        {
            // A kind not listed below leaves the material untouched.
            switch (data.type)
            {
                case MaterialModifier.PropertyType.Color:
                    material.SetColor(data.name, data.colorValue.Value);
                    break;
                case MaterialModifier.PropertyType.Vector:
                    material.SetVector(data.name, data.vectorValue.Value);
                    break;
                case MaterialModifier.PropertyType.Float:
                // Range properties are plain floats on the material, so they share the float
                // setter.
                case MaterialModifier.PropertyType.Range:
                    material.SetFloat(data.name, data.floatValue.Value);
                    break;
                case MaterialModifier.PropertyType.Texture:
                    // A texture value that is not a Texture becomes null, so the property is set
                    // to no texture.
                    material.SetTexture(data.name, data.textureValue.Value as Texture);
                    break;
            }
        }
    }
}

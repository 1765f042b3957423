/*
 * A MaskableGraphic that clears its mesh, so it draws nothing yet can still be hit by UI raycasts
 * over its rect.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 1） 可用于按钮镂空
/// 2） 可用于扩大或缩小按钮的点击范围, 比如扩大原始边界下来
/// </summary>
namespace ExtraFoundation.Components
{
    [AddComponentMenu("MelvaLio/Extra/Empty4Raycast")]
    public sealed class Empty4Raycast : MaskableGraphic
    {
        internal Empty4Raycast() { useLegacyMeshGeneration = false; }

		protected override void OnPopulateMesh(VertexHelper toFill)
		{
			// With no vertices there is no visible geometry.
			toFill.Clear();
		}
    }
}

/*
 * A Graphic whose mesh is cleared each rebuild, so it renders nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
	public class EmptyGraphic : Graphic
	{
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}
	}
}

/*
 * Inspector component that only stores four 2D corner points, left and right by top and bottom,
 * and has no behaviour of its own.
 */
using UnityEngine;

namespace ExtraFoundation
{
	namespace Components
	{
		[AddComponentMenu("MelvaLio/Extra/Box Ruler")]
		public class BoxRuler:MonoBehaviour
		{
			public Vector2                      leftTop = Vector2.zero;
			public Vector2                      leftBottom = Vector2.zero;
			public Vector2                      rightTop = Vector2.zero;
			public Vector2                      rightBottom = Vector2.zero;
			
			
		}



	}
}

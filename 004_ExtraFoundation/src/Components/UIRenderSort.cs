/*
 * Sets a sorting layer and sorting order on this object's Renderer, or on every Renderer beneath
 * it, on Start, on each inspector edit, and whenever ResortingOrder takes a new value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ExtraFoundation
{
	namespace Components
	{
		[DisallowMultipleComponent]
		public class UIRenderSort : MonoBehaviour
		{
			[SerializeField] int         sortingLayerID = 0;
			[SerializeField] int         resortingOrder = 0;
			[SerializeField] bool        includeChild = false;
			
			public int ResortingOrder	{ 
				get { return resortingOrder; } 
				set
				{
					// An unchanged value returns early, so the hierarchy is not walked again for
					// nothing.
					if(value == resortingOrder)
						return;

					resortingOrder = value; 
					Setting();
				}
			}


			/// <summary>
			/// A reused buffer that is cleared after each pass, so it holds no renderer references
			/// between calls.
			/// </summary>
			List<Renderer> list = new List<Renderer>();
			public void Start()
			{
				Setting();
			}

			void OnValidate()
			{
				Setting();
			}

			private void Setting()
			{
				if(includeChild)
				{
					// Passing true also collects renderers on inactive children.
					GetComponentsInChildren<Renderer>(true, list);
					for(int i = 0; i < list.Count; i++)
					{
						list[i].sortingLayerID = sortingLayerID;
						list[i].sortingOrder = resortingOrder;
					}

					list.Clear();
				}
				else
				{
					Renderer r = GetComponent<Renderer>();
					// Without a Renderer on this object, nothing is changed.
					if(null == r)
						return;

					r.sortingLayerID = sortingLayerID;
					r.sortingOrder = resortingOrder;
				}

			}
		}
	}
}

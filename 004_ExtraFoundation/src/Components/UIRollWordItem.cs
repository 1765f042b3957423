/*
 * A UI Text subclass that adds no members, giving a distinct component type.
 */
using UnityEngine;

namespace ExtraFoundation
{
	namespace Components
	{
		public class UIRollWordItem : UnityEngine.UI.Text
		{
		}
	}
}

/*
 * Animer subclass whose per-frame and completion steps are empty, so playing it only raises the
 * base Animer events.
 */
using UnityEngine;

namespace CoreFoundation.Atomic
{
	public class Rotater : Animer
	{
		public Rotater()
		{

		}

		public Rotater(Vector3 axis, float angle, float speed)
		{
		}

		protected override void DoUpdate()
		{
		}

		protected override void DoCompleted()
		{
		}
	}
}

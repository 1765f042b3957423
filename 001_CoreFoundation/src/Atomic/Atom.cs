/*
 * Base unit for the per-frame loop: Update raises UpdateEvent to its subscribers and ClearEvent
 * drops them.
 */
using UnityEngine;

namespace CoreFoundation.Atomic
{
	public abstract class Atom
	{
		public event System.Action<Atom> UpdateEvent;

		public Atom()
		{
		}

		public virtual void Update()
		{
			if (null != UpdateEvent)
				UpdateEvent(this);
		}

		public virtual void ClearEvent()
		{
			UpdateEvent = null;
		}
	}
}

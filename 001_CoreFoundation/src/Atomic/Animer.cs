/*
 * Base for frame-driven animations built on Atom. Play sets Playing and raises BeginEvent, and
 * while Playing each Update runs the subclass step DoUpdate and then raises Atom's UpdateEvent.
 * Complete runs DoCompleted and then raises CompletedEvent, while Stop raises CompletedEvent
 * without calling DoCompleted.
 */
using UnityEngine;

namespace CoreFoundation.Atomic
{
	public abstract class Animer : Atom
	{
		protected abstract void DoUpdate();
		protected abstract void DoCompleted();

		public bool Playing { get; private set; }
		public bool Completed { get; private set; }

		public event System.Action<Animer> BeginEvent;
		public event System.Action<Animer> CompletedEvent;

		public void Play()
		{
			Playing = true;
			Completed = false;
			if (null != BeginEvent)
				BeginEvent(this);
		}

		public void Stop()
		{
			Playing = false;
			if (null != CompletedEvent)
				CompletedEvent(this);
			Completed = true;
		}

		public void Complete()
		{
			Playing = false;
			Completed = true;
			DoCompleted();
			if (null != CompletedEvent)
				CompletedEvent(this);
		}

		public override void Update()
		{
			// A stopped or completed animer skips both its step and UpdateEvent, so handlers on
			// UpdateEvent only see playing frames.
			if (Playing)
			{
				DoUpdate();
				base.Update();
			}
		}

		public override void ClearEvent()
		{
			base.ClearEvent();
			CompletedEvent = null;
			BeginEvent = null;
		}
	}
}

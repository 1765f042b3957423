/*
 * Clip that ties each of its five callbacks to its own serialized event agent: enter, stay, exit,
 * reverse enter and reverse exit. Each agent is dispatched after the base handler runs, and unset
 * agents are skipped.
 */
using UnityEngine;
using CoreFoundation;

namespace Director
{
	[DirectorGraph("Event/Event Clip", typeof(DirectorGlobalTrack))]
	public class DirectorEventClip : DirectorClip
	{
		[SerializeField]
		private UEventAgent enter = null;
		[SerializeField]
		private UEventAgent stay = null;
		[SerializeField]
		private UEventAgent exit = null;
		[SerializeField]
		private UEventAgent reverseEnter = null;
		[SerializeField]
		private UEventAgent reverseExit = null;

		protected override void OnEnter()
		{
			base.OnEnter();
			if (enter != null) { enter.Dispatch(); }
		}

		protected override void OnExit()
		{
			base.OnExit();
			if (exit != null) { exit.Dispatch(); }
		}

		/// <summary>
		/// Fires on every stay call the clip receives, not once per pass through the clip.
		/// </summary>
		protected override void OnStay(float selfTime)
		{
			base.OnStay(selfTime);
			if (stay != null) { stay.Dispatch(); }
		}

		protected override void OnReverseEnter()
		{
			base.OnReverseEnter();
			if (reverseEnter != null) { reverseEnter.Dispatch(); }
		}

		protected override void OnReverseExit()
		{
			base.OnReverseExit();
			if (reverseExit != null) { reverseExit.Dispatch(); }
		}
	}
}

/*
 * Action that, after its base handling, dispatches one serialized event agent when triggered and
 * another when reversed; an unset agent is skipped.
 */
using UnityEngine;
using CoreFoundation;

namespace Director
{
	[DirectorGraph("Event/Event Action", typeof(DirectorGlobalTrack))]
	public class DirectorEventAction : DirectorAction
	{
		[SerializeField]
		private UEventAgent trigger = null;
		[SerializeField]
		private UEventAgent reverse = null;

		protected override void OnTrigger()
		{
			base.OnTrigger();
			if (trigger != null) { trigger.Dispatch(); }
		}

		protected override void OnReverse()
		{
			base.OnReverse();
			if (reverse != null) { reverse.Dispatch(); }
		}
	}
}

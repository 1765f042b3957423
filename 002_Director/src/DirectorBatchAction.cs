/*
 * Action that passes each lifecycle call on to the DirectorGraph components on its direct child
 * transforms, keeping sibling order. Children are rescanned on every access until the action is
 * optimized, and read from childrenCache afterwards. Triggering fires child actions and runs each
 * child clip in one instant. Reversing walks the children backwards and does the same with their
 * reverse calls. Condition changes are pushed down to every child.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Director
{
	[AddComponentMenu("")]
	[DirectorGraph("Misc/Batch Action", typeof(DirectorTrack))]
	public class DirectorBatchAction : DirectorAction
	{
		/// <summary>
		/// Null until OnOptimize fills it, and only read once Optimized is true.
		/// </summary>
		private DirectorGraph[] childrenCache = null;

		public DirectorGraph[] Children
		{
			get
			{
				if (Optimized) { return childrenCache; }
				else return GetChildren();
			}
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			var ds = Children;
			for (int i = 0; i < ds.Length; ++i)
			{
				// Passing this action as parent puts the children under it in their Condition,
				// GetGroup and GetPriority walks.
				ds[i].Initialize(player, this);
			}
		}

		protected override void OnShutdown()
		{
			// Children shut down before this action, the opposite of OnInitialize's order; OnStop
			// likewise stops children first.
			var ds = Children;
			for (int i = 0; i < ds.Length; ++i)
			{
				ds[i].Shutdown();
			}
			base.OnShutdown();
		}


		protected override void OnPlay()
		{
			base.OnPlay();
			var ds = Children;
			for (int i = 0; i < ds.Length; ++i)
			{
				ds[i].Play();
			}
		}

		protected override void OnStop()
		{
			var ds = Children;
			for (int i = 0; i < ds.Length; ++i)
			{
				ds[i].Stop();
			}
			base.OnStop();
		}

		protected override void OnOptimize()
		{
			if (Optimized) { return; }
			childrenCache = GetChildren();
			var ds = Children;
			for (int i = 0; i < ds.Length; ++i)
			{
				// Children build their priority and group caches before this action finishes its
				// own Optimize.
				ds[i].Optimize();
			}
			base.OnOptimize();
		}

		protected override void OnRefresh()
		{
			var ds = Children;
			for (int i = 0; i < ds.Length; ++i)
			{
				ds[i].Refresh();
			}
			base.OnRefresh();
		}

		protected override void OnTrigger()
		{
			base.OnTrigger();
			var ds = Children;
			for (int i = 0; i < ds.Length; ++i)
			{
				var drt = ds[i];

				if (drt is DirectorAction)
				{
					var dra = drt as DirectorAction;
					dra.DoTrigger();
				}
				else if (drt is DirectorClip)
				{
					var drc = drt as DirectorClip;
					drc.DoEnter();
					// Each child clip is squeezed into one instant: enter, a single stay at the
					// clip's end, then exit.
					drc.DoStay(drc.Duration);
					drc.DoExit();
				}
			}
		}

		protected override void OnReverse()
		{
			base.OnReverse();
			var ds = Children;
			// Last to first, mirroring the order OnTrigger uses.
			for (int i = ds.Length - 1; i >= 0; --i)
			{
				var drt = ds[i];

				if (drt is DirectorAction)
				{
					var dra = drt as DirectorAction;
					dra.DoReverse();
				}
				else if (drt is DirectorClip)
				{
					var drc = drt as DirectorClip;
					drc.DoReverseEnter();
					// Stays at time 0, the clip's start, matching the end-time stay in OnTrigger.
					drc.DoStay(0);
					drc.DoReverseExit();
				}
			}
		}

		/// <summary>
		/// Only direct children are scanned, and one DirectorGraph is taken from each. Children
		/// without one are skipped, so the result may be an empty array.
		/// </summary>
		private DirectorGraph[] GetChildren()
		{
			var childrenList = new List<DirectorGraph>();
			for (int i = 0; i < transform.childCount; ++i)
			{
				var child = transform.GetChild(i);
				var graph = child.GetComponent<DirectorGraph>();
				if (graph == null) { continue; }
				childrenList.Add(graph);
			}
			return childrenList.ToArray();
		}

		protected override void OnConditionChanged(bool activated)
		{
			base.OnConditionChanged(activated);
			var children = Children;
			for (int i = 0; i < children.Length; ++i)
			{
				// Pushed straight to each child without its own Condition check, so a child hears
				// the change even if it is disabled itself.
				children[i].OnParentConditionChanged(activated);
			}
		}
	}
}

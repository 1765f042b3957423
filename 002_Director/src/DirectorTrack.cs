/*
 * Groups the DirectorGraph components found on the direct children of its transform and forwards
 * every lifecycle call, tick and condition change to them. Initialize, Refresh, Tick and Resume
 * run the base step first and then the children, while Shutdown, Pause, Optimize and Bake visit
 * the children before the base step. Children rescans the hierarchy on each access until
 * OnOptimize stores the list in childrenCache.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Director
{
	public abstract class DirectorTrack : DirectorContainer
	{
		#region Fields (1)

		/// <summary>
		/// Filled only by OnOptimize and returned by Children once Optimized is true, so children
		/// added after that are not picked up.
		/// </summary>
		private DirectorGraph[] childrenCache = null;

		#endregion Fields

		#region Properties (1)

		public DirectorGraph[] Children
		{
			get
			{
				return Optimized ?
					this.childrenCache : this.GetChildren();
			}
		}

		#endregion Properties

		#region Methods (11)

		// Protected Methods (9) 

		protected override void OnInitialize()
		{
			base.OnInitialize();

			foreach (var child in this.Children) {
				child.Initialize(this.player, this);
			}
		}
		protected override void OnShutdown()
		{
			foreach (var child in this.Children) {
				child.Shutdown();
			}

			base.OnShutdown();
		}
		protected override void OnRefresh()
		{
			base.OnRefresh();

			foreach (var child in this.Children) {
				child.Refresh();
			}
		}
		protected override void OnTick(float playbackTime)
		{
			base.OnTick(playbackTime);

			var children = this.Children;

			foreach (var child in children) {
				child.Tick(playbackTime);
			}
		}
		protected override void OnPause()
		{
			foreach (var child in this.Children) {
				child.Pause();
			}

			base.OnPause();
		}

		protected override void OnResume()
		{
			base.OnResume();
			foreach (var child in this.Children) {
				child.Resume();
			}
		}

		protected override void OnOptimize()
		{
			// Returns early when already optimized, so the cache is not rebuilt and children are
			// not optimized again.
			if (this.Optimized) {
				return;
			}
			// cache for performance
			this.childrenCache = this.GetChildren();

			foreach (var child in this.Children) {
				child.Optimize();
			}

			base.OnOptimize();
		}
		protected override void OnBake()
		{
			foreach (var child in this.Children) {
				child.Bake();
			}

			base.OnBake();
		}
		protected override void OnConditionChanged(bool activated)
		{
			// apply base
			base.OnConditionChanged(activated);

			foreach (var child in this.Children) {
				child.OnParentConditionChanged(activated);
			}
		}

		// Internal Methods (1) 

		internal override void GetGraphList(List<DirectorGraph> graphList)
		{
			graphList.AddRange(this.Children);
		}

		// Private Methods (1) 

		private DirectorGraph[] GetChildren()
		{
			// remove dirty data
			List<DirectorGraph> childrenList = new List<DirectorGraph>();

			// Scans only direct children, in sibling order, and skips those without a
			// DirectorGraph component; a track with no such children yields an empty array.
			for (var i = 0; i < this.transform.childCount; i++) {
				Transform node = this.transform.GetChild(i);
				DirectorGraph graph = node.GetComponent<DirectorGraph>();
				if (graph == null) {
					continue;
				}
				childrenList.Add(graph);
			}

			return childrenList.ToArray();
		}

		#endregion Methods
	}
}

/*
 * Base MonoBehaviour for director objects. Initialize sets the player and parent links, and each
 * public lifecycle call wraps a virtual hook. Optimize caches the priority and the owning group,
 * then calls Refresh, which runs OnRefresh only once the object is optimized. Condition walks the
 * parent chain looking for a disabled component or an inactive game object, and raises
 * OnConditionChanged when the result flips; Tick, Pause and Resume do nothing while it is false.
 */
using System;
using UnityEngine;
using CoreFoundation;
using CoreFoundation.Utilities;

namespace Director
{
	public abstract class DirectorObject : MonoBehaviour
	{
		protected GameObject go = null;
		protected DirectorObject parent = null;
		protected DirectorPlayer player = null;

		private DirectorGroup groupCache = null;
		private uint priority = 0;
		private bool lastActivated = true;
		private bool isInitialized = false;
		private bool optimized = false;
		private bool inRefreshing = false;
		private bool inStopping = false;

		#region Public Properties

		public DirectorObject Parent
		{
			get { return parent; }
		}

		public DirectorPlayer Player
		{
			get { return player; }
		}

		public Transform Target
		{
			get
			{
				// Uses the cached group after Optimize and looks it up otherwise. Only an actor
				// group supplies a transform; any other group, or none, gives null.
				var parent = groupCache;
				if (!optimized)
				{
					parent = GetGroup();
				}

				if (parent is DirectorActorGroup)
				{
					var actorGroup = parent as DirectorActorGroup;
					return actorGroup.GetTarget();
				}
				else
				{
					return null;
				}
			}
		}

		public uint Priority
		{
			get
			{
				// Cached by Optimize, otherwise computed again on each read.
				if (optimized) { return priority; }
				return GetPriority();
			}
		}

		public bool Optimized
		{
			get { return optimized; }
		}

		public int Ordinal
		{
			get { return transform.GetSiblingIndex(); }
		}

		public virtual bool IsInitialized
		{
			get { return isInitialized; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// 初始化;
		/// </summary>
		public void Initialize(DirectorPlayer player, DirectorObject parent)
		{
			this.player = player;
			this.parent = parent;
			this.go = gameObject;
			// The player, parent and go fields are all set before OnInitialize, so overrides can
			// rely on them.
			player.LinkVariables(this);

			OnInitialize();
			// Set only after OnInitialize returns.
			isInitialized = true;
		}

		/// <summary>
		/// 析构，释放资源和内存.
		/// </summary>
		public void Shutdown()
		{
			OnShutdown();
		}

		public void Play()
		{
			OnPlay();
		}

		public void Stop()
		{
			inStopping = true;
			OnStop();
			inStopping = false;
		}

		public void Refresh()
		{
			// Before Optimize this does nothing, so OnRefresh never sees an unoptimized object.
			if (optimized)
			{
				inRefreshing = true;
				OnRefresh();
				inRefreshing = false;
			}
		}

		public virtual void Tick(float playbackTime)
		{
			if (!Condition) { return; }
			OnTick(playbackTime);
		}

		/// <summary>
		/// 使用缓存来优化性能.
		/// </summary>
		public void Optimize()
		{
			if (optimized) { return; }

			// OnOptimize runs while optimized is still false, so priority and group are computed
			// live here. The closing Refresh then gets past its optimized check.
			OnOptimize();
			priority = GetPriority();
			groupCache = GetGroup();
			optimized = true;
			Refresh();
		}

		/// <summary>
		/// 业务流程的烘焙.
		/// </summary>
		public void Bake()
		{
			OnBake();
		}

		public void Pause()
		{
			if (!Condition) { return; }
			OnPause();
		}

		public void Resume()
		{
			if (!Condition) { return; }
			OnResume();
		}

		public void ApplyAsset(UnityEngine.Object dependentObject)
		{
			OnAsset(dependentObject);
		}

		#endregion

		#region Protected Methods

		protected bool InRefreshing
		{
			get { return inRefreshing; }
		}

		protected bool InStopping
		{
			get { return inStopping; }
		}

		protected bool Condition
		{
			get
			{
				bool activated = true;
				DirectorObject parent = this;
				// Comparing as object makes this a plain reference check, bypassing Unity's
				// overloaded null equality.
				while ((object)parent != null)
				{
					if (!parent.enabled || !parent.gameObject.activeSelf)
					{
						activated = false;
						break;
					}

					parent = parent.parent;
				}

				// lastActivated starts true, so the first read that finds the chain inactive
				// raises OnConditionChanged. A read that finds no change raises nothing.
				if (activated != lastActivated)
				{
					lastActivated = activated;
					OnConditionChanged(activated);
				}

				return activated;
			}
		}

		/// <summary>
		/// Passes the change to the hook without touching lastActivated, so the object's own next
		/// Condition read still compares against its last self-seen state.
		/// </summary>
		internal void OnParentConditionChanged(bool activated)
		{
			OnConditionChanged(activated);
		}

		protected virtual UnityEngine.Transform GetTarget()
		{
			return null;
		}

		protected virtual void OnInitialize()
		{
		}

		protected virtual void OnShutdown()
		{
		}

		protected virtual void OnPlay()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnRefresh()
		{
		}

		protected virtual void OnTick(float playbackTime)
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnOptimize()
		{
		}

		protected virtual void OnBake()
		{
		}

		protected virtual void OnAsset(UnityEngine.Object dependentObject)
		{
		}

		protected virtual void OnConditionChanged(bool activated)
		{
		}

		private DirectorGroup GetGroup()
		{
			DirectorObject parent = this;
			// Starts with this object, so a group returns itself; the result is null when no group
			// is on the chain.
			while (!(parent is DirectorGroup) && parent != null)
			{
				parent = parent.parent;
			}

			return parent as DirectorGroup;
		}

		/// <summary>
		/// Packs each level's sibling slot into 6 bits, with self lowest, so lower ordinals rank
		/// higher. Each field holds 0..63, so sibling indices must stay below 64. Ordinal 1 under a
		/// root at ordinal 0 gives 62 | 63&lt;&lt;6 = 4094, shifted left by 20. More than five
		/// levels logs and returns 0.
		/// </summary>
		protected virtual uint GetPriority()
		{
			int levels = 0;
			int bitCount = 6;
			int maxLevels = 5;
			uint maxValue = (uint)(1 << bitCount) - 1;
			uint value = 0u;
			DirectorObject parent = this;
			while ((object)parent != null)
			{
				levels += 1;
				if (levels > maxLevels)
				{
					Log.Exception(new Exception(string.Format("Max level is {0}.", maxLevels)));
					return 0u;
				}

				uint siblingValue = (maxValue - (uint)parent.Ordinal);
				value |= siblingValue << (levels - 1) * bitCount;
				parent = parent.parent;
			}

			// Left-aligning puts the root's field in the top bits, so objects at different depths
			// compare root first and a shallower object's unused low bits are zero.
			value = value << (32 - levels * bitCount);
			return value;
		}

		#endregion
	}
}

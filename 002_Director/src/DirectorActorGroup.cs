/*
 * Binds a director group to a scene Transform chosen through a serialized object agent. GetTarget
 * resolves the agent to a Transform and falls back to the base class's target when that fails.
 * After Optimize it serves the result from targetCache, and OnRefresh rebuilds that cache. Outside
 * play mode the target is stored in a snapshot on play and restored on stop.
 */
using System;
using UnityEngine;
using CoreFoundation;
using CoreFoundation.Utilities;

namespace Director
{
	[AddComponentMenu("")]
	[DirectorIcon("sv_icon_dot9_pix16_gizmo")]
	[DirectorContainer("Actor Group", typeof(DirectorFolderGroup))]
	public class DirectorActorGroup : DirectorGroup
	{
		[SerializeField]
		[UOAType(typeof(Transform))]
		[DirectorRequiredField]
		private UObjectAgent targetAgent = new UObjectAgent();
		/// <summary>
		/// Written by OnPlay and read back by OnStop, and only outside play mode.
		/// </summary>
		private UObjectSnapshot componentSnapshot = new UObjectSnapshot(null, new Type[] { typeof(DirectorObject) }, true);
		private Transform targetCache = null;

		public UObjectAgent TargetAgent
		{
			get { return targetAgent; }
		}

		protected override void OnRefresh()
		{
			targetAgent.Refresh();
			// Refresh runs this only once the object is optimized and with InRefreshing set, so
			// GetTarget takes its resolving branch here and rewrites the cache.
			targetCache = GetTarget();

			base.OnRefresh();
		}

		protected override void OnPlay()
		{
			base.OnPlay();
			// TIP: You should not store any components at runtime;
			if (!Application.isPlaying)
			{
				// Stored after the base play work; OnStop restores before its base work, so the
				// two mirror each other.
				componentSnapshot.Store(Target, false);
			}
		}

		protected override void OnStop()
		{
			// TIP: You should not restore any components at runtime;
			if (!Application.isPlaying)
			{
				componentSnapshot.Restore();
			}

			base.OnStop();
		}

		protected override Transform GetTarget()
		{
			// Before Optimize, and during Refresh, the target is resolved again so agent changes
			// are picked up.
			if (Optimized && !InRefreshing)
			{
				return targetCache;
			}
			else
			{
				targetCache = targetAgent.Object as Transform;
				if (targetCache == null)
				{
					targetCache = base.GetTarget();
				}

				return targetCache;
			}
		}
	}
}

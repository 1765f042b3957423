/*
 * A timeline clip that drives the CurvePath on the same object with clip time instead of the
 * path's own Update. OnCaching starts the path with EditorPlay, OnStay passes clip-local time to
 * Run, OnReverseEnter primes backward playback, and OnRestoring restores the target's starting
 * pose. All of these except OnStay first hand this clip's target to the path.
 */
using CoreFoundation;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
	[AddComponentMenu("")]
	[DirectorGraph("Path",typeof(PathTrack))]
	[RequireComponent(typeof(CurvePath))]
	public class PathClip : DirectorScaleableClip
	{
		[SerializeField]
		[UOAType(typeof(Transform))]
		private UObjectAgent targetObject = new UObjectAgent();

		private CurvePath path;
		public CurvePath Path
		{
			get { return GetPath(); }
		}
		public Transform TargetObject
		{
			get { return targetObject.Object as Transform; }
		}
		protected override void OnCaching ()
		{
			base.OnCaching ();
			CurvePath path = GetPath();
			if (path == null)
			{
				return;
			}
			path.MoveObject = targetObject;
			path.EditorPlay();
			// EditorPlay marks the path as playing; the clip moves it by Run, not its own Update.
			path.enabled = false;
		}
		protected override void OnRestoring()
		{
			CurvePath path = GetPath();
			if (path != null)
			{
				path.MoveObject = targetObject;
				path.EditorStop();
			}
			base.OnRestoring();
		}
		protected override void OnReverseEnter ()
		{
			base.OnReverseEnter ();
			CurvePath path = GetPath();
			if (path == null)
			{
				return;
			}
			path.MoveObject = targetObject;
			path.OnReverseEnter();
		}
		protected override void OnStay(float selfTime)
		{
			base.OnStay(selfTime);
			CurvePath path = GetPath();
			if (path == null)
			{
				return;
			}
			path.Run(selfTime);
		}
		protected override void OnOptimize()
		{
			path = GetComponent<CurvePath>();
			base.OnOptimize ();
		}
		/// <summary>
		/// After OnOptimize, the component found there is reused; before that, each call looks it
		/// up again.
		/// </summary>
		private CurvePath GetPath()
		{
			if (Optimized)
			{
				return path;
			}
			return GetComponent<CurvePath>();
		}
	}
}

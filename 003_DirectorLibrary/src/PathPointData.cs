/*
 * Holds the serialized settings of one path point that CurvePath reads: its position, when it is
 * reached, how the segment leaving it is shaped and timed, which way the target faces, and an
 * event dispatched on entry. With ApplyDefault set, CurvePath takes facing, look target, target
 * position and smoothness from its own defaults instead.
 */
using UnityEngine;
using System;
using DirectorLibrary;
using CoreFoundation;

namespace DirectorLibrary
{
	[Serializable()]
	public class PathPointData
	{
		[SerializeField]
		private bool applyDefault = false;
		[SerializeField]
		private string tag = string.Empty;
		/// <summary>
		/// Fraction of LoopDuration at which the point is reached; points must stay in ascending
		/// order of it.
		/// </summary>
		[SerializeField]
		[Range(0f, 1f)]
		private float startTimeSub = 1f;
		/// <summary>
		/// Fraction of LoopDuration taken off the travel time of the segment starting here, spent
		/// holding at that segment's end.
		/// </summary>
		[SerializeField]
		private float stayTimeSub = 0f;
		/// <summary>
		/// Under DesignatedSpeed, the start speed of the segment leaving this point and the end
		/// speed of the one arriving.
		/// </summary>
		[SerializeField]
		private float speed = 0f;
		[SerializeField]
		private CurvePath.PointType pointType = CurvePath.PointType.Liner;
		[SerializeField]
		private Vector3 position;
		[SerializeField]
		private CurvePath.RunForwardType forwardType = CurvePath.RunForwardType.LookAtPosition;
		[SerializeField]
		[UOAType(typeof(Transform))]
		private UObjectAgent target = new UObjectAgent();
		[SerializeField]
		private Vector3 targetPos = Vector3.zero;
		[SerializeField]
		[Range(0f, 1f)]
		private float smoothness = 0.3f;
		/// <summary>
		/// Length of the segment starting here, used only under DesignatedSpeed to turn distance
		/// into a fraction.
		/// </summary>
		[SerializeField]
		private float pathLength = 0f;
		[SerializeField]
		private UEventAgent cEvent = new UEventAgent();
		public bool ApplyDefault
		{
			get { return applyDefault; }
			set { applyDefault = value; }
		}
		
		public CurvePath.PointType PointType
		{
			get { return pointType; }
			set { pointType = value; }
		}
		
		public Vector3 Position
		{
			get
			{
				return position;
			}
			set
			{
				position = value; 
			}
		}

		public float PathLength
		{
			get { return pathLength; }
			set { pathLength = value; }
		}

		public float StartTimeSub
		{
			get { return startTimeSub; }
			set { startTimeSub = value; }
		}

		public float StayTimeSub
		{
			get { return stayTimeSub; }
			set { stayTimeSub = value; }
		}
		
		public float Speed
		{
			get { return speed; }
			set { speed = value; }
		}

		public Transform Target
		{
			get { return target.Object as Transform; }
		}

		public CurvePath.RunForwardType ForwardType
		{
			get { return forwardType; }
		}

		public Vector3 TargetPos
		{
			get { return targetPos; }
		}
		public string Tag
		{
			get { return tag; }
		}
		public float Smoothness
		{
			get { return smoothness; }
		}
		public UEventAgent CEvent
		{
			get { return cEvent; }
		}
	}
}

/*
 * Moves a target Transform along a list of points over time. It is driven either by its own Update
 * after Play, or by Run(time) from outside, such as PathClip. Each OnPathUpdate first fires point
 * events and records entry rotations for points whose start times were crossed since lastTime,
 * scanning forward or backward. It then folds the time into one pass by loop type, finds the
 * current segment, and sets position (a straight lerp or a four-point curve from GetParamer) and
 * rotation (a lerp from the recorded entry rotation toward the point's facing). EditorPlay must
 * come before updates: it resets the clock, records the starting pose that EditorStop restores,
 * and clears the recorded rotations.
 */
using System.Collections.Generic;
using Director;
using DirectorLibrary;
using CoreFoundation;
using System;
using UnityEngine;

namespace DirectorLibrary
{
	public class CurvePath : MonoBehaviour
	{
		public enum PathType
		{
			RelativePath,
			AbsolutePath,
		}

		public enum PointType
		{
			Liner = 1,
			Curve,
		}

		public enum RunForwardType
		{
			LookAtPosition,
			FixedDirection,
			RunForward,
			LookAtTarget,
			TargetForward,
		}

		public enum SpeedType
		{
			DesignatedSpeed,
			FreeSpeed,
		}

		/// <summary>
		/// RelativePath replays the point shape from the target's starting pose; AbsolutePath
		/// places the target at the points' own positions.
		/// </summary>
		[SerializeField]
		private PathType pathType = PathType.RelativePath;
		/// <summary>
		/// FreeSpeed maps segment time linearly; DesignatedSpeed derives distance from the points'
		/// Speed and PathLength.
		/// </summary>
		[SerializeField]
		private SpeedType speedType = SpeedType.FreeSpeed;
		[SerializeField]
		private DirectorLoopType loopType = DirectorLoopType.Normal;
		/// <summary>
		/// Seconds in one pass; point StartTimeSub fractions are multiplied by LoopDuration, which
		/// equals this in Normal mode.
		/// </summary>
		[SerializeField]
		private float pathTime = 1f;
		[SerializeField]
		[Range(0f, 1f)]
		private float timeScale = 1f;
		/// <summary>
		/// Only matters with AbsolutePath: the first segment starts from the target's recorded
		/// position, and the first entry keeps its recorded rotation.
		/// </summary>
		[SerializeField]
		private bool isSmoothnessBegin = false;
		[SerializeField]
		[UOAType(typeof(Transform))]
		private UObjectAgent target = new UObjectAgent();
		/// <summary>
		/// Must be ordered by ascending StartTimeSub, since LocatePathPoint and the event scans
		/// stop at the first point past the time; a segment needs at least two points.
		/// </summary>
		[SerializeField]
		List<PathPointData> points = new List<PathPointData>();

		/// <summary>
		/// These defaults replace a point's own facing settings when its ApplyDefault is set.
		/// </summary>
		[SerializeField]
		private RunForwardType defaultForwardType = RunForwardType.LookAtPosition;
		[SerializeField]
		[UOAType(typeof(Transform))]
		private UObjectAgent defaultTarget = new UObjectAgent();
		[SerializeField]
		private Vector3 defaultTargetPos = Vector3.zero;
		[SerializeField]
		[Range(0f, 1f)]
		private float defaultSmoothness = 1f;
		
		private bool isPlay = false;
		/// <summary>
		/// Holds the rotation recorded when each point is entered, in slots chosen by
		/// GetInitForwardSaveIndex. UpdateTargetForward reads the slot for the current segment, so
		/// its point must have been entered first.
		/// </summary>
		private List<Quaternion> initForwards = new List<Quaternion>();

		/// <summary>
		/// Absolute time since play; lastTime is the time of the previous update, and comparing the
		/// two decides the scan direction.
		/// </summary>
		private float currentTime = 0f;
		private float lastTime = 0f;

		/// <summary>
		/// Position before this update's move, so RunForward facing follows the frame's
		/// displacement.
		/// </summary>
		private Vector3 prePosition;
		private Vector3 originalPosition;
		private Quaternion originalRatation;

		public DirectorLoopType LoopType
		{
			get { return loopType; }
			set { loopType = value; }
		}

		public PathType PType
		{
			get { return pathType; }
		}

		public SpeedType SType
		{
			get { return speedType; }
		}

		public List<PathPointData> Points
		{
			get { return points; }
		}

		public int Count
		{
			get { return points.Count; }
		}

		public float LoopDuration
		{
			get
			{
				// Normal mode ignores timeScale.
				if (LoopType == DirectorLoopType.Normal)
				{
					return pathTime;
				}
				
				return pathTime * timeScale;
			}
			set
			{
				// Clamps against the current pathTime, so in Normal mode the path can only
				// shorten; pathTime becomes the value and timeScale 1. In other modes, pathTime 4
				// and value 2 give timeScale 0.5 and LoopDuration 2.
				value = Mathf.Clamp(value, 0f, pathTime);
				if (LoopType == DirectorLoopType.Normal)
				{
					pathTime = value;
				}
				timeScale = value / pathTime;
			}
		}

		public float PathTime
		{
			get { return pathTime; }
		}

		public UObjectAgent MoveObject
		{
			get { return target; }
			set { target = value; }
		}
		public UObjectAgent DefaultLookTarget
		{
			get { return defaultTarget; }
		}

		public float TimeScale
		{
			get { return timeScale; }
		}

		public int ExecuteId { get; set; }
        /// <summary>
        /// 播放路径 
        /// </summary>
		public void Play()
		{
			// Returns early while already playing, so a repeated call doesn't restart the clock.
			if (isPlay || Target == null)
			{
				return;
			}
			EditorPlay();
			isPlay = true;
		}
		/// <summary>
		/// 停止路径
		/// </summary>
		public void Stop()
		{
			if (!isPlay)
			{
				return;
			}
			// Restores the starting pose first, then lets PathManager disable the object and
			// report ExecuteId.
			EditorStop();
			PathManager.Instance.Stop(ExecuteId, this);
			isPlay = false;
		}
		/// <summary>
		/// 编辑状态播放路径
		/// </summary>
		public void EditorPlay()
		{
			if (Target == null || isPlay)
			{
				return;
			}
			isPlay = true;
			currentTime = 0.0f;
			// -1 lets a point with start time 0 fire on the first update, because the forward scan
			// needs start > lastTime.
			lastTime = -1.0f;
			originalPosition = Target.position;
			originalRatation = Target.rotation;
			initForwards.Clear();
		}
		/// <summary>
		///编辑状态停止路径 
		/// </summary>
		public void EditorStop()
		{
			if (Target == null || !isPlay)
			{
				return;
			}
			Target.position = originalPosition;
			Target.rotation = originalRatation;
			isPlay = false;
		}

		/// <summary>
		/// time is absolute since play; a value below the previous one makes the events scan in
		/// reverse.
		/// </summary>
		public void Run(float time)
		{
			if (Target == null)
			{
				return;
			}
			currentTime = time;
			OnPathUpdate();
			lastTime = currentTime;
		}

		public void OnReverseEnter()
		{
			// Puts lastTime above pathTime, so the next Run scans backward and the point at the
			// very end, with start time pathTime, still fires.
			lastTime = pathTime + 1;
			currentTime = pathTime;
		}

		public float GetRealTime(float timeSub)
		{
			return timeSub * LoopDuration;
		}

        /// <summary>
        /// 传入点——后一个点，求出前点，当前点，后点，后后点
        /// </summary>
        /// <param name="pointIndex"></param>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
		public void GetParamer(int pointIndex, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
		{
			// Gives the four control points of the segment starting at pointIndex. An index past
			// the last segment is clamped to it, so the final point reuses the last segment; at
			// least two points are needed.
			int count = points.Count;
			int realIndex = pointIndex;
			if (realIndex > count - 2)
			{
				realIndex = count - 2;
			}
			if (loopType == DirectorLoopType.Loop)
			{
				// Looping wraps around: the segment before points[0] starts at points[count-2],
				// and the last segment ends at points[0].
				if (realIndex == 0)
				{
					p0 = points[count - 2].Position;
				}
				else
				{
					p0 = points[realIndex - 1].Position;
				}
				p1 = points[realIndex].Position;
				if (realIndex == count - 2)
				{
					p2 = points[0].Position;
					p3 = points[1].Position;
				}
				else if (realIndex == count - 3)
				{
					p2 = points[realIndex + 1].Position;
					p3 = points[0].Position;
				}
				else
				{
					p3 = points[realIndex + 2].Position;
					p2 = points[realIndex + 1].Position;
				}
			}
			else
			{
				// Open paths use points[1] as the neighbor before the first point and extrapolate
				// past the last one: last (4,0,0) and second-last (2,0,0) give p3 (6,0,0).
				if (realIndex == 0)
				{
					p0 = points[1].Position;
				}
				else
				{
					p0 = points[realIndex - 1].Position;
				}
				p1 = points[realIndex].Position;
				p2 = points[realIndex + 1].Position;
				if (realIndex + 2 > count - 1)
				{
					p3 = 2 * points[count - 1].Position - points[count - 2].Position;
				}
				else
				{
					p3 = points[realIndex + 2].Position;
				}
			}
		}

		void Update()
		{
			if (!isPlay)
			{
				return;
			}
			// Stops once elapsed time passes pathTime, whatever the loop type.
			currentTime += Time.deltaTime;
			OnPathUpdate();
			lastTime = currentTime;
			if (lastTime > pathTime)
			{
				Stop();
			}
		}

		void OnEnterPoint(int index)
		{
			var point = points[index];
			// The event fires in both directions, but rotations are recorded only when moving
			// forward.
			point.CEvent.Dispatch();
			if (lastTime > currentTime)
			{
				return;
			}
			Vector3 forward = Target.forward;
			Quaternion initRotate = Quaternion.identity;
			// For the first entry of point 0 on the first pass, RelativePath and smooth
			// AbsolutePath start from the recorded rotation; other AbsolutePath paths start from
			// point 0's own facing.
			if (currentTime < LoopDuration && index == 0)
			{
				if (PathType.AbsolutePath == pathType && isSmoothnessBegin)
				{
					initRotate = originalRatation;
				}
				else 
				{
					TargetDirection(points[0],ref forward);	
					if (pathType == PathType.RelativePath)
					{
						initRotate = originalRatation;
					}
					else
					{
						initRotate = Quaternion.LookRotation(forward);
					}
				}
			}
			else
			{
				// Any other entry faces the way the target arrives, judged from the previous
				// point's settings.
				PredictEndDirection(index,ref forward);
				initRotate = Quaternion.LookRotation(forward);
			}

			int saveIndex = GetInitForwardSaveIndex(index);
			// Overwrites an existing slot or appends, so slots must be reached in ascending order
			// for the index to match.
			if (initForwards.Count > saveIndex)
			{
				initForwards[saveIndex] = initRotate;
			}
			else
			{
				initForwards.Add(initRotate);
			}
		}

		int GetInitForwardSaveIndex(int index)
		{
			int saveIndex = index;

			// After the first lap, point 0 is stored in the last slot, at the end of the lap.
			if (loopType == DirectorLoopType.Loop)
			{
	            if (currentTime >= LoopDuration && index == 0)
				{
					saveIndex = points.Count - 1;
				}
			}
            else if (loopType == DirectorLoopType.PingPong)
			{
				// On the second pass, the return leg, slots continue past the end: with 5 points,
				// index 3 maps to slot 2*4-3 = 5. Every other pass uses the index itself.
				if ((int)(currentTime / LoopDuration) == 1)
				{
					saveIndex = 2 * (points.Count - 1) - index;
				}
			}

			return saveIndex;
		}

		void PredictEndDirection(int pointIndex,ref Vector3 forward)
		{
			// Facing on arrival at pointIndex, taken from the rules of the point given by
			// GetPrePoint; a missing look target leaves forward unchanged.
			var point = points[pointIndex];
			PathPointData lastPoint = GetPrePoint(pointIndex);
			if (point == null)
			{
				return;
			}
			Vector3 tempForward = Vector3.zero;
			switch(GetPointForwardType(lastPoint))
			{
				case RunForwardType.LookAtPosition:
					tempForward = GetPointTargetPos(lastPoint) - point.Position;
					break;
				case RunForwardType.LookAtTarget:
					if (GetPointTarget(lastPoint) == null)
					{
						return;
					}
					tempForward = GetPointTarget(lastPoint).position - point.Position;
					break;
				case RunForwardType.FixedDirection:
					tempForward = GetPointTargetPos(lastPoint);
					break;
				case RunForwardType.TargetForward:
					if (GetPointTarget(lastPoint) == null)
					{
						return;
					}
					tempForward = GetPointTarget(lastPoint).forward;
					break;
				case RunForwardType.RunForward:
					Vector3 preVirtualPosition = Vector3.zero;
					// RunForward samples a spot just short of arrival, 99% along the incoming
					// segment, and faces from there to the point.
					if (lastPoint.PointType == PointType.Liner)
					{
						preVirtualPosition = Vector3.Lerp(lastPoint.Position, point.Position, 0.99f);	
					}
					else
					{
						// The arriving segment starts at the previous point; on ping-pong's way back it
						// is the segment starting at this point, run from its end.
						Vector3 p0, p1, p2, p3;
						bool back = loopType == DirectorLoopType.PingPong && points.IndexOf(lastPoint) > pointIndex;
						GetParamer(back ? pointIndex : points.IndexOf(lastPoint), out p0, out p1, out p2, out p3);
						preVirtualPosition = PathUtility.GetCurvePathPosition(p0, p1, p2, p3, back ? 0.01f : 0.99f);
					}
					tempForward = point.Position - preVirtualPosition;
					break;
			}
			forward = tempForward.normalized;
		}

		/// <summary>
		/// 到达节点的事件检测
		/// </summary>
		void PointEnterCheck()
		{
			float pLength = LoopDuration;
			int count = points.Count;
			if (loopType == DirectorLoopType.Normal)
			{
				// Fires points with start times in (lastTime, currentTime]; the break relies on
				// ascending start times.
				for (int i = 0; i < count; i++)
				{
					float pTime = points[i].StartTimeSub * pLength;
					if (pTime > lastTime)
					{
						if (pTime > currentTime)
						{
							break;
						}
						if (pTime <= currentTime)
						{
							OnEnterPoint(i);
						}
					}
				}
            }
            else if (loopType == DirectorLoopType.PingPong)
			{
				// A ping-pong cycle is two passes, forward at cycle start + s*L and back at cycle
				// end - s*L; for example, L 2 and s 0.5 give times 1 and 3.
				float cycleLength = 2 * pLength;
				// The clamp keeps the initial lastTime of -1 from producing a negative cycle.
				int startId = Mathf.Max(0, (int)(lastTime / cycleLength));
				int endId = (int)(currentTime / cycleLength);
				for (int pl = startId; pl <= endId; pl++)
				{
					// Cycles skipped entirely fire every point, forward from 0 to count-1, then
					// the return's inner points; the ends fire only on the forward leg.
					if (pl != startId && pl != endId)
					{
						for (int i = 0; i < count; i++)
						{
							OnEnterPoint(i);
						}
						for (int i = count - 2; i > 0; i--)
						{
							OnEnterPoint(i);
						}
					}
					else
					{
						float tempTime = pl * cycleLength;
						for (int i = 0; i < count; i++)
						{
							float pTime = points[i].StartTimeSub * pLength + tempTime;
							if (pTime > lastTime)
							{
								if (pTime > currentTime)
								{
									break;
								}
								OnEnterPoint(i);
							}
						}
						tempTime += cycleLength;
						// The return leg is scanned only while currentTime lies in [L, 2L).
						if ((int)(currentTime / pLength) == 1)
						{
							for (int i = count - 2; i > 0; i--)
							{
								float pTime = tempTime - points[i].StartTimeSub * pLength;
								if (pTime > lastTime)
								{
									if (pTime > currentTime)
									{
										break;
									}
									OnEnterPoint(i);
								}
							}
						}
					}
				}
            }
			else if (loopType == DirectorLoopType.Loop)
			{
				// For example, with L 2, lastTime 1.9 and currentTime 2.1, the last point (s 1)
				// fires at 2.0 in lap 0, then point 0 fires at 2.0 in lap 1.
				int startId = Mathf.Max(0, (int)(lastTime / pLength));
				int endId = (int)(currentTime / pLength);
				for (int pl = startId; pl <= endId; pl++)
				{
					if (pl != startId && pl != endId)
					{
						for (int i = 0; i < count; i++)
						{
							OnEnterPoint(i);
						}
					}
					else
					{
						float tempTime = pl * pLength;
						for (int i = 0; i < count; i++)
						{
							float pTime = points[i].StartTimeSub * pLength + tempTime;
							if (pTime > lastTime)
							{
								if (pTime > currentTime)
								{
									break;
								}
								OnEnterPoint(i);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Mirrors PointEnterCheck for time running backward: fires points with start times in
		/// [currentTime, lastTime), scanning from the end.
		/// </summary>
		void ReversePointEnterCheck()
		{
			float pLength = LoopDuration;
			int count = points.Count;
			if (loopType == DirectorLoopType.Normal)
			{
				for (int i = count - 1; i >= 0 ; i--)
				{
					float pTime = points[i].StartTimeSub * pLength;
					if (pTime < lastTime)
					{
						if (pTime < currentTime)
						{
							break;
						}
						OnEnterPoint(i);
					}
				}
			}
			else if (loopType == DirectorLoopType.PingPong)
			{
				float cycleLength = 2 * pLength;
				int startId = (int)(lastTime / cycleLength);
				int endId = (int)(currentTime / cycleLength);
				for (int pl = startId; pl >= endId; pl--)
				{
					if (pl != startId && pl != endId)
					{
						for (int i = 1; i < count - 1; i++)
						{
							OnEnterPoint(i);
						}
						for (int i = count - 1; i >= 0; i--)
						{
							OnEnterPoint(i);
						}
					}
					else
					{
						float tempTime = pl * cycleLength;
						float cycleEndTime = tempTime + cycleLength;
						// Walks the return leg's inner points first, since they come later in the
						// cycle, then the forward leg only while currentTime is below L.
						for (int i = 1; i < count - 1; i++)
						{
							float pTime = cycleEndTime - points[i].StartTimeSub * pLength;
							if (pTime < lastTime)
							{
								if (pTime < currentTime)
								{
									break;
								}
								OnEnterPoint(i);
							}
						}
						if ((int)(currentTime / pLength) == 0)
						{
							for (int i = count - 1; i >= 0; i--)
							{
								float pTime = points[i].StartTimeSub * pLength + tempTime;
								if (pTime < lastTime)
								{
									if (pTime < currentTime)
									{
										break;
									}
									OnEnterPoint(i);
								}
							}
						}
					}
				}
			}
			else if (loopType == DirectorLoopType.Loop)
			{
				int startId = (int)(lastTime / pLength);
				int endId = (int)(currentTime / pLength);
				for (int pl = startId; pl >= endId; pl--)
				{
					if (pl != startId && pl != endId)
					{
						for (int i = count - 1; i > 0; i--)
						{
							OnEnterPoint(i);
							if (i == 0)
							{
								OnEnterPoint(count - 1);
							}
						}
					}
					else
					{
						float tempTime = pl * pLength;
						for (int i = count - 1; i >= 0; i--)
						{
							float pTime = points[i].StartTimeSub * pLength + tempTime;
							if (pTime < lastTime)
							{
								if (pTime < currentTime)
								{
									break;
								}
								OnEnterPoint(i);
							}
						}
					}
				}
			}
		}

		void OnPathUpdate()
		{
			// Events run before the move so that UpdateTargetForward finds this update's entry
			// rotation already recorded; equal times take the backward scan.
			if (lastTime < currentTime)
			{
				PointEnterCheck();
			}
			else
			{
				ReversePointEnterCheck();
			}
			prePosition = Target.position;
			float realRunTime = GetPathTime(currentTime);
			int findex = LocatePathPoint(realRunTime / LoopDuration);
			// Time into the current segment: LoopDuration 4, segment start 0.5 and folded time 2.6
			// give subTime 0.6.
			float subTime = realRunTime - points[findex].StartTimeSub * LoopDuration;
			UpdateTargetPosition(findex, subTime);
			// Position is set first because RunForward facing reads the new Target.position.
			UpdateTargetForward(findex, subTime);
		}

		float GetPathTime(float curTime)
		{
			// Normal mode clamps to one pass; PingPong reflects odd passes (L 4 and t 5 give 3);
			// Loop wraps (t 9 gives 1).
			if (loopType == DirectorLoopType.Normal)
			{
				curTime = Mathf.Clamp(curTime, 0f, LoopDuration);
			}
			else if (loopType == DirectorLoopType.PingPong)
			{
				int index = (int)(curTime / LoopDuration);
				curTime %= LoopDuration;
				if (index % 2 == 1)
				{
					curTime = LoopDuration - curTime;
				}
			}
			else
			{
				curTime %= LoopDuration;
			}
			return curTime;
		}

		int LocatePathPoint(float subTime)
		{
			// Finds the last point whose start fraction is at or below subTime, or 0 if none;
			// fractions 0, 0.5 and 1 with subTime 0.7 give 1.
			int findex = 0;
			int listCount = points.Count;
			for (int i = 0; i < listCount; i++)
			{
				if(subTime < points[i].StartTimeSub)
				{
					break;
				}
				else
				{
					findex = i;
				}
			}
			return findex;
		}
		/// <summary>
		/// 更新人的xyz轴坐标
		/// </summary>
		void UpdateTargetPosition(int pointIndex, float t)
		{
			
			// The final point starts no segment: from there on the target stands at the last
			// segment's end.
			if (pointIndex >= Count - 1)
			{
				// A single point has no segment to place the target on.
				if (pointIndex == 0)
					return;
				pointIndex--;
				// float.MaxValue is clamped to 1 below, which places the target at the segment's
				// end.
				t = float.MaxValue;
			}
			Vector3 tempPosition = Vector3.zero;
			PathPointData startPoint = points[pointIndex];
			PathPointData endPoint = points[pointIndex + 1];
			// Travel time of the segment: starts 0.25 and 0.75, stay 0.1 and LoopDuration 10 give
			// 4 seconds, so the target arrives after 4 s and holds for 1 s.
			float curSectionSpendTime = GetRealTime(endPoint.StartTimeSub - startPoint.StartTimeSub - startPoint.StayTimeSub);
			float normalizeedTime = 0f;
			if (loopType == DirectorLoopType.Loop && pointIndex + 1 == Count - 1 )
			{
				// In a loop, the last segment ends at points[0].
				endPoint = points[0];
			}
			if (speedType == SpeedType.FreeSpeed)
			{
				//自由速度 运行时间t除以路程curSectionSpendTime,返回总时间消耗百分比，如1.5/2,总时间2秒，当前使用时间1.5秒，返回0.75
				normalizeedTime = t / curSectionSpendTime;
			}
			else
			{
				//设定速度 方便匀速运动，传入起始速度,终止速度，总体运动时长，运动两点直接物理长度，当前vt,计算已运动距离
				float disToMoveToCurSection = 0f;
				// The distance is taken over the length the target runs, and divided by it below.
				float sectionLength = startPoint.PathLength;
				if (pathType == PathType.AbsolutePath && pointIndex == 0 && isSmoothnessBegin)
				{
					// This segment starts from the recorded position, so its length is measured
					// from there.
					sectionLength = (originalPosition - endPoint.Position).magnitude;
					disToMoveToCurSection = PathUtility.VariableSpeedMoveDistance(
						startPoint.Speed, 
						endPoint.Speed, 
						curSectionSpendTime, 
						sectionLength, 
						t);
				}
				else
				{
					disToMoveToCurSection = PathUtility.VariableSpeedMoveDistance(
						startPoint.Speed, 
						endPoint.Speed, 
						curSectionSpendTime, 
						startPoint.PathLength, 
						t);
				}
				//当前运动距离，除以总体运动长度，返回当前时间运动到的总体时间百分比
				normalizeedTime = disToMoveToCurSection / sectionLength;
			}

			// Clamping keeps the target on the end point once the travel time is used up.
			normalizeedTime = Mathf.Clamp01(normalizeedTime);
            //计算当前应该实际运动的点
			if (startPoint.PointType == PointType.Liner)
			{
				if (pathType == PathType.AbsolutePath && pointIndex == 0 && isSmoothnessBegin)
				{
					tempPosition = Vector3.Lerp(originalPosition, endPoint.Position, normalizeedTime);
				}
				else
				{
					tempPosition = Vector3.Lerp(startPoint.Position, endPoint.Position, normalizeedTime);
				}
			}
			else
			{
				Vector3 p0, p1, p2, p3;
				GetParamer(pointIndex, out p0, out p1, out p2, out p3);
				if (pathType == PathType.AbsolutePath && pointIndex == 0 && isSmoothnessBegin)
				{
					// A smooth absolute start replaces the curve's start with the recorded
					// position.
					p1 = originalPosition;
				}
				tempPosition = PathUtility.GetCurvePathPosition(p0, p1, p2, p3, normalizeedTime);
			}
			if (pathType == PathType.RelativePath)
			{
				// Takes the offset from points[0], turns it by the starting rotation and adds it
				// to the starting position: offset (1,0,0) under a 90° yaw becomes (0,0,-1).
				Vector3 relativePathPoint = tempPosition - points[0].Position;
				relativePathPoint = originalRatation * relativePathPoint;
				Target.position = originalPosition + relativePathPoint;
			}
			else
			{
				Target.position = tempPosition;
			}
		}

		void UpdateTargetForward(int pointIndex, float time)
		{
			// On the return pass the segment found by LocatePathPoint is run from its upper point,
			// so that point's settings drive the facing, and GetNextPoint then gives the lower
			// point.
			if (loopType == DirectorLoopType.PingPong)
			{
				if ((int)(currentTime / LoopDuration) == 1)
				{
					pointIndex = 1 + pointIndex;
				}
			}
			PathPointData startPoint = points[pointIndex];
			PathPointData endPoint = GetNextPoint(pointIndex);
			if (endPoint == null)
			{
				return;
			}
			Vector3 original = Target.position;
			Vector3 forward = Target.forward;
			TargetDirection(startPoint, ref forward);
			Quaternion from = Target.rotation;
			Quaternion to = Quaternion.LookRotation(forward, Vector3.up);
			int saveIndex = GetInitForwardSaveIndex(pointIndex);
			// The rotation recorded at entry replaces the current rotation as the starting value.
			from = initForwards[saveIndex];
			float stepPoint = 1f;
			// On the return leg, time counts from the lower point, so spend time minus time is the
			// time since leaving the upper point.
			if (loopType == DirectorLoopType.PingPong && (int)(currentTime / LoopDuration) == 1)
			{
				float pedulumPoint2SpendTime = GetRealTime(startPoint.StartTimeSub - endPoint.StartTimeSub - startPoint.StayTimeSub);
				stepPoint = (pedulumPoint2SpendTime - time) / (pedulumPoint2SpendTime * GetPointSmoothness(startPoint));
			}
			else 
			{
				float timeSpendTillPoint2 = GetRealTime(endPoint.StartTimeSub - startPoint.StartTimeSub - startPoint.StayTimeSub);
				// Smoothness is the share of the segment spent turning, and Quaternion.Lerp
				// clamps: with 4 s and smoothness 0.5, time 1 gives 0.5 and the turn is done after
				// 2 s.
				stepPoint = time / (timeSpendTillPoint2 * GetPointSmoothness(startPoint));
			}
			Target.rotation = Quaternion.Lerp(from, to, stepPoint);
		}

		void TargetDirection(PathPointData point,ref Vector3 forward)
		{
			if (point == null)
			{
				return;
			}
			Vector3 tempForward = Vector3.zero;
			// LookAtPosition faces from the point to TargetPos; FixedDirection uses TargetPos
			// itself as the direction; LookAtTarget and TargetForward use the target Transform;
			// RunForward uses the frame's displacement.
			switch(GetPointForwardType(point))
			{
				case RunForwardType.LookAtPosition:
					tempForward = GetPointTargetPos(point) - point.Position;
					break;
				case RunForwardType.LookAtTarget:
					if (GetPointTarget(point) == null)
					{
						return;
					}
					tempForward = GetPointTarget(point).position - point.Position;
					break;
				case RunForwardType.FixedDirection:
					tempForward = GetPointTargetPos(point);
					break;
				case RunForwardType.TargetForward:
					if (GetPointTarget(point) == null)
					{
						return;
					}
					tempForward = GetPointTarget(point).forward;
					break;
				case RunForwardType.RunForward:
					tempForward = Target.position - prePosition;
					break;
			}
			forward = tempForward.normalized;
		}

		/// <summary>
		/// Returns the point the target came from on arrival at pointIndex, or null for point 0 on
		/// the first pass or an index out of range.
		/// </summary>
		PathPointData GetPrePoint(int pointIndex)
		{
			int count = points.Count;
			if (pointIndex < 0 || pointIndex >= count)
			{
				return null;
			}
			if (pointIndex == 0 && currentTime<LoopDuration)
			{
				return null;
			}
			if (loopType == DirectorLoopType.Normal)
			{
				return points[pointIndex - 1];
			}
			if (loopType == DirectorLoopType.PingPong)
			{
				// Even passes run upward, so point 0 is reached from points[1]; odd passes run
				// downward, so the predecessor is the next higher point.
				if ((int)(currentTime / LoopDuration) % 2 == 0)
				{
					if (pointIndex == 0)
					{
						return points[1];
					}
					else
					{
						return points[pointIndex - 1];
					}
				}
				else
				{
					if (pointIndex == Count - 1)
					{
						return points[pointIndex - 1];
					}
					else
					{
						return points[pointIndex + 1];
					}
				}
			}
			// When looping, point 0 is reached from points[count-2].
			if (pointIndex == 0)
			{
				return points[Count - 2];
			}
			else
			{
				return points[pointIndex - 1];
			}
		}

		/// <summary>
		/// Returns the point the target heads for after pointIndex, or null at the end of a Normal
		/// path.
		/// </summary>
		PathPointData GetNextPoint(int pointIndex)
		{
			int count = points.Count;
			if (pointIndex < 0 || pointIndex >= count)
			{
				return null;
			}
			if (loopType == DirectorLoopType.Normal)
			{
				if (pointIndex == count - 1)
				{
					return null;
				}
				return points[pointIndex + 1];
			}
			if (loopType == DirectorLoopType.PingPong)
			{
				if ((int)(currentTime / LoopDuration) % 2 == 0)
				{
					if (pointIndex == count - 1)
					{
						return points[pointIndex - 1];
					}
					else
					{
						return points[pointIndex + 1];
					}
				}
				else
				{
					return points[pointIndex - 1];
				}
			}
			// Looping wraps from the last point to points[0].
			return points[(pointIndex + 1) % count];
		}

		/// <summary>
		/// ApplyDefault picks the component's defaults over the point's own settings; the three
		/// getters below follow the same rule.
		/// </summary>
		float GetPointSmoothness(PathPointData point)
		{
			if (point.ApplyDefault)
			{
				return defaultSmoothness;
			}
			else
			{
				return point.Smoothness;
			}

		}

		RunForwardType GetPointForwardType(PathPointData point)
		{
			if (point.ApplyDefault)
			{
				return defaultForwardType;
			}
			else
			{
				return point.ForwardType;
			}
		}

		Transform GetPointTarget(PathPointData point)
		{
			if (point.ApplyDefault)
			{
				return defaultTarget.Object as Transform;
			}
			else
			{
				return point.Target;
			}
		}

		Vector3 GetPointTargetPos(PathPointData point)
		{
			if (point.ApplyDefault)
			{
				return defaultTargetPos;
			}
			else
			{
				return point.TargetPos;
			}
		}

		Transform Target
		{
			// Null when the agent's object isn't a Transform, which makes Play, EditorPlay and Run
			// return early.
			get { return target.Object as Transform; }
		}
	}
}

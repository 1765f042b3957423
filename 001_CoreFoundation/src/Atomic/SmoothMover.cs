/*
 * Moves along a straight line in three phases: a ramp from BeginSpeed to Speed, a cruise at Speed,
 * and a ramp from Speed to EndSpeed. Recaculate derives each phase's time and length. It runs from
 * each setter while playing and from OnBegin, which is subscribed to BeginEvent so Play triggers
 * it. DoUpdate then places the point from the total elapsed time rather than adding per-frame
 * steps.
 */
using UnityEngine;

namespace CoreFoundation.Atomic
{
	public class SmoothMover : Mover
	{
		/// <summary>
		/// Acceleration must stay non-negative and deceleration non-positive; the setters reject
		/// the other sign, although the constructor copies its arguments unchecked.
		/// </summary>
		private float acceleration = 1f;
		private float deceleration = -1f;
		private float beginSpeed = 0f;
		private float endSpeed = 0f;

		private float elapseTime = 0f;
		private float firstSegmentTime = 0f;
		private float secondSegmentTime = 0f;
		private float thirdSegmentTime = 0f;
		private float firstSegmentLength = 0f;
		private float secondSegmentLength = 0f;

		private Vector3 normalDirection = Vector3.zero;

		/// <summary>
		/// Only the setter is overridden, so reading Speed still uses Mover's value.
		/// </summary>
		public override float Speed
		{
			set
			{
				base.Speed = value;
				this.Recaculate();
			}
		}

		public float BeginSpeed
		{
			get { return this.beginSpeed; }
			set
			{
				this.beginSpeed = value;
				this.Recaculate();
			}
		}

		public float EndSpeed
		{
			get { return endSpeed; }
			set
			{
				this.endSpeed = value;
				this.Recaculate();
			}
		}

		public float Acceleration
		{
			get { return this.acceleration; }
			set
			{
				if (value < 0f)
				{
					Log.Warning("acceleration must be greater than 0");
					return;
				}
				this.acceleration = value;
				this.Recaculate();
			}
		}

		public float Deceleration
		{
			get { return this.deceleration; }
			set
			{
				if (value > 0f)
				{
					Log.Warning("acceleration must be less than 0");
					return;
				}
				this.deceleration = value;
				this.Recaculate();
			}
		}

		public SmoothMover()
		{
			// Play raises BeginEvent, which runs OnBegin and builds the profile for the new leg.
			this.BeginEvent += this.OnBegin;
		}

		public SmoothMover(Vector3 init, Vector3 target, float speed, float accelerate, float decelerate) : base(init, target, speed)
		{
			this.acceleration = accelerate;
			this.deceleration = decelerate;
			this.BeginEvent += this.OnBegin;
		}

		public override void ClearEvent()
		{
			base.ClearEvent();
			// The base call removes every handler, so OnBegin is added again to keep Play
			// computing the profile.
			this.BeginEvent += this.OnBegin;
		}

		protected virtual void Recaculate()
		{
			// While not playing nothing is computed; OnBegin fills in the segments when Play
			// raises BeginEvent.
			if (this.Playing == false) return;
			this.beginSpeed = Mathf.Clamp(this.beginSpeed, 0f, float.MaxValue);
			this.endSpeed = Mathf.Clamp(this.endSpeed, 0f, float.MaxValue);
			//the time of first segment
			var acc = this.Acceleration;
			// A start faster than the cruise speed needs the negative rate to slow down. The time
			// is |(Speed - BeginSpeed) / rate|; for example BeginSpeed 0, Speed 2 and Acceleration
			// 1 give 2 s.
			if (this.BeginSpeed > this.Speed)
			{
				acc = this.Deceleration;
			}
			// A rate of about zero is treated as an instant change of speed, and that ramp gets no
			// time.
			if (Mathf.Approximately(acc, Mathf.Epsilon))
			{
				this.firstSegmentTime = 0f;
			}
			else
			{
				this.firstSegmentTime = (this.Speed - this.BeginSpeed) / acc;
				this.firstSegmentTime = Mathf.Abs(this.firstSegmentTime);
			}
			//the time of third segment
			var dacc = this.Acceleration;
			if (this.EndSpeed < this.Speed)
			{
				dacc = this.Deceleration;
			}
			if (Mathf.Approximately(dacc, Mathf.Epsilon))
			{
				this.thirdSegmentTime = 0f;
			}
			else
			{
				this.thirdSegmentTime = (this.Speed - this.EndSpeed) / dacc;
				this.thirdSegmentTime = Mathf.Abs(this.thirdSegmentTime);
			}
			//the distance of first segment
			var direction = this.target - this.initPos;
			this.normalDirection = direction.normalized;
			var distance = direction.magnitude;
			var t = this.firstSegmentTime;
			var a = acc;
			// Distance covered during the first ramp, v0·t + a·t²/2: with v0 0, a 1 and t 2 it
			// comes to 2.
			var firstsegmentLen = this.BeginSpeed * t + a * t * t * 0.5f;
			//the distance of third segment
			t = this.thirdSegmentTime;
			a = dacc;
			// The third ramp starts at Speed, so with Speed 2, Deceleration -1 and EndSpeed 0 its
			// time is 2 s and its length 4 - 2 = 2.
			var thirdsegmentLength = this.Speed * t + a * t * t * 0.5f;
			// The cruise covers whatever the ramps leave. On a distance of 10 with the ramps
			// above, 6 remain, so the cruise takes 3 s and the whole move 7 s.
			var remainSegmentLen = distance - firstsegmentLen - thirdsegmentLength;
			this.firstSegmentLength = firstsegmentLen;
			this.secondSegmentLength = remainSegmentLen;
			//the time of second segment
			if (remainSegmentLen > 0f)
			{
				this.secondSegmentTime = remainSegmentLen / this.Speed;
			}
			else
			{
				this.secondSegmentTime = 0f;
				this.secondSegmentLength = 0f;
				//must shorter than distance
				if (firstsegmentLen > distance)
				{
					// The first ramp alone would overshoot, so it is cut to the full distance and
					// its time taken at the speed reached, sqrt(2·a·d + v0²). With d 1, v0 0 and a
					// 1 that speed is about 1.414 and the time about 1.414 s; the third ramp is
					// dropped.
					this.firstSegmentLength = distance;
					var reachedSpeed = Mathf.Sqrt(2.0f * acc * distance + this.BeginSpeed * this.BeginSpeed);
					this.firstSegmentTime = (reachedSpeed - this.BeginSpeed) / acc;
					this.firstSegmentTime = Mathf.Abs(this.firstSegmentTime);
					this.thirdSegmentTime = 0f;
				}
				else
				{
					// The third ramp covers what the first leaves of the distance.
					var reachedSpeed = Mathf.Sqrt(2.0f * dacc * (distance - firstsegmentLen) + this.Speed * this.Speed);
					// For example, a distance of 3 with a first ramp of 2 leaves 1. With Speed 2
					// and dacc -1 the speed reached is sqrt(2), so the time is |1.414 - 2| / 1 ≈
					// 0.586 s, which covers 2·0.586 - 0.5·0.586² ≈ 1.
					this.thirdSegmentTime = (reachedSpeed - this.Speed) / dacc;
					this.thirdSegmentTime = Mathf.Abs(this.thirdSegmentTime);
				}
			}
		}

		protected virtual void OnBegin(Animer animer)
		{
			// Restarting the clock makes each Play trace the profile from the leg start.
			this.elapseTime = 0f;
			this.Recaculate();
		}

		protected override void DoUpdate()
		{
			// Position is computed from the total time since Play and initPos, so per-frame
			// rounding does not build up.
			this.elapseTime += Time.deltaTime;
			float t = this.elapseTime;
			if (this.elapseTime < this.firstSegmentTime)
			{
				var acc = this.Acceleration;
				if (this.BeginSpeed > this.Speed)
				{
					acc = this.Deceleration;
				}
				// Uses the same rate choice as Recaculate so positions match the computed ramp
				// length.
				var len = this.BeginSpeed * t + acc * t * t * 0.5f;
				this.currentPos = this.initPos + this.normalDirection * len;
			}
			else if (this.elapseTime < this.firstSegmentTime + this.secondSegmentTime)
			{
				// The cruise starts where the first ramp ended and advances at Speed.
				var len = this.firstSegmentLength + this.Speed * (t - this.firstSegmentTime);
				this.currentPos = this.initPos + this.normalDirection * len;
			}
			else if (this.elapseTime < this.firstSegmentTime + this.secondSegmentTime + this.thirdSegmentTime)
			{
				var fixedLen = this.firstSegmentLength + this.secondSegmentLength;
				var acc = this.Acceleration;
				if (this.EndSpeed < this.Speed)
				{
					acc = this.Deceleration;
				}
				// Time measured from the start of the third ramp, which begins at full Speed.
				t -= this.firstSegmentTime + this.secondSegmentTime;
				var len = this.Speed * t + acc * t * t * 0.5f;
				this.currentPos = this.initPos + this.normalDirection * (fixedLen + len);
			}
			var dir = this.target - this.currentPos;
			// Ends when the squared distance to target is below Threshold or when every phase has
			// run out. Complete then snaps onto target through Mover's DoCompleted, which absorbs
			// the last frame's over- or undershoot.
			if (dir.sqrMagnitude < this.Threshold || this.elapseTime >= this.firstSegmentTime + this.secondSegmentTime + this.thirdSegmentTime)
			{
				this.Complete();
			}
		}
	}
}

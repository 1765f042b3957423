/*
 * Moves a point in a straight line from initPos toward target at Speed units per second, scaled by
 * Time.deltaTime each frame. Setting Target or Position makes the current point the start of a new
 * leg, which fixes the direction used by DoUpdate.
 */
using UnityEngine;

namespace CoreFoundation.Atomic
{
	public class Mover : Animer
	{
		protected Vector3 initPos = Vector3.zero;
		protected Vector3 currentPos = Vector3.zero;
		protected Vector3 target = Vector3.zero;

		public Vector3 Target
		{
			get { return this.target; }
			set
			{
				this.target = value;
				// Rebasing the leg start keeps DoUpdate's direction pointing from where the point
				// is now to the new target.
				this.initPos = this.currentPos;
			}
		}

		public Vector3 Position
		{
			get { return this.currentPos; }
			set
			{
				this.currentPos = value;
				this.initPos = this.currentPos;
			}
		}

		public virtual float Speed { get; set; }

		public float Threshold { get; set; }

		public Mover()
		{
			this.Threshold = 0.001f;
		}

		public Mover(Vector3 init, Vector3 target, float speed) : this()
		{
			this.initPos = init;
			this.currentPos = init;
			this.target = target;
			this.Speed = speed;
		}

		protected override void DoUpdate()
		{
			// The direction comes from the leg start rather than the current point, so it stays
			// fixed for the whole leg.
			Vector3 normalDirection = this.target - this.initPos;

			this.currentPos += normalDirection.normalized * this.Speed * Time.deltaTime;

			Vector3 dir = this.target - this.currentPos;
			// Once the point reaches or passes target, the remaining vector no longer points along
			// the leg and the dot product drops below Threshold. For example, on leg (0,0,0) to
			// (1,0,0) at x = 1.2 the dot is -0.2, which ends the move.
			if (Vector3.Dot(dir, normalDirection) < this.Threshold)
			{
				this.Complete();
			}
		}

		protected override void DoCompleted()
		{
			// Snaps onto the target so an overshoot from the last frame's step is removed.
			this.currentPos = this.target;
			this.initPos = this.target;
		}
	}
}

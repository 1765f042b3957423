/*
 * Scaleable clip that steps through a keyframe list, which subclasses supply, as playback moves,
 * and keeps track of the current keyframe. The list is sorted by FireTime at initialize. OnEnter
 * resets the current index to -1 and OnReverseEnter sets it to Count. OnStay then moves the index
 * forward or back, calling the exit and enter hooks on each step and the executing hook on the
 * current keyframe.
 */
using System.Collections.Generic;

namespace Director
{
	public abstract class DirectorKeyframeClip<T> : DirectorScaleableClip
		where T : DirectorKeyframe
	{
		private int excuteIndex = -1;
		private T excuteKeyframe;

		public abstract List<T> Keyframes
		{
			get;
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			// Both walks in OnStay stop at the first keyframe on the wrong side of selfTime, so
			// they depend on this ascending order.
			Keyframes.Sort((t1, t2) => t1.FireTime.CompareTo(t2.FireTime));
			excuteIndex = -1;
			excuteKeyframe = null;
		}

		protected override void OnStay(float selfTime)
		{
			base.OnStay(selfTime);

			// Absolute time is compared with the player's last playback time to find the
			// direction. When the two are equal, neither branch runs and only KeyframeExcuting
			// fires.
			float time = Firetime + selfTime;
			if (time > player.LastPlaybackTime)
			{
				int index = excuteIndex + 1;
				while (index < Keyframes.Count)
				{
					var keyframe = Keyframes[index];
					// With keyframes at 0, 1 and 2 and selfTime 1.5 after an enter: keyframe 0 is
					// entered, then exited as 1 is entered, and the walk stops at 2, leaving index
					// 1 current.
					if (keyframe.FireTime <= selfTime)
					{
						if (excuteKeyframe != null) { ExitKeyframe(excuteKeyframe); }
						excuteIndex = index;
						excuteKeyframe = keyframe;
						EnterKeyframe(excuteKeyframe);
						++index;
					}
					else
					{ break; }
				}
			}
			else if (time < player.LastPlaybackTime)
			{
				int index = excuteIndex - 1;
				while (index >= 0)
				{
					var keyframe = Keyframes[index];
					// Backward walk starts below the current index, which is Count after a reverse
					// enter, so the first step reaches the last keyframe.
					if (keyframe.FireTime >= selfTime)
					{
						if (excuteKeyframe != null) { ExitKeyframe(excuteKeyframe); }
						excuteIndex = index;
						excuteKeyframe = keyframe;
						EnterKeyframe(excuteKeyframe);
						--index;
					}
					else
					{ break; }
				}
			}

			if (excuteKeyframe != null) { KeyframeExcuting(excuteKeyframe, excuteIndex); }
		}

		protected override void OnEnter()
		{
			base.OnEnter();
			excuteIndex = -1;
			excuteKeyframe = null;
		}

		protected override void OnExit()
		{
			base.OnExit();
			excuteIndex = -1;
			ExitKeyframe(excuteKeyframe);
		}

		protected override void OnReverseEnter()
		{
			base.OnReverseEnter();
			excuteIndex = Keyframes.Count;
			excuteKeyframe = null;
		}

		protected override void OnReverseExit()
		{
			base.OnReverseExit();
			excuteIndex = -1;
			ExitKeyframe(excuteKeyframe);
		}

		protected virtual void EnterKeyframe(T keyframe)
		{
		}

		protected virtual void ExitKeyframe(T keyframe)
		{
		}

		protected virtual void KeyframeExcuting(T keyframe, int index)
		{
		}
	}
}

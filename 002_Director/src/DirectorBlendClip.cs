/*
 * Clip base that keeps its blend-in and blend-out points as fractions of Duration and gives a
 * linear weight curve over them.
 */
using UnityEngine;

namespace Director
{
	[System.Serializable]
	public abstract class DirectorBlendClip : DirectorClip
	{
		/// <summary>
		/// 渐入时间。这是一个 0 - 1 之间的比例低昂;
		/// 乘以 DURATION 以获取真实时间。
		/// </summary>
		[SerializeField]
		[HideInInspector]
		private float blendInTime = 0f;

		/// <summary>
		/// 渐出时间。这是一个 0 - 1 之间的比例低昂;
		/// 乘以 DURATION 以获取真实时间。
		/// </summary>
		[SerializeField]
		[HideInInspector]
		private float blendOutTime = 1f;

		#region 公有属性

		public float BlendInTime
		{
			get { return blendInTime; }
			set { blendInTime = value; }
		}

		public float BlendOutTime
		{
			get { return blendOutTime; }
			set { blendOutTime = value; }
		}

		/// <summary>
		/// With Duration 10, BlendInTime 0.2 and BlendOutTime 0.8: time 1 gives 1/2 = 0.5, time 5
		/// gives 1, time 9 gives 1/2 = 0.5, and time 11 gives 0. The defaults of 0 and 1 give no
		/// fade at either end.
		/// </summary>
		protected virtual float GetWeight(float time)
		{
			// 默认使用线性混合方式
			if (0f <= time && time <= Duration)
			{
				if (time < blendInTime * Duration)
				{
					return time / (blendInTime * Duration);
				}
				else if (time > Duration * blendOutTime)
				{
					return (Duration - time) / ((1 - blendOutTime) * Duration);
				}
				else
				{
					return 1;
				}
			}
			else
			{
				return 0f;
			}
		}

		#endregion
	}
}

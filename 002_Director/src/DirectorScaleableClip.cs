/*
 * Clip that has a loop type and a loop length stored as a fraction of Duration, and derives
 * LoopDuration and LoopCount from them.
 */
using CoreFoundation.Variables;
using UnityEngine;

namespace Director
{
	public abstract class DirectorScaleableClip : DirectorClip
	{
		[SerializeField]
		[Range(0.0f, 1.0f)]
		private NFloat loopDuration = new NFloat(0.5f);
		[SerializeField]
		private NEnum loopType = new NEnum(DirectorLoopType.Once);

		/// <summary>
		/// 循环的类型;
		/// </summary>
		public DirectorLoopType LoopType
		{
			// An unset enum value reads as Once.
			get { return loopType.Value == null ? DirectorLoopType.Once : (DirectorLoopType)loopType.Value; }
			set { loopType.Value = value; }
		}

		/// <summary>
		/// 单次循环的时长, 这个时长是循环的时长. 如果类型为 Once,
		/// 这个时长应忽略.
		/// </summary>
		public float LoopDuration
		{
			get
			{
				if (LoopType == DirectorLoopType.Once) { return Duration; }
				return loopDuration * Duration;
			}
		}

		/// <summary>
		/// 循环的次数. 这个数量和剪辑的总时长有关, 并且这个属性仅为检视.
		/// </summary>
		public int LoopCount
		{
			get
			{
				// With Duration 10 and loopDuration 0.3 under a type other than Once, LoopDuration
				// is 3 and LoopCount is ceil(3.33) = 4. Under Once it is 10, giving 1.
				if (LoopDuration <= 0f) { return 1; }
				return Mathf.CeilToInt(Duration / LoopDuration);
			}
		}
	}
}

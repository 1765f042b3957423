/*
 * Serializable two-member enum choosing between Additive and Override blending.
 */
using System;

namespace Director
{
	[Serializable]
	public enum DirectorBlendingMode
	{
		Additive,
		Override
	}
}

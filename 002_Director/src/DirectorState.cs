/*
 * Serializable enum of three director states: Inactive, Playing and Paused.
 */
using System;

namespace Director
{
	[Serializable]
	public enum DirectorState
	{
		Inactive,
		Playing,
		Paused			
	}
}

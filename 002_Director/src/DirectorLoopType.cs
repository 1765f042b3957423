using System;

namespace Director
{
	[Serializable]
	public enum DirectorLoopType
	{
		/// <summary>
		/// Once is 0, so an unset field defaults to it.
		/// </summary>
		Once,
		/// <summary>
		/// The name CurvePath plays Once under.
		/// </summary>
		Normal = Once,
		PingPong,
		Loop
	}
}

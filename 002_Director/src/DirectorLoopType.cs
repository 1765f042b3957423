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
		PingPong,
		Loop
	}
}

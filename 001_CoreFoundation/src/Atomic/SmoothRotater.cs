using UnityEngine;

namespace CoreFoundation.Atomic
{
	public class SmoothRotater : Rotater
	{
		public SmoothRotater()
		{
		}
	}
}

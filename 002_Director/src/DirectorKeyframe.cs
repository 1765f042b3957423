/*
 * Serializable keyframe holding a fire time that only subclasses may set.
 */
using System;
using UnityEngine;

namespace Director
{
	[Serializable]
	public class DirectorKeyframe
	{
		[SerializeField]
		private float fireTime = 0f;

		public float FireTime
		{
			get { return fireTime; }
			protected set { fireTime = value; }
		}
	}
}

/*
 * A director clip that, on each OnStay call, drives the target Transform's position, rotation,
 * scale and parent, each part switched on by its own flag. Each part takes either a fixed value or
 * the matching value of another Transform, and that other Transform wins when it is set. OnCaching
 * saves the target's local pose and parent, and OnRestoring puts them back, parent first.
 * Parenting runs last in OnStay.
 */
using Director;
using CoreFoundation;
using CoreFoundation.Variables;
using UnityEngine;


namespace DirectorLibrary
{
	[AddComponentMenu("")]
	[DirectorGraph("Transform/Sync Transform", typeof(DirectorActorTrack))]
	public class SyncTransform : DirectorClip
	{
		[SerializeField]
		private bool syncPosition = false;
		[SerializeField][ConditionalHide("syncPosition", false)]
		private Space positionSpace = Space.World;
		[ConditionalHide("syncPosition", false)][SerializeField]
		private NVector3 positionValue = new NVector3();
		[SerializeField][ConditionalHide("syncPosition", false)][CustomNamedVariable(typeof(Transform))]
		private NObject positionTarget = new NObject();
		[SerializeField]
		private bool syncRotation = false;
		[SerializeField][ConditionalHide("syncRotation", false)]
		private Space rotationSpace = Space.World;
		[SerializeField][ConditionalHide("syncRotation", false)]
		private NVector3 rotationValue = new NVector3();
		[SerializeField][ConditionalHide("syncRotation", false)][CustomNamedVariable(typeof(Transform))]
		private NObject rotationTarget = new NObject();
		[SerializeField]
		private bool syncScale = false;
		[SerializeField][ConditionalHide("syncScale", false)]
		private Space scaleSpace = Space.World;
		[ConditionalHide("syncScale", false)][SerializeField]
		private NVector3 scaleValue = new NVector3(Vector3.one);
		[SerializeField][ConditionalHide("syncScale", false)][CustomNamedVariable(typeof(Transform))]
		private NObject scaleTarget = new NObject();
		[SerializeField]
		private bool syncParent = false;
		[SerializeField][ConditionalHide("syncParent", false)][CustomNamedVariable(typeof(Transform))]
		private NObject parentTarget = new NObject();
		/// <summary>
		/// Saved by OnCaching as local values and written back by OnRestoring. If the target was
		/// null during caching, they keep these defaults.
		/// </summary>
		private Vector3 positionCache = Vector3.zero;
		private Quaternion rotationCache = Quaternion.identity;
		private Vector3 scaleCache = Vector3.one;
		private Transform parentCache = null;

		protected override void OnCaching ()
		{
			base.OnCaching();

			var agent = this.Target;
			if(agent == null)
			{
				return;
			}

			positionCache = agent.localPosition;
			rotationCache = agent.localRotation;
			scaleCache = agent.localScale;
			parentCache = agent.parent;
		}
		protected override void OnRestoring ()
		{
			var agent = this.Target;
			if(agent != null)
			{
				// The parent is restored first because assigning parent keeps the world pose and
				// so changes the local values. Setting the cached local values after it brings
				// back the saved pose exactly.
				agent.parent = parentCache;
				agent.localPosition = positionCache;
				agent.localRotation = rotationCache;
				agent.localScale = scaleCache;
			}
			base.OnRestoring();
		}

		protected override void OnStay(float selfTime)
		{
			base.OnStay(selfTime);

			var agent = this.Target;
			if(agent == null)
			{
				return;
			}
			
			if(syncPosition)
			{
				if(positionSpace == Space.World){
					// The fixed value is written first and then replaced when a source object is
					// set, so a source Transform always takes precedence.
					agent.position = (Vector3)positionValue;
					if(positionTarget.Value != null)
					{
						Transform t = CoreFoundation.Helpers.UObjectHelper.GetTransform(positionTarget.Value);
						agent.position = t.position;
					}
				}
				else{
					// In Self space the source's local position is copied as is. It lands on the
					// same world spot only when both share a parent.
					agent.localPosition = (Vector3)positionValue;
					if(positionTarget.Value != null)
					{
						Transform t = CoreFoundation.Helpers.UObjectHelper.GetTransform(positionTarget.Value);
						agent.localPosition = t.localPosition;
					}
				}
			}
			
			if(syncRotation)
			{
				if(rotationSpace == Space.World)
				{
					// The rotation value holds Euler angles in degrees.
					agent.rotation = Quaternion.Euler((Vector3)rotationValue);
					if(rotationTarget.Value != null)
					{
						Transform t = CoreFoundation.Helpers.UObjectHelper.GetTransform(rotationTarget.Value);
						agent.rotation = t.rotation;
					}
				}
				else
				{
					agent.localRotation = Quaternion.Euler((Vector3)rotationValue);
					if(rotationTarget.Value != null)
					{
						Transform t = CoreFoundation.Helpers.UObjectHelper.GetTransform(rotationTarget.Value);
						agent.localRotation = t.localRotation;
					}
				}
			}
			
			if(syncScale)
			{
				if(scaleSpace == Space.World){
					// Transform has no settable world scale, so in World space the wanted world
					// scale is converted into a local scale under the current parent. With no
					// parent, the local scale is the world scale.
					agent.localScale = agent.parent == null ? (Vector3)scaleValue : LocalScale(agent.parent, (Vector3)scaleValue);
					if(scaleTarget.Value != null)
					{
						Transform t = CoreFoundation.Helpers.UObjectHelper.GetTransform(scaleTarget.Value);
						if(agent.parent == null)
						{
							agent.localScale = t.lossyScale;
						}
						else
						{
							agent.localScale = LocalScale(agent.parent, t.lossyScale);
						}
					}
				}
				else{
					agent.localScale = (Vector3)scaleValue;
					if(scaleTarget.Value != null)
					{
						Transform t = CoreFoundation.Helpers.UObjectHelper.GetTransform(scaleTarget.Value);
						agent.localScale = t.localScale;
					}
				}
			}
			
			if(syncParent)
			{
				if(parentTarget != null)
				{
					// Assigning parent keeps the agent's world pose. World-space results from
					// above therefore survive, but local values set above are recomputed under the
					// new parent.
					Transform t = CoreFoundation.Helpers.UObjectHelper.GetTransform(parentTarget.Value);
					agent.parent = t;
				}
			}
		}

		/// <summary>
		/// A world scale as the local scale under the parent: divided by the parent's world scale
		/// axis by axis, so the parent's position and rotation play no part.
		/// </summary>
		private static Vector3 LocalScale(Transform parent, Vector3 scale)
		{
			Vector3 parentScale = parent.lossyScale;
			// For example, a world scale of (2, 4, 1) under a parent with lossy scale (2, 2, 1)
			// gives a local scale of (1, 2, 1).
			return new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
		}
	}
}

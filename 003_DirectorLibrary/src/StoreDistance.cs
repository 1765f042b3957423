/*
 * A director clip that, on each OnStay call, writes the distance between two Transforms into a
 * float variable. OnCaching saves the variable's value and resolves both Transforms once.
 * OnRestoring writes the saved value back.
 */
using UnityEngine;
using Director;
using CoreFoundation;
using CoreFoundation.Variables;

namespace DirectorLibrary
{
	[AddComponentMenu("")]
	[DirectorGraph("Variable/Store Distance", typeof(DirectorGlobalTrack))]
	public class StoreDistance : DirectorClip
	{
		[SerializeField][CustomNamedVariable(true)]
		private NFloat variable = new NFloat(0);	
		[SerializeField][UOAType(typeof(Transform))]
		private CoreFoundation.UObjectAgent srcTransform = new CoreFoundation.UObjectAgent();
		[SerializeField][UOAType(typeof(Transform))]
		private CoreFoundation.UObjectAgent targetTransform = new CoreFoundation.UObjectAgent();
		
		private float resultCache = 0;
		private Transform srcCache = null;
		private Transform targetCache = null;
		protected override void OnCaching ()
		{
			base.OnCaching();
			resultCache = variable.Value;
			srcCache = srcTransform.To<Transform>();
			targetCache = targetTransform.To<Transform>();
		}
		
		protected override void OnRestoring ()
		{
			variable.SetValue(resultCache);
			base.OnRestoring();
		}
		
		protected override void OnStay (float selfTime)
		{
			base.OnStay (selfTime);
			// The Transforms are resolved only in OnCaching, so if either was null then, nothing
			// is written and the variable keeps its value.
			if(srcCache == null || targetCache == null)
			{
				return;
			}
			float result = Vector3.Distance(srcCache.position, targetCache.position);
			variable.SetValue(result);
		}
	}
}

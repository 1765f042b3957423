/*
 * A director clip that, on each OnStay call, tests a condition and stores the result in a bool
 * variable. OnCaching saves the variable's earlier value, and OnRestoring writes it back.
 */
using UnityEngine;
using Director;
using CoreFoundation;
using CoreFoundation.Variables;


namespace DirectorLibrary
{
	[AddComponentMenu("")]
	[DirectorGraph("Variable/Store Condition", typeof(DirectorGlobalTrack))]
	public class StoreCondition : DirectorClip
	{
		[SerializeField][CustomNamedVariable(true)]
		private NBool variable = new NBool();
		[Tooltip("When true, use conditional results to activate")]
		[SerializeField]
		private NCondition source = new NCondition();
		
		/// <summary>
		/// Holds the value saved by OnCaching for OnRestoring.
		/// </summary>
		private bool resultCache = false;

		protected override void OnCaching ()
		{
			base.OnCaching();
			resultCache = variable.Value;
		}
		
		protected override void OnRestoring ()
		{
			variable.SetValue(resultCache);
			base.OnRestoring();
		}
		
		protected override void OnStay (float selfTime)
		{
			base.OnStay (selfTime);
			bool result = source.Test();
			variable.SetValue(result);
		}
	}
}

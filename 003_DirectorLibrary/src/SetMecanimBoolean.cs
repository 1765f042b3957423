/*
 * Sets the Animator bool named by the inherited parameter name. MecanimParameter decides when, and
 * re-applies the value when a later action on the same Animator is restored.
 */
using System;
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [DirectorGraph("Mecanim/Set Boolean", typeof(MecanimTrack))]
    [AddComponentMenu("")]
    public class SetMecanimBoolean : MecanimParameter
    {
        [SerializeField] private bool boolValue = false;
        
        protected override void SetParamter()
        {
            var animator = AnimatorCache;
            if (animator == null)
                return;
            animator.SetBool(ParamName, this.boolValue);
        }
    }
}

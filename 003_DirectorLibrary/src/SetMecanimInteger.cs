/*
 * Sets the Animator integer named by the inherited parameter name. MecanimParameter decides when,
 * and re-applies the value on restore of a later action.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [DirectorGraph("Mecanim/Set Integer", typeof(MecanimTrack))]
    [AddComponentMenu("")]
    public class SetMecanimInteger : MecanimParameter
    {
        [SerializeField] private int intValue = 0;
        
        protected override void SetParamter()
        {
            var animator = AnimatorCache;
            if (animator == null)
                return;
            animator.SetInteger(ParamName, this.intValue);
        }
    }
}

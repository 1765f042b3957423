/*
 * Sets the Animator float named by the inherited parameter name. MecanimParameter decides when,
 * and re-applies the value on restore of a later action.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [DirectorGraph("Mecanim/Set Float", typeof(MecanimTrack))]
    [AddComponentMenu("")]
    public class SetMecanimFloat : MecanimParameter
    {
        [SerializeField] private float floatValue = 0f;
        
        protected override void SetParamter()
        {
            var animator = AnimatorCache;
            if (animator == null)
                return;
            animator.SetFloat(ParamName, this.floatValue);
        }
    }
}

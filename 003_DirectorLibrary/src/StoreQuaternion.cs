/*
 * Binds the generic store action to Quaternion, copying one rotation variable into another on each
 * stay.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using UnityEngine;
using Director;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store Quaternion", typeof(DirectorGlobalTrack))]
    public class StoreQuaternion : StoreVariableAction<NQuaternion, Quaternion>
    {

    }
}

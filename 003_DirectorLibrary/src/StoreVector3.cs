using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    /// <summary>
    /// Keeps a Vector3 variable at a set value for the clip's length.
    /// </summary>
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store Vector3", typeof(DirectorGlobalTrack))]
    public class StoreVector3 : StoreVariableAction<NVector3, Vector3>
    {

    }
}

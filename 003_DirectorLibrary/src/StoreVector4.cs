using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    /// <summary>
    /// Keeps a Vector4 variable at a set value for the clip's length.
    /// </summary>
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store Vector4", typeof(DirectorGlobalTrack))]
    public class StoreVector4 : StoreVariableAction<NVector4, Vector4>
    {

    }
}

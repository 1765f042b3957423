using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    /// <summary>
    /// Keeps a Vector2 variable at a set value for the clip's length.
    /// </summary>
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store Vector2", typeof(DirectorGlobalTrack))]
    public class StoreVector2 : StoreVariableAction<NVector2, Vector2>
    {

    }
}

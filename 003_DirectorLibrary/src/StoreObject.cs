/*
 * Binds the generic store action to UnityEngine.Object, copying one object variable into another.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store Object", typeof(DirectorGlobalTrack))]
    public class StoreObject : StoreVariableAction<NObject, UnityEngine.Object>
    {

    }
}

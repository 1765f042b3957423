/*
 * Binds the generic store action to bool, so each stay copies one bool variable into another.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store Bool", typeof(DirectorGlobalTrack))]
    public class StoreBool : StoreVariableAction<NBool, bool>
    {

    }
}

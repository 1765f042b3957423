/*
 * Binds the generic store action to int, so each stay copies one int variable into another.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store Int", typeof(DirectorGlobalTrack))]
    public class StoreInt : StoreVariableAction<NInt, int>
    {

    }
}

/*
 * Binds the generic store action to string, copying one string variable into another on each stay.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store String", typeof(DirectorGlobalTrack))]
    public class StoreString : StoreVariableAction<NString, string>
    {

    }
}

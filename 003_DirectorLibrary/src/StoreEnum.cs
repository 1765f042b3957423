/*
 * Binds the generic store action to NEnum and System.Enum, copying one enum variable into another.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store Enum", typeof(DirectorGlobalTrack))]
    public class StoreEnum : StoreVariableAction<NEnum, System.Enum>
    {

    }
}

/*
 * Binds the generic store action to Rect, so each stay copies one rect variable into another.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store Rect", typeof(DirectorGlobalTrack))]
    public class StoreRect : StoreVariableAction<NRect, Rect>
    {

    }
}

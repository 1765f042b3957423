/*
 * On caching, this saves the named object variable's current value and then writes the agent's
 * object into it. On restoring, it writes the saved value back.
 */
using System;
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store Agent Object", typeof(DirectorGlobalTrack))]
    public class StoreAgentObject : DirectorAction
    {
        protected override void OnCaching()
        {
            base.OnCaching();
            resultCache = variable.Value;
            variable.SetValue(agentObject.Object);
        }

        protected override void OnRestoring()
        {
            variable.SetValue(resultCache);
            base.OnRestoring();
        }

        [SerializeField]
        [CustomNamedVariable(hide = true)]
        private NObject variable = new NObject();
        [SerializeField]
        private UObjectAgent agentObject = new UObjectAgent();

        /// <summary>
        /// Holds the variable's value from before the last OnCaching and is null until then.
        /// </summary>
        private UnityEngine.Object resultCache = null;
    }
}

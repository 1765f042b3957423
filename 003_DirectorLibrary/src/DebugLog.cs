/*
 * Writes a configured message to the project's Log at a severity chosen in the inspector whenever
 * the action fires on a director track.
 */
using System;
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Misc/Debug Log", typeof(DirectorTrack))]
    public class DebugLog : DirectorAction
    {
        [SerializeField]
        LogType type = LogType.Log;
        [SerializeField]
        NString message = new NString("Log message.");

        protected override void OnTrigger()
        {
            switch (type)
            {
                case LogType.Log:
                    Log.Info(message.Value);
                    break;
                case LogType.Warning:
                    Log.Warning(message.Value);
                    break;
                case LogType.Error:
                    Log.Error(message.Value);
                    break;
                // Exception severity wraps the text in a new Exception, so it goes through
                // Log.Exception rather than a plain string call.
                case LogType.Exception:
                    Log.Exception(new Exception(message.Value));
                    break;
                // Assert has no separate Log call here and is reported as an error; any other
                // LogType value logs nothing.
                case LogType.Assert:
                    Log.Error(message.Value);
                    break;
                default:
                    break;
            }
        }
    }
}

/*
 * Base for handlers of Unity log messages with their stack trace and severity.
 */
using UnityEngine;

public abstract class BuglyCallback
{
	public abstract void OnApplicationLogCallbackHandler(string condition, string stackTrace, LogType type);
}

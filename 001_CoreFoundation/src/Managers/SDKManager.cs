/*
 * Routes named commands to a set of SDK adapters and matches their later results back to the
 * callers. SDKManager.Initialize, a coroutine, creates one adapter per SDKAdapter subtype, sorts
 * them by descending Priority and starts them one at a time, waiting for each to report through
 * OnInitialized. Command and QueueCommand record a pending CommandData under the name, then offer
 * the name to each adapter's ExecuteCommand until one accepts it. When an adapter later calls
 * OnCommanded, the oldest pending entry for that name gets its callback, followed by every
 * persistent callback registered for the name.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;

using CoreFoundation.Helpers;

namespace CoreFoundation.Managers
{
    /// <summary>
    /// Base class for one SDK integration. SDKManager creates instances with
    /// Activator.CreateInstance, so a subtype is only used if that call can construct it without
    /// arguments.
    /// </summary>
    public abstract class SDKAdapter
    {
        /// <summary>
        /// Starts the SDK; returning false makes SDKManager yield CoroutineState.Failed. Returning
        /// true alone does not finish startup: SDKManager keeps waiting until OnInitialized moves
        /// InitState away from -1.
        /// </summary>
        public abstract bool Initialize();

        #region Virtual Member

        /// <summary>
        /// Higher values are started first and are offered commands first. The default of -1 places
        /// an adapter behind any adapter with a priority of 0 or more.
        /// </summary>
        public virtual int Priority
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// Namespace for this adapter's commands. With Prefix "Store", only names such as
        /// "Store.Buy" reach this adapter, and they arrive as "Buy". The empty default accepts only
        /// names without a dot.
        /// </summary>
        public virtual string Prefix
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// First dispatch step, given the command name with the prefix removed. Return true to
        /// claim the command, or false to let bound handlers and then reflection try.
        /// </summary>
        public virtual bool Command(string name, object[] parameters)
        {
            return false;
        }

        public virtual void Shutdown()
        {
        }

        #endregion Virtual Member

        #region Protected Member

        /// <summary>
        /// Binding a name again replaces the earlier handler, so each name keeps one handler.
        /// </summary>
        protected void BindCommand(string name, SDKCommandBindHandler handler)
        {
            if (!handlerDict.ContainsKey(name))
            {
                handlerDict.Add(name, handler);
            }
            else
            {
                handlerDict[name] = handler;
            }
        }

        /// <summary>
        /// Has to be called once startup ends, on failure as well, because SDKManager waits on
        /// InitState. Any pairs in argDict are copied into the app arguments.
        /// </summary>
        protected void OnInitialized(bool result, Dictionary<string, string> argDict = null)
        {
            initState = result ? 1 : 0;

            SDKManager.OnInitialized(argDict);
        }

        /// <summary>
        /// Completes a pending command: the name is prefixed so it matches the key the caller
        /// queued under, e.g. Prefix "Store" and name "Buy" give "Store.Buy"; without a prefix the
        /// name stays as it is.
        /// </summary>
        protected void OnCommanded(string name, params object[] parameters)
        {
            SDKManager.OnCommanded(string.IsNullOrEmpty(Prefix) ? name : string.Format("{0}.{1}", Prefix, name), parameters);
        }

        #endregion Protected Member

        #region Internal Member

        /// <summary>
        /// Example with Prefix "Store": "Store.Buy" passes every check and becomes "Buy",
        /// "StoreX.Buy" fails because the character after the prefix is 'X', and "Buy" fails
        /// because it has no dot. With no prefix, "Buy" is kept as it is and any dotted name is
        /// refused.
        /// </summary>
        internal bool ExecuteCommand(string name, object[] parameters)
        {
            //--------------------------
            // Check prefix match.
            //--------------------------
            string command = name;
            int    index   = name.IndexOf('.');

            if (!string.IsNullOrEmpty(Prefix))
            {
                // There is no prefix in command, return false.
                if (index == -1)
                {
                    return false;
                }

                // Requires a dot right after the prefix length, so the prefix has to match a whole
                // segment.
                if (name.Length <= Prefix.Length || name[Prefix.Length] != '.')
                {
                    return false;
                }

                if (!StringHelper.StartsWith(name, Prefix))
                {
                    return false;
                }

                // Only the first segment is stripped: "Store.Item.Buy" becomes "Item.Buy".
                command = name.Substring(Prefix.Length + 1);
            }
            else
            {
                // There is a prefix in command. (ex.Facebook.Login)
                if (index != -1)
                {
                    return false;
                }
            }

            // Execute command.
            if (this.Command(command, parameters))
            {
                return true;
            }

            // A bound handler that returns false does not end dispatch; the reflection lookup
            // below still gets a try.
            SDKCommandBindHandler bindHandler = null;
            if (handlerDict.TryGetValue(command, out bindHandler))
            {
                if (bindHandler != null)
                {
                    if (bindHandler(command, parameters))
                    {
                        return true;
                    }
                }
            }

            if (this.TryInvokeMethod(command, parameters))
            {
                return true;
            }

            return false;
        }

        internal int InitState
        {
            get
            {
                return this.initState;
            }
        }

        /// <summary>
        /// Looks for an instance method, public or not, named exactly like the command, returning
        /// bool, with a string first parameter and remaining parameters that match the arguments by
        /// count and type. The command name is passed as the first argument, so command "Buy" with
        /// arguments ("gem", 5) matches bool Buy(string cmd, string id, int count).
        /// </summary>
        private bool TryInvokeMethod(string name, object[] parameters)
        {
            MethodInfo[] methods = this.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            for (int i = 0; i < methods.Length; i++)
            {
                MethodInfo method = methods[i];

                if (method.Name != name)
                {
                    continue;
                }

                if (method.ReturnType != typeof(bool))
                {
                    continue;
                }

                ParameterInfo[] parameterInfos = method.GetParameters();

                if (parameterInfos.Length != parameters.Length + 1)
                {
                    continue;
                }

                if (parameterInfos[0].ParameterType != typeof(string))
                {
                    continue;
                }

                bool isMatch = true;

                for (int j = 1; j < parameterInfos.Length; j++)
                {
                    ParameterInfo parameterInfo = parameterInfos[j];
                    object parameter = parameters[j - 1];

                    // A null argument fits only a parameter whose type is not a value type, so it
                    // is refused for int and also for int?.
                    if (parameter == null)
                    {
                        if (parameterInfo.ParameterType.IsValueType)
                        {
                            isMatch = false;
                            break;
                        }
                    }
                    else
                    {
                        // Otherwise the argument's runtime type has to be assignable to the
                        // parameter type: a boxed int matches int or object, but not long.
                        if (!parameterInfo.ParameterType.IsAssignableFrom(parameter.GetType()))
                        {
                            isMatch = false;
                            break;
                        }
                    }
                }

                if (isMatch)
                {
                    // The shared list is reused to build the argument array. The first matching
                    // method in GetMethods order is invoked and its bool result returned; an
                    // exception thrown inside it comes out of Invoke wrapped in
                    // TargetInvocationException.
                    tempParameterList.Clear();
                    tempParameterList.Add(name);
                    tempParameterList.AddRange(parameters);

                    object[] invokeParameters = tempParameterList.ToArray();

                    return (bool)method.Invoke(this, invokeParameters);
                }
            }

            return false;
        }

        #endregion Internal Member

        protected SDKAdapter()
        {
        }

        private int initState = -1; // -1:not - 0:failed - 1:succeeded
        private Dictionary<string, SDKCommandBindHandler> handlerDict = new Dictionary<string, SDKCommandBindHandler>();
        private List<object> tempParameterList = new List<object>();
    }

    public static class SDKManager
    {
        //==============================================
        // Property & Indexer
        //==============================================

        public static bool IsInitialized
        {
            // Set at the end of Initialize's adapter loop. While it is false, Command and
            // QueueCommand reject every name and Shutdown does nothing.
            get
            {
                return isInitialized;
            }
        }

        //==============================================
        // Public / Protected Function
        //==============================================

        public static void RegisterCommandCallback(string name, SDKCommandCallback callback)
        {
            // Persistent callbacks fire on every OnCommanded for the name, unlike the one-shot
            // callback given to Command. Registering the same delegate again moves it to the end
            // of the list instead of adding a second copy.
            if (string.IsNullOrEmpty(name) || callback == null)
            {
                return;
            }

            List<SDKCommandCallback> callbackList = null;
            persistCallbackDict.TryGetValue(name, out callbackList);

            if (callbackList == null)
            {
                callbackList = new List<SDKCommandCallback>();
                persistCallbackDict.Add(name, callbackList);
            }

            for (int i = 0; i < callbackList.Count; i++)
            {
                if (callbackList[i] == callback)
                {
                    callbackList.Remove(callback);
                    break;
                }
            }

            callbackList.Add(callback);
        }

        /// <summary>
        /// Returns true only when the delegate was found and removed. The name's list stays in the
        /// dictionary even when it becomes empty.
        /// </summary>
        public static bool UnregisterCommandCallback(string name, SDKCommandCallback callback)
        {
            if (string.IsNullOrEmpty(name) || callback == null)
            {
                return false;
            }

            List<SDKCommandCallback> callbackList = null;
            persistCallbackDict.TryGetValue(name, out callbackList);

            if (callbackList == null)
            {
                return false;
            }

            for (int i = 0; i < callbackList.Count; i++)
            {
                if (callbackList[i] == callback)
                {
                    callbackList.Remove(callback);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Allows one pending call per name. While an earlier Command with the same name waits for
        /// OnCommanded, a repeat returns true at once and its callback is never stored or called.
        /// The entry also joins the name's queue, so results are matched in order alongside
        /// QueueCommand entries of the same name.
        /// </summary>
        public static bool Command(string name, SDKCommandCallback callback = null, params object[] parameters)
        {
            if (!isInitialized)
            {
                return false;
            }

            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            CommandData uniqueCommandData = null;
            // true here means the name is already pending, not that this call's callback will run.
            if (uniqueCommands.TryGetValue(name, out uniqueCommandData))
            {
                return true;
            }

            uniqueCommandData = new CommandData(name, callback);
            uniqueCommands.Add(name, uniqueCommandData);

            List<CommandData> commandDataList = null;
            if (!queueCommands.TryGetValue(name, out commandDataList))
            {
                commandDataList = new List<CommandData>();
                queueCommands.Add(name, commandDataList);
            }

            commandDataList.Add(uniqueCommandData);

            for (int i = 0; i < sdkList.Count; i++)
            {
                if (sdkList[i].ExecuteCommand(name, parameters))
                {
                    return true;
                }
            }

            // No adapter accepted the name, so both records of this call are withdrawn.
            uniqueCommands.Remove(name);
            commandDataList.Remove(uniqueCommandData);

            return false;
        }

        /// <summary>
        /// Unlike Command, each call adds its own pending entry. Two calls with the same name
        /// therefore expect two OnCommanded results, handed out oldest first.
        /// </summary>
        public static bool QueueCommand(string name, SDKCommandCallback callback = null, params object[] parameters)
        {
            if (!isInitialized)
            {
                return false;
            }

            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            List<CommandData> commandDataList = null;
            if (!queueCommands.TryGetValue(name, out commandDataList))
            {
                commandDataList = new List<CommandData>();
                queueCommands.Add(name, commandDataList);
            }

            CommandData queueCommandData = new CommandData(name, callback);
            commandDataList.Add(queueCommandData);

            for (int i = 0; i < sdkList.Count; i++)
            {
                if (sdkList[i].ExecuteCommand(name, parameters))
                {
                    return true;
                }
            }

            // When no adapter takes the name, only this call's entry is removed; older pending
            // entries stay.
            commandDataList.Remove(queueCommandData);

            return false;
        }

        //==============================================
        // Internal Method
        //==============================================

        internal static IEnumerator Initialize()
        {
            bool skipSDK = false;

            string strSkipSDK = App.GetAppArg("SkipSDK");

            // bool.TryParse accepts only "true" or "false" in any letter case, so only a "true"
            // value skips; other text or a missing argument continues.
            if (!string.IsNullOrEmpty(strSkipSDK) && bool.TryParse(strSkipSDK, out skipSDK) && skipSDK)
            {
                // The caller stops at Skipped, so no adapter is created after this.
                yield return CoroutineState.Skipped;
            }

            // Each subtype that ReflectHelper returns is instantiated once. A type whose creation
            // throws is logged and left out.
            Type[] types = ReflectHelper.GetAllSubTypes(typeof(SDKAdapter));

            for (int i = 0; i < types.Length; i++)
            {
                Type type = types[i];

                try
                {
                    SDKAdapter sdkAdapter = Activator.CreateInstance(type) as SDKAdapter;

                    if (sdkAdapter != null)
                    {
                        sdkList.Add(sdkAdapter);
                    }
                }
                catch (Exception)
                {
                    Log.WarningFormat("This SDK adapter is not supported: {0}", type.Name);
                }
            }

            // Descending order: priority 10 starts before 0, which starts before the default -1.
            // Ties have no guaranteed order.
            sdkList.Sort((a, b) => { return b.Priority.CompareTo(a.Priority); });

            for (int i = 0; i < sdkList.Count; i++)
            {
                SDKAdapter sdk = sdkList[i];

                // Adapters start one at a time. The next one begins only after this one's
                // InitState leaves -1, and the wait yields once per check.
                if (!sdk.Initialize())
                {
                    yield return CoroutineState.Failed;
                }

                while (sdk.InitState == -1)
                {
                    yield return null;
                }

                if (sdk.InitState == 0)
                {
                    yield return CoroutineState.Failed;
                }
            }

            isInitialized = true;
        }

        /// <summary>
        /// Shuts adapters down in the same priority order in which they were started.
        /// </summary>
        internal static void Shutdown()
        {
            if (!isInitialized)
            {
                return;
            }

            for (int i = 0; i < sdkList.Count; i++)
            {
                SDKAdapter sdk = sdkList[i];

                sdk.Shutdown();
            }
        }

        /// <summary>
        /// Copies every pair into the app arguments in the dictionary's enumeration order. A null
        /// dictionary is ignored.
        /// </summary>
        internal static void OnInitialized(Dictionary<string, string> dict)
        {
            if (dict == null)
            {
                return;
            }

            Dictionary<string, string>.Enumerator enumerator = dict.GetEnumerator();

            while (enumerator.MoveNext())
            {
                Launcher.SetAppArg(enumerator.Current.Key, enumerator.Current.Value);
            }
        }

        /// <summary>
        /// Example: after QueueCommand("A", cb1) and QueueCommand("A", cb2), the first
        /// OnCommanded("A") calls cb1 and the second calls cb2. A result with no pending entry
        /// still reaches the persistent callbacks.
        /// </summary>
        internal static void OnCommanded(string name, object[] parameters)
        {
            List<CommandData> commandDataList = null;
            if (queueCommands.TryGetValue(name, out commandDataList) && commandDataList.Count > 0)
            {
                CommandData commandData = commandDataList[0];

                commandDataList.RemoveAt(0);

                // Clearing the unique entry here lets a new Command with this name go out. It is
                // cleared even when the completed entry came from QueueCommand.
                uniqueCommands.Remove(name);

                if (commandData.callback != null)
                {
                    commandData.callback(name, parameters);
                }
            }

            List<SDKCommandCallback> callbackList = null;
            persistCallbackDict.TryGetValue(name, out callbackList);

            if (callbackList != null)
            {
                for (int i = 0; i < callbackList.Count; i++)
                {
                    callbackList[i](name, parameters);
                }
            }
        }

        /// <summary>
        /// Drops all pending commands and persistent callbacks. Adapters and the initialized flag
        /// are kept, so a result that arrives later finds no pending entry.
        /// </summary>
        public static void ResetEnv()
        {
            uniqueCommands.Clear();
            queueCommands.Clear();
            persistCallbackDict.Clear();
        }

        //==============================================
        // CommandData
        //==============================================

        private class CommandData
        {
            public string name;
            public SDKCommandCallback callback;

            public CommandData(string name, SDKCommandCallback callback)
            {
                this.name = name;
                this.callback = callback;
            }
        }

        //==============================================
        // Private Member
        //==============================================

        private static bool isInitialized = false;
        private static List<SDKAdapter> sdkList = new List<SDKAdapter>();
        /// <summary>
        /// Holds at most one entry per name: the pending call made through Command.
        /// </summary>
        private static Dictionary<string, CommandData> uniqueCommands = new Dictionary<string, CommandData>();
        /// <summary>
        /// Pending calls per name in the order they were sent, from both Command and QueueCommand;
        /// index 0 is completed first.
        /// </summary>
        private static Dictionary<string, List<CommandData>> queueCommands = new Dictionary<string, List<CommandData>>();
        /// <summary>
        /// Long-lived callbacks per name, called on every result for that name.
        /// </summary>
        private static Dictionary<string, List<SDKCommandCallback>> persistCallbackDict = new Dictionary<string, List<SDKCommandCallback>>();
    }
}

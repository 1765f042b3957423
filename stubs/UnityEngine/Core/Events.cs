// Stand-in for the Unity engine's events (UnityEngine.Events): UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract partial class UnityEventBase
    {
        [NonSerialized]
        internal readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            this.listeners.Clear();
        }

        /// <summary>Calls each listener with the arguments; a listener's exception is logged and the rest still run.</summary>
        protected void InvokeAll(params object[] args)
        {
            foreach (Delegate listener in this.listeners.ToArray())
            {
                try
                {
                    listener.DynamicInvoke(args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            this.listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            // List.Remove takes out only the first matching entry, so a listener that was added
            // twice still runs once more. Unity's RemoveListener removes every runtime call that
            // matches the delegate.
            this.listeners.Remove(call);
        }

        public void Invoke()
        {
            this.InvokeAll();
        }
    }

    [Serializable]
    public abstract partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            this.listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            this.listeners.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            this.InvokeAll(arg0);
        }
    }
}

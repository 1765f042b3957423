/*
 * Keeps a static registry of listeners for each Animator, so other code can look up who to notify
 * about an animator's events. A null Animator is ignored by every method, and a listener already
 * in the list is not added twice.
 */
using System.Collections.Generic;

using UnityEngine;

namespace CoreFoundation.Utilities
{
    public static class MecanimEventManager
    {
        /// <summary>
        /// Returns the stored list itself rather than a copy, or null for a null Animator or one
        /// that never had a listener.
        /// </summary>
        public static List<IMecanimEventListener> GetListeners(Animator animator)
        {
            if (animator == null)
            {
                return null;
            }

            List<IMecanimEventListener> listeners = null;
            listenerMap.TryGetValue(animator, out listeners);
            return listeners;
        }

        public static void AddListener(Animator animator, IMecanimEventListener listener)
        {
            if (animator == null)
            {
                return;
            }

            List<IMecanimEventListener> listeners = null;
            if (!listenerMap.TryGetValue(animator, out listeners))
            {
                listeners = new List<IMecanimEventListener>();
                listenerMap.Add(animator, listeners);
            }

            if (!listeners.Contains(listener))
            {
                listeners.Add(listener);
            }
        }

        public static void RemoveListener(Animator animator, IMecanimEventListener listener)
        {
            if (animator == null)
            {
                return;
            }

            List<IMecanimEventListener> listeners = null;
            if (listenerMap.TryGetValue(animator, out listeners))
            {
                listeners.Remove(listener);
            }
        }

        /// <summary>
        /// Entries are created by the first AddListener for an Animator; RemoveListener only
        /// shrinks the list and keeps the entry.
        /// </summary>
        private static Dictionary<Animator, List<IMecanimEventListener>> listenerMap = new Dictionary<Animator, List<IMecanimEventListener>>();
    }
}

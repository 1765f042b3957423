/*
 * MonoBehaviour form of the singleton: Awake stores the component in a static field and logs an
 * error on a second one, and OnDestroy clears that field. Overrides must call the base methods to
 * keep this working.
 */
using UnityEngine;

namespace CoreFoundation {
    public class SingletonComponent<T> : MonoBehaviour where T : class {
        
        private static T instance = null;

        public static T Instance {
            get {
                return instance;
            }
        }

        protected virtual void Awake() {
            if (instance != null) {
                Log.Error("Multiple instance of a singleton '" + GetType().Name + "' component.");
            }
            instance = this as T;
        }

        protected virtual void OnDestroy() {
            instance = null;
        }
    }
}

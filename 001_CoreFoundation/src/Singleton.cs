/*
 * Plain-class singleton base: the protected constructor stores each new instance in a static field
 * and logs an error when one was already stored.
 */
namespace CoreFoundation {
    public class Singleton<T> where T : class {
        
        private static T instance = null;

        public static T Instance {
            get {
                return instance;
            }
        }

        public static TSubType Create< TSubType >() where TSubType : Singleton< T >, new() {
            if(Instance != null) {
                return Instance as TSubType;
            }
            return new TSubType();
        }

        /// <summary>
        /// Clears the static slot no matter which instance calls it, so a later Create constructs a
        /// new object.
        /// </summary>
        public void Release() {
            instance = null;
        }

        protected Singleton() {
            if(instance != null) {
                Log.Error("Multiple instance of a singleton '" + GetType().Name + "'.");
            }
            instance = this as T;
        }
    }
}

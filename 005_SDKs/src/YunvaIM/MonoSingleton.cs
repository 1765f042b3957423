using UnityEngine;

namespace YunvaIM
{
    /// <summary>
    /// Scene singleton: a placed instance is reused, and one is created on first access if none
    /// exists.
    /// </summary>
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        private static T m_Instance = null;

        protected MonoSingleton() { }

        private static bool isPlaying = true;

        public static T instance
        {
            get
            {
                // After application quit this stays false, so no new object is created during
                // teardown.
                if (!isPlaying)
                {
                    return null;
                }
                // Instance required for the first time, we look for it
                if (m_Instance == null)
                {
                    // An instance found in the scene is not given an Init call.
                    m_Instance = FindObjectOfType(typeof(T)) as T;

                    // Object not found, we create a temporary one
                    if (m_Instance == null)
                    {
                        // Adding the component runs Awake, which already sets m_Instance.
                        m_Instance = new GameObject("Singleton of " + typeof(T), typeof(T)).GetComponent<T>();
                        m_Instance.Init();//强制初始化一次
                    }
                }

                return m_Instance;
            }
        }

        private void Awake()
        {
            if (m_Instance == null)
            {
                // The first instance to wake wins. Later instances are neither stored nor
                // destroyed.
                m_Instance = this as T;
            }
        }

        /// <summary>
        /// 用于显示的创建管理器
        /// </summary>
        public void Create() { }

        /// <summary>
        /// 初始化
        /// MonoSinleton基类无法自动初始化 所有继承于MonoSinleton的派生类 必须要有一个init函数
        /// </summary>
        public virtual void Init() { }

        /// <summary>
        /// 销毁  程序退出时
        /// </summary>
        void OnApplicationQuit()
        {
            m_Instance = null;
            isPlaying = false;
        }
    }
}

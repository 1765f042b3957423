// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour (UnityEngine): what a GameObject
// holds; MonoBehaviour's engine messages are found by reflection and called by the stand-in's player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject attachedGameObject;
        internal bool awoken;

        public GameObject gameObject
        {
            get { return this.attachedGameObject; }
        }

        public Transform transform
        {
            get { return this.attachedGameObject != null ? this.attachedGameObject.transform : null; }
        }

        public string tag
        {
            get { return this.gameObject.tag; }
            set { this.gameObject.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return this.gameObject.CompareTag(tag);
        }

        public Component GetComponent(Type type)
        {
            return this.gameObject.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return this.gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return this.gameObject.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results)
        {
            this.gameObject.GetComponents(results);
        }

        public T GetComponentInChildren<T>()
        {
            return this.gameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return this.gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return this.gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return this.gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            this.gameObject.GetComponentsInChildren(results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            this.gameObject.GetComponentsInChildren(includeInactive, results);
        }

        public T GetComponentInParent<T>()
        {
            return this.gameObject.GetComponentInParent<T>();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            return this.gameObject.GetComponentsInParent<T>(includeInactive);
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            this.gameObject.GetComponentsInParent(includeInactive, results);
        }

        public void SendMessage(string methodName)
        {
            this.gameObject.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            this.gameObject.SendMessage(methodName, value);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            this.gameObject.SendMessage(methodName, value, options);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            this.gameObject.BroadcastMessage(methodName, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            this.gameObject.BroadcastMessage(methodName, parameter, options);
        }
    }

    public partial class Behaviour : Component
    {
        private bool enabledFlag = true;
        internal bool enableCalled;

        public bool enabled
        {
            get
            {
                return this.enabledFlag;
            }
            set
            {
                if (this.enabledFlag == value)
                {
                    return;
                }

                this.enabledFlag = value;
                if (this.gameObject != null && this.gameObject.activeInHierarchy && this.awoken)
                {
                    if (value)
                    {
                        EngineLoop.Enable(this);
                    }
                    else
                    {
                        EngineLoop.Disable(this);
                    }
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return this.enabledFlag && this.gameObject != null && this.gameObject.activeInHierarchy && !this.destroyed; }
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool started;

        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }

            if (this.gameObject == null || !this.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + this.name + "' is inactive!");
                return null;
            }

            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            EngineLoop.StopCoroutines(this, routine, null);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                EngineLoop.StopCoroutines(this, null, routine);
            }
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopCoroutines(this, null, null);
        }

        public void Invoke(string methodName, float time)
        {
            EngineLoop.Invoke(this, methodName, time);
        }

        /// <summary>
        /// Cancels every pending Invoke on this behaviour, as Unity's parameterless CancelInvoke
        /// does. This stub has no CancelInvoke(string), InvokeRepeating or IsInvoking, which
        /// Unity's MonoBehaviour offers.
        /// </summary>
        public void CancelInvoke()
        {
            EngineLoop.CancelInvoke(this, null);
        }

    }
}

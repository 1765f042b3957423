// Stand-in for the Unity engine's Transform (UnityEngine): position, rotation and scale in a real hierarchy;
// world values come from the parent chain.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public partial class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentTransform;
        private Vector3 localPositionValue = Vector3.zero;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;

        public bool hasChanged { get; set; } = true;

        public Transform parent
        {
            get { return this.parentTransform; }
            set { this.SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform != null)
                {
                    t = t.parentTransform;
                }

                return t;
            }
        }

        public int childCount
        {
            get { return this.children.Count; }
        }

        public Transform GetChild(int index)
        {
            return this.children[index];
        }

        public int GetSiblingIndex()
        {
            if (this.parentTransform != null)
            {
                return this.parentTransform.children.IndexOf(this);
            }

            SceneManagement.SceneData scene = this.gameObject.sceneData;
            return scene != null ? scene.roots.IndexOf(this.gameObject) : 0;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
            {
                if (t == parent)
                {
                    return true;
                }
            }

            return false;
        }

        public void SetParent(Transform parent)
        {
            this.SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == this.parentTransform || (parent != null && parent.IsChildOf(this)))
            {
                return;
            }

            Vector3 worldPosition = this.position;
            Quaternion worldRotation = this.rotation;
            Vector3 worldScale = this.lossyScale;
            bool wasActive = this.gameObject.activeInHierarchy;
            GameObject go = this.gameObject;

            if (this.parentTransform != null)
            {
                go.sceneData = this.parentTransform.root.gameObject.sceneData;
                this.parentTransform.children.Remove(this);
            }
            else if (go.sceneData != null)
            {
                go.sceneData.roots.Remove(go);
            }

            this.parentTransform = parent;
            if (parent != null)
            {
                parent.children.Add(this);
                go.sceneData = null;
            }
            else if (go.sceneData != null)
            {
                go.sceneData.roots.Add(go);
            }

            if (worldPositionStays)
            {
                this.position = worldPosition;
                this.rotation = worldRotation;
                Vector3 parentScale = parent != null ? parent.lossyScale : Vector3.one;
                this.localScaleValue = new Vector3(
                    parentScale.x != 0f ? worldScale.x / parentScale.x : 0f,
                    parentScale.y != 0f ? worldScale.y / parentScale.y : 0f,
                    parentScale.z != 0f ? worldScale.z / parentScale.z : 0f);
            }

            this.hasChanged = true;
            if (wasActive != go.activeInHierarchy)
            {
                EngineLoop.HierarchyActivityChanged(go, go.activeInHierarchy);
            }

            EngineLoop.SendMessage(go, "OnTransformParentChanged", null);
        }

        /// <summary>Finds a descendant by a '/' separated path of names.</summary>
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }

                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }

                if (next == null)
                {
                    return null;
                }

                current = next;
            }

            return current;
        }

        [Obsolete("FindChild has been deprecated. Use Find instead.")]
        public Transform FindChild(string name)
        {
            return this.Find(name);
        }

        public IEnumerator GetEnumerator()
        {
            // This enumerates a copy of the children taken when enumeration starts, so reparenting
            // during a foreach does not skip any children; Unity's enumerator instead reads the
            // live list by index.
            return this.children.ToArray().GetEnumerator();
        }

        public Vector3 localPosition
        {
            get { return this.localPositionValue; }
            set { this.localPositionValue = value; this.hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get { return this.localRotationValue; }
            set { this.localRotationValue = value; this.hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return this.localScaleValue; }
            set { this.localScaleValue = value; this.hasChanged = true; }
        }

        public Vector3 position
        {
            get
            {
                return this.parentTransform == null
                    ? this.localPositionValue
                    : this.parentTransform.localToWorldMatrix.MultiplyPoint3x4(this.localPositionValue);
            }
            set
            {
                this.localPosition = this.parentTransform == null
                    ? value
                    : this.parentTransform.worldToLocalMatrix.MultiplyPoint3x4(value);
            }
        }

        public Quaternion rotation
        {
            get
            {
                return this.parentTransform == null
                    ? this.localRotationValue
                    : this.parentTransform.rotation * this.localRotationValue;
            }
            set
            {
                this.localRotation = this.parentTransform == null
                    ? value
                    : Quaternion.Inverse(this.parentTransform.rotation) * value;
            }
        }

        public Vector3 eulerAngles
        {
            get { return this.rotation.eulerAngles; }
            set { this.rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get
            {
                return this.parentTransform == null
                    ? this.localScaleValue
                    : Vector3.Scale(this.parentTransform.lossyScale, this.localScaleValue);
            }
        }

        public Vector3 forward
        {
            get { return this.rotation * Vector3.forward; }
            set { this.rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return this.rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return this.rotation * Vector3.up; }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(this.localPositionValue, this.localRotationValue, this.localScaleValue);
                return this.parentTransform == null ? local : this.parentTransform.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return this.localToWorldMatrix.inverse; }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            return this.localToWorldMatrix.MultiplyPoint3x4(position);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            return this.worldToLocalMatrix.MultiplyPoint3x4(position);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return this.rotation * direction;
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(this.rotation) * direction;
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            return this.localToWorldMatrix.MultiplyVector(vector);
        }

    }
}

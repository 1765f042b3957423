/*
 * Keeps at most one GameObject per numbered slot, each shown by the DirectModelRender at the same
 * index in displays. AddModel checks the slot and the object, records it, hands it to that display
 * and activates both. RemoveData and ClearData deactivate objects and disable displays. SetTop
 * changes depth offsets so one slot's object sits further back, and with disableClear set,
 * disabling this component clears everything.
 */
#region Using Statement

using System.Collections.Generic;
using UnityEngine;

#endregion

namespace ExtraFoundation.Components
{
    [AddComponentMenu("MelvaLio/Extra/UI Direct Multi Model Render")]
    public class DirectMultiModelRender : MonoBehaviour
    {
        /// <summary>
        /// Maps slot index to object; AddModel keeps any object from appearing under two slots.
        /// </summary>
        private Dictionary<int, GameObject> objs = new Dictionary<int, GameObject>();

        public Camera SrcCamera { get; set; }

        [SerializeField] private List<DirectModelRender> displays = new List<DirectModelRender>();

        /// <summary>
        /// 是否在脚本关闭时自动清除数据
        /// </summary>
        [SerializeField] private bool disableClear = false;

        #region public

        /// <summary>
        /// Fails on a null object, a negative or out-of-range index, an empty display slot, or an
        /// object already held under any slot, including this one. An occupied slot gets the new
        /// object in place of the old one.
        /// </summary>
        public bool AddModel(GameObject obj, int index, Vector3 forward)
        {
            if (obj == null || index < 0)
                return false;
            if (displays.Count <= index)
                return false;

            if (displays[index] == null)
                return false;

            if (objs.ContainsValue(obj))
                return false;

            if (objs.ContainsKey(index))
            {
                objs[index] = obj;
            }
            else
            {
                objs.Add(index, obj);
            }

            displays[index].SetObject(obj, forward);
            objs[index].SetActive(true);
            displays[index].enabled = true;
            return true;
        }

        /// <summary>
        /// Without a camera or object, forward is Vector3.forward. Otherwise it is the object's
        /// current forward in the camera's local space, passed on as the display's local direction.
        /// </summary>
        public bool AddModel(GameObject obj, int index)
        {
            Vector3 forward = Vector3.forward;
            if (obj != null && SrcCamera != null)
            {
                forward = SrcCamera.transform.InverseTransformDirection(obj.transform.forward);
            }

            return AddModel(obj, index, forward);
        }

        public bool RemoveData(int index)
        {
            GameObject obj;
            if (!objs.TryGetValue(index, out obj))
                return false;
            // A destroyed object still has its entry removed, but its display stays enabled.
            if (obj != null)
            {
                obj.SetActive(false);
                displays[index].enabled = false;
            }

            return objs.Remove(index);
        }

        public bool RemoveData(GameObject obj)
        {
            if (obj == null)
                return false;
            // Each removal inside the foreach is followed at once by return, so enumeration does
            // not go on over the changed dictionary.
            foreach (KeyValuePair<int, GameObject> pair in objs)
            {
                if (pair.Value == obj)
                {
                    objs.Remove(pair.Key);
                    obj.SetActive(false);
                    if (displays[pair.Key] != null)
                    {
                        displays[pair.Key].enabled = false;
                    }
                    return true;
                }
            }

            return false;
        }

        public void ClearData()
        {
            foreach (KeyValuePair<int, GameObject> pair in objs)
            {
                if (pair.Value != null)
                {
                    pair.Value.SetActive(false);
                }
            }

            // Every display is shut down, including slots that hold no object.
            for (int i = 0; i < displays.Count; i++)
            {
                if (displays[i] != null)
                {
                    displays[i].ShutDown();
                }
            }

            objs.Clear();
        }

        /// <summary>
        /// Only the chosen slot gets depth; every other display goes back to 0. With depth 1, that
        /// object sits three extent lengths behind its rect instead of one. An index with no
        /// display simply resets them all.
        /// </summary>
        public void SetTop(int index, float depth = 1)
        {
            for (int i = 0; i < displays.Count; i++)
            {
                if (displays[i] == null)
                    continue;
                if (i == index)
                {
                    displays[i].DepthOffset = depth;
                }
                else
                {
                    displays[i].DepthOffset = 0f;
                }
            }
        }

        #endregion

        #region Msg

        void OnDisable()
        {
            if (disableClear)
            {
                ClearData();
            }
        }

        #endregion
    }
}

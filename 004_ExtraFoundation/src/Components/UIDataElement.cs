using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CoreFoundation;

namespace ExtraFoundation.Components
{
    /// <summary>
    /// UI管理元素扩展
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("MelvaLio/Extra/UIDataElement")]
    public class UIDataElement : UnityEngine.EventSystems.UIBehaviour
    {
        /// <summary>
        /// 素材数据
        /// </summary>
        [SerializeField]
        private UFullDataSet dataSet = null;

        /// <summary>
        /// 获取对象
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public UnityEngine.Object GetObject(string key)
        {
            // Returns the Value of the keyed lookup in the serialized set.
            return dataSet.GetObject(key).Value;
        }
        /// <summary>
        /// 获取所有组件
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public UnityEngine.Object[] GetObjects(string key)
        {
            // A failed lookup yields null rather than an empty array, so callers must check for
            // null.
            var list = GetItemList<UnityEngine.Object>(key);
            return list == null ? null : list.ToArray();
        }
        /// <summary>
        /// 获取UI Image
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Image[] GetImages(string key)
        {
            var list = GetItemList<Image>(key);
            return list == null ? null : list.ToArray();
        }
        /// <summary>
        /// 获取UI Raw Image
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public RawImage[] GetRawImages(string key)
        {
            var list = GetItemList<RawImage>(key);
            return list == null ? null : list.ToArray();
        }

        /// <summary>
        /// 获取vector3
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Vector3 GetVector3(string key)
        {
            return dataSet.GetVector3(key).Value;
        }
        /// <summary>
        /// 获取true或false的值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool GetBool(string key)
        {
            return dataSet.GetBool(key).Value;
        }
        /// <summary>
        /// 获取int值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public int GetInt(string key)
        {
            return dataSet.GetInt(key).Value;
        }
        /// <summary>
        /// 获取float
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public float GetFloat(string key)
        {
            return dataSet.GetFloat(key).Value;
        }
        /// <summary>
        /// 获取字符串
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetString(string key)
        {
            return dataSet.GetString(key).Value;
        }

        /// <summary>
        /// 获取列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        private List<T> GetItemList<T>(string key) where T : UnityEngine.Object
        {
            // Typed lookup: a false Result means the key did not give a list of T.
            var result = dataSet.GetObjects<T>(key);
            if (!result.Result)
            {
                return null;
            }
            return result.Value;
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        public UFullDataSet getData()
        {
            // Returns the serialized set itself, so edits through it affect this element.
            return dataSet;
        }
        /// <summary>
        /// 销毁
        /// </summary>
        public void Destroy()
        {
            // Drops only the reference; the data set asset is not destroyed.
            dataSet = null;
        }
    }
}

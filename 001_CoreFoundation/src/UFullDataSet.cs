using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CoreFoundation.Variables;

namespace CoreFoundation
{
    /// <summary>
    /// 完整数据集：在单值之外还可按键保存数组，并可按成员类型取值（对象映射使用）
    /// </summary>
    [Serializable]
    public class UFullDataSet : UDataSet
    {
        [SerializeField] private List<string> arrayKeys = new List<string>();
        [SerializeField] private List<NArray> arrays = new List<NArray>();

        public DataResult<Color> GetColor(string key)
        {
            NValue value = Find(key, MutableType.Color);
            return new DataResult<Color>(value != null, value != null ? value.ColorValue : Color.white);
        }

        public DataResult<List<Color>> GetColors(string key)
        {
            return GetList<Color>(key, NamedVariableType.Color);
        }

        /// <summary>
        /// The objects of an object array; an element that is not a T comes back as null.
        /// </summary>
        public DataResult<List<T>> GetObjects<T>(string key) where T : UnityEngine.Object
        {
            return GetList<T>(key, NamedVariableType.Object);
        }

        /// <summary>
        /// The data for a member named name of the given type: a single value that is a type, or
        /// an array whose elements fit an array or List&lt;&gt; type. Result is false otherwise.
        /// </summary>
        public DataResult<object> GetData(string name, Type type)
        {
            NValue value = Find(name);
            if (value != null)
            {
                object data = value.Value;
                bool fits = data == null ? !type.IsValueType : type.IsInstanceOfType(data);
                return new DataResult<object>(fits, fits ? data : null);
            }

            NArray array = FindArray(name);
            Type elementType = type.IsArray ? type.GetElementType() :
                type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (array == null || elementType == null)
            {
                return new DataResult<object>(false, null);
            }

            Array items = Array.CreateInstance(elementType, array.Length);
            for (int i = 0; i < array.Length; i++)
            {
                object item = array[i];
                if (item != null && !elementType.IsInstanceOfType(item))
                {
                    return new DataResult<object>(false, null);
                }

                items.SetValue(item, i);
            }

            if (type.IsArray)
            {
                return new DataResult<object>(true, items);
            }

            IList list = (IList) Activator.CreateInstance(type);
            for (int i = 0; i < items.Length; i++)
            {
                list.Add(items.GetValue(i));
            }

            return new DataResult<object>(true, list);
        }

        /// <summary>
        /// The elements of the array under key when its elements are of elementType; an element that
        /// is not a T comes back as T's default.
        /// </summary>
        private DataResult<List<T>> GetList<T>(string key, NamedVariableType elementType)
        {
            NArray array = FindArray(key);
            if (array == null || array.ElementType != elementType)
            {
                return new DataResult<List<T>>(false, null);
            }

            List<T> list = new List<T>();
            for (int i = 0; i < array.Length; i++)
            {
                list.Add(array[i] is T ? (T) array[i] : default(T));
            }

            return new DataResult<List<T>>(true, list);
        }

        private NArray FindArray(string key)
        {
            int index = arrayKeys.IndexOf(key);
            return index >= 0 && index < arrays.Count ? arrays[index] : null;
        }
    }
}

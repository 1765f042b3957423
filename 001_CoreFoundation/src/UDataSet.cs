using System;
using System.Collections.Generic;
using UnityEngine;
using CoreFoundation.Variables;

namespace CoreFoundation
{
    /// <summary>
    /// 数据查询结果：Result表示是否取到，Value为取到的值
    /// </summary>
    public struct DataResult<T>
    {
        public bool Result;
        public T Value;

        public DataResult(bool result, T value)
        {
            this.Result = result;
            this.Value = value;
        }
    }

    /// <summary>
    /// 键值数据集，每个键对应一个可序列化的值
    /// </summary>
    [Serializable]
    public class UDataSet
    {
        [SerializeField] private List<string> keys = new List<string>();
        [SerializeField] private List<NValue> values = new List<NValue>();

        /// <summary>
        /// Each GetX returns a new local variable holding the keyed value, or the type's default
        /// when the key is missing or holds another kind of value.
        /// </summary>
        public NBool GetBool(string key)
        {
            NValue value = Find(key, MutableType.Bool);
            return new NBool(value != null && value.BoolValue);
        }

        public NInt GetInt(string key)
        {
            NValue value = Find(key, MutableType.Int);
            return new NInt(value != null ? value.IntValue : 0);
        }

        public NFloat GetFloat(string key)
        {
            NValue value = Find(key, MutableType.Float);
            return new NFloat(value != null ? value.FloatValue : 0f);
        }

        public NString GetString(string key)
        {
            NValue value = Find(key, MutableType.String);
            return new NString(value != null ? value.StringValue : null);
        }

        public NVector3 GetVector3(string key)
        {
            NValue value = Find(key, MutableType.Vector3);
            return new NVector3(value != null ? value.Vector3Value : Vector3.zero);
        }

        public NObject GetObject(string key)
        {
            NValue value = Find(key, MutableType.Object);
            return new NObject(value != null ? value.ObjectValue : null);
        }

        /// <summary>
        /// The value stored under key, or null when there is none.
        /// </summary>
        protected NValue Find(string key)
        {
            int index = keys.IndexOf(key);
            return index >= 0 && index < values.Count ? values[index] : null;
        }

        /// <summary>
        /// The value stored under key when it holds that type, or null.
        /// </summary>
        protected NValue Find(string key, MutableType type)
        {
            NValue value = Find(key);
            return value != null && value.Type == type ? value : null;
        }
    }
}

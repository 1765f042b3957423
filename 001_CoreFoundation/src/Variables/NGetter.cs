using System;
using System.Reflection;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// Serialized getter, the counterpart of NSetterData: Invoke reads a target object's public
    /// property, or the result of its public parameterless method, by name into the stored value.
    /// </summary>
    [Serializable]
    public class NGetter
    {
        [SerializeField] private bool enable = true;
        [SerializeField] private UnityEngine.Object targetUObject = null;
        [SerializeField] private string propertyName = String.Empty;
        [SerializeField] private string methodName = String.Empty;
        [SerializeField] private NValue value = new NValue();

        /// <summary>
        /// A disabled getter does nothing on Invoke.
        /// </summary>
        public bool Enable
        {
            get => enable;
            set => enable = value;
        }

        /// <summary>
        /// A non-empty propertyName takes priority over methodName. A missing member, or a result
        /// type that MutableValue cannot hold, is logged and leaves the value as it was.
        /// </summary>
        public void Invoke()
        {
            if (!enable || targetUObject == null)
            {
                return;
            }

            Type type = targetUObject.GetType();
            object result = null;
            Type resultType = null;
            if (!string.IsNullOrEmpty(propertyName))
            {
                PropertyInfo propertyInfo = type.GetProperty(propertyName);
                if (propertyInfo == null || !propertyInfo.CanRead)
                {
                    Log.ErrorFormat("Can't find property:{0}", propertyName);
                    return;
                }

                resultType = propertyInfo.PropertyType;
                result = propertyInfo.GetValue(targetUObject, null);
            }
            else if (!string.IsNullOrEmpty(methodName))
            {
                MethodInfo methodInfo = type.GetMethod(methodName, Type.EmptyTypes);
                if (methodInfo == null || methodInfo.ReturnType == typeof(void))
                {
                    Log.ErrorFormat("Method not exsits:{0}", methodName);
                    return;
                }

                resultType = methodInfo.ReturnType;
                result = methodInfo.Invoke(targetUObject, null);
            }
            else
            {
                return;
            }

            MutableType mutableType = MutableValue.GetType(resultType);
            if ((int)mutableType < 0)
            {
                Log.ErrorFormat("Not support type:{0}", resultType);
                return;
            }

            value.Type = mutableType;
            value.Value = result;
        }
    }
}

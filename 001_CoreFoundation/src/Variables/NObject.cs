using System;
using CoreFoundation.Helpers;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名引擎对象变量
    /// </summary>
    [Serializable]
    public class NObject : NamedVariable<UnityEngine.Object>
    {
        public override NamedVariableType Type => NamedVariableType.Object;

        public NObject()
        {
        }

        public NObject(UnityEngine.Object value) : base(value)
        {
        }

        /// <summary>
        /// The value as T, or the T component of a GameObject or of a component's GameObject.
        /// </summary>
        public T To<T>() where T : class
        {
            return UObjectHelper.To<T>(Value);
        }
    }
}

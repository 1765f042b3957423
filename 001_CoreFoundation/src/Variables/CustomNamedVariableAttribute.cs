/*
 * Editor marker for named-variable fields; each constructor sets at most one option, leaving the
 * other at false or null.
 */
using System;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名变量字段的编辑器标记：hide为true时只显示变量链接而隐藏本地值，type限定对象变量可选的类型
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CustomNamedVariableAttribute : Attribute
    {
        public bool hide = false;

        public Type type = null;

        public CustomNamedVariableAttribute()
        {
        }

        public CustomNamedVariableAttribute(bool hide)
        {
            this.hide = hide;
        }

        public CustomNamedVariableAttribute(Type type)
        {
            this.type = type;
        }
    }
}

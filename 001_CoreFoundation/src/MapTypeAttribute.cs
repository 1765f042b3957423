/*
 * Attribute that stores a set of types, a mode flag and an optional group name; the constructors
 * only record these values and the three read-only properties return them, so the attribute itself
 * filters nothing.
 */
using System;

namespace CoreFoundation
{
    public class MapTypeAttribute : Attribute
    {
        public Type[] Group { get { return group; } }
        public bool IsFullMapMode { get { return isFullMapMode; } }
        public string Name { get { return name; } }

        /// <summary>
        /// 类型集合
        /// </summary>
        private Type[] group;

        /// <summary>
        /// 抽象程序集名
        /// </summary>
        private string name;

        /// <summary>
        /// 是否是全类型包含模式
        /// </summary>
        private bool isFullMapMode = false;

        /// <summary>
        /// 所有可映射类型被反射时，都会过滤标注本属性的范围
        /// </summary>
        /// <param name="isFullMapMode">
        /// 标注属性的集合内容：true负责包含集合定义所有类，false负责反扣集合内定义的类
        /// </param>
        /// <param name="group">类型集合</param>
        public MapTypeAttribute(bool isFullMapMode, params Type[] group)
        {
            this.isFullMapMode = isFullMapMode;
            this.group = group;
        }

        /// <summary>
        /// 给同一抽象程序集分发组，一般用于大量映射类支持，减少扫描开销
        /// </summary>
        public MapTypeAttribute(string name, bool isFullMapMode, params Type[] group)
        {
            // The named form stores the same flag and types plus a group name; the other
            // constructor leaves Name null.
            this.name = name;
            this.isFullMapMode = isFullMapMode;
            this.group = group;
        }
    }
}

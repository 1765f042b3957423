using System;

namespace CoreFoundation
{
    /// <summary>
    /// 可变类型
    /// </summary>
    public enum MutableType
    {
        /// <summary>
        /// 不支持的类型
        /// </summary>
        None = -1,

        /// <summary>
        /// 整型
        /// </summary>
        Int = 0,

        /// <summary>
        /// 浮点
        /// </summary>
        Float,

        /// <summary>
        /// 布尔
        /// </summary>
        Bool,

        /// <summary>
        /// 字符串
        /// </summary>
        String,

        /// <summary>
        /// 二维矢量
        /// </summary>
        Vector2,

        /// <summary>
        /// 三维矢量
        /// </summary>
        Vector3,

        /// <summary>
        /// 四维矢量
        /// </summary>
        Vector4,

        /// <summary>
        /// 四元数
        /// </summary>
        Quaternion,

        /// <summary>
        /// 矩形
        /// </summary>
        Rect,

        /// <summary>
        /// 颜色
        /// </summary>
        Color,

        /// <summary>
        /// 枚举
        /// </summary>
        Enum,

        /// <summary>
        /// 对象
        /// </summary>
        Object
    }
}

using System;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名变量类型
    /// </summary>
    public enum NamedVariableType
    {
        /// <summary>
        /// 整型
        /// </summary>
        Int = 0,

        /// <summary>
        /// 浮点型
        /// </summary>
        Float = 1,

        /// <summary>
        /// 布尔型
        /// </summary>
        Bool = 2,

        /// <summary>
        /// 字符串类型
        /// </summary>
        String = 3,

        /// <summary>
        /// 二维矢量
        /// </summary>
        Vector2 = 4,

        /// <summary>
        /// 三维矢量
        /// </summary>
        Vector3 = 5,

        /// <summary>
        /// 四维矢量
        /// </summary>
        Vector4 = 6,

        /// <summary>
        /// 四元数
        /// </summary>
        Quaternion = 7,

        /// <summary>
        /// 矩形
        /// </summary>
        Rect = 8,

        /// <summary>
        /// 颜色
        /// </summary>
        Color = 9,

        /// <summary>
        /// 系统对象类型
        /// </summary>
        Object = 10,

        /// <summary>
        /// 枚举
        /// </summary>
        Enum = 11,

        /// <summary>
        /// 数组
        /// </summary>
        Array = 12
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;

namespace CoreFoundation.Helpers
{
    /// <summary>
    /// 反射辅助：按全名在所有已加载的程序集中查找类型（结果缓存），创建实例，查找子类型。
    /// </summary>
    public static class ReflectHelper
    {
        /// <summary>
        /// Full name to type, misses included; RefreshTypes clears it after new assemblies load.
        /// </summary>
        private static Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        /// <summary>
        /// Finds a type by its full name (e.g. "CoreFoundation.Assets.AssetDefaultLoader") in every
        /// loaded assembly; null when no assembly holds it.
        /// </summary>
        public static Type GetType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return null;
            }

            Type type = null;
            if (typeCache.TryGetValue(fullName, out type))
            {
                return type;
            }

            type = Type.GetType(fullName, false);
            if (type == null)
            {
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < assemblies.Length && type == null; i++)
                {
                    type = assemblies[i].GetType(fullName, false);
                }
            }

            typeCache[fullName] = type;
            return type;
        }

        /// <summary>
        /// 清空类型缓存（加载新的程序集之后调用）
        /// </summary>
        public static void RefreshTypes()
        {
            typeCache.Clear();
        }

        /// <summary>
        /// Creates an instance through the parameterless constructor, public or not. A null type,
        /// or one that cannot be constructed, gives null.
        /// </summary>
        public static object Create(Type type)
        {
            if (type == null || type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            {
                return null;
            }

            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (Exception e)
            {
                Log.Exception(e);
                return null;
            }
        }

        /// <summary>
        /// Every concrete class in the loaded assemblies that derives from or implements baseType,
        /// each full name once.
        /// </summary>
        public static Type[] GetAllSubTypes(Type baseType)
        {
            List<Type> result = new List<Type>();
            if (baseType == null)
            {
                return result.ToArray();
            }

            HashSet<string> names = new HashSet<string>();
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++)
            {
                Type[] types = null;
                try
                {
                    types = assemblies[i].GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }

                for (int j = 0; j < types.Length; j++)
                {
                    Type type = types[j];
                    if (type == null || type == baseType || type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
                    {
                        continue;
                    }

                    if (baseType.IsAssignableFrom(type) && names.Add(type.FullName))
                    {
                        result.Add(type);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// 获取成员的特性，没有时返回null
        /// </summary>
        public static T GetAttribute<T>(MemberInfo memberInfo, bool inherit) where T : Attribute
        {
            if (memberInfo == null)
            {
                return null;
            }

            object[] attributes = memberInfo.GetCustomAttributes(typeof(T), inherit);
            return attributes.Length > 0 ? attributes[0] as T : null;
        }

        /// <summary>
        /// Whether a value of type can be assigned to target (same type, subclass or implementer).
        /// </summary>
        public static bool IsAssignableTo(Type type, Type target)
        {
            if (type == null || target == null)
            {
                return false;
            }

            return target.IsAssignableFrom(type);
        }

        /// <summary>
        /// A shallow copy: ICloneable.Clone when implemented, a member-wise copy otherwise.
        /// </summary>
        public static object Clone(object source)
        {
            if (source == null)
            {
                return null;
            }

            ICloneable cloneable = source as ICloneable;
            if (cloneable != null)
            {
                return cloneable.Clone();
            }

            return memberwiseClone.Invoke(source, null);
        }

        private static MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    }
}

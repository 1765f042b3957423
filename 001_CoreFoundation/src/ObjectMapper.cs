/*
 * Creates an object from a stored class name and fills its members from a serialized data set. Map
 * resolves the type; for a Component type it reuses or adds a component on the given GameObject,
 * and otherwise it calls the parameterless constructor. MapDatas then copies in each matching
 * entry. GetSerializedMembers chooses the members that take part by walking the class hierarchy
 * base-first and dropping methods, NonSerialized members, listed types, private fields without
 * SerializeField and properties without a public setter. After filling, the instance's
 * IMappable.OnMaped runs, then the Maped event fires.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using CoreFoundation.Helpers;

namespace CoreFoundation
{
    /// <summary>
    /// 一个对象的字段及属性映射器
    /// </summary>
    [Serializable]
    public class ObjectMapper
    {
        /// <summary>
        /// 当前容器存储的实例
        /// </summary>
        public object Instance
        {
            get
            {
                // Maps on first access; this path passes no GameObject, so a Component class that
                // was not first mapped through Map(go) logs an error and yields null.
                if (!isMapped || instance == null)
                {
                    Map();
                }
                return instance;
            }
        }

        /// <summary>
        /// 类名
        /// </summary>
        public string ClassName { get { return className; } }

        /// <summary>
        /// 对象被映射完成的事件（非Mappable）
        /// </summary>
        public event Action<object, UDataSet> Maped;

        /// <summary>
        /// 将当前顶级数据容器的数据映射哽类中
        /// </summary>
        public bool Map()
        {
            return Map(null);
        }

        /// <summary>
        /// 将当前顶级数据容器的数据映射哽类中
        /// </summary>
        public bool Map(GameObject go)
        {
            if (string.IsNullOrEmpty(className))
            {
                Log.Error("The mappable class name is empty.");
                return false;
            }

            Type type = ReflectHelper.GetType(className);
            if (type == null)
            {
                Log.Error("The mappable class type can not be founded: " + className);
                return false;
            }

            // A Component cannot be created with new, so it is fetched from or attached to the
            // GameObject; an existing component of that type is reused rather than duplicated.
            if (type.IsSubclassOf(typeof(Component)))
            {
                if (go == null)
                {
                    Log.Error("The gameObject of mappable component is null.");
                    return false;
                }
                instance = go.GetComponent(type);
                if (instance == null) instance = go.AddComponent(type);
            }
            else
            {
                // Activator throws when there is no parameterless constructor; each Map on a
                // non-component class replaces the previous instance with a new one.
                instance = Activator.CreateInstance(type);
            }

            if (instance == null)
            {
                Log.Error("Failed to create an instance: " + className);
                return false;
            }

            MapDatas();
            // Set only after the data is applied; an early failure returns false and leaves the
            // flag unchanged.
            isMapped = true;
            return true;
        }

        /// <summary>
        /// 获取类型的可序列化字段
        /// </summary>
        public static void GetSerializedMembers(Type type, List<MemberInfo> memberInfos)
        {
            // The caller's list is cleared and refilled, so one list can be reused across calls.
            memberInfos.Clear();

            Type t = type;
            while (t != null)
            {
                // DeclaredOnly stops each level from repeating inherited members, and inserting
                // each level at index 0 puts base members first; e.g. for B : A the order is
                // object's members, then A's, then B's.
                var members = t.GetMembers(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // 字段序列化是父类优先，所以父类成员插入到前面
                memberInfos.InsertRange(0, members);
                t = t.BaseType;
            }

            // Each removal steps i back so the element shifted into slot i is examined next.
            for (int i = 0; i < memberInfos.Count; i++)
            {
                MemberInfo memberInfo = memberInfos[i];

                if (memberInfo is MethodInfo)
                {
                    // Methods, including property accessors, are dropped here; constructors,
                    // events and nested types are dropped by the next check.
                    memberInfos.RemoveAt(i);
                    i--;
                    continue;
                }

                FieldInfo fieldInfo = memberInfo as FieldInfo;
                PropertyInfo propertyInfo = memberInfo as PropertyInfo;
                if (fieldInfo == null && propertyInfo == null)
                {
                    memberInfos.RemoveAt(i);
                    i--;
                    continue;
                }

                // 非序列化的字段忽略
                NonSerializedAttribute attr = ReflectHelper.GetAttribute<NonSerializedAttribute>(memberInfo, true);
                if (attr != null)
                {
                    memberInfos.RemoveAt(i);
                    i--;
                    continue;
                }

                // 无法序列化的类型忽略
                if (fieldInfo != null)
                {
                    if (ignoreTypes.Contains(fieldInfo.FieldType))
                    {
                        memberInfos.RemoveAt(i);
                        i--;
                        continue;
                    }

                    if (!fieldInfo.IsPublic)
                    {
                        SerializeField serializeFieldAttr = ReflectHelper.GetAttribute<SerializeField>(memberInfo, true);
                        if (serializeFieldAttr == null)
                        {
                            memberInfos.RemoveAt(i);
                            i--;
                            continue;
                        }
                    }
                }
                else
                {
                    if (ignoreTypes.Contains(propertyInfo.PropertyType))
                    {
                        memberInfos.RemoveAt(i);
                        i--;
                        continue;
                    }

                    // A property stays only if it has a public setter, because GetSetMethod with
                    // no argument ignores non-public accessors.
                    if (!propertyInfo.CanWrite)
                    {
                        memberInfos.RemoveAt(i);
                        i--;
                        continue;
                    }

                    MethodInfo setMethod = propertyInfo.GetSetMethod();
                    if (setMethod == null)
                    {
                        memberInfos.RemoveAt(i);
                        i--;
                        continue;
                    }
                }
            }
        }

        [SerializeField]
        private string className = string.Empty;

        [SerializeField]
        private UFullDataSet dataSet = new UFullDataSet();

        // 被映射对象实例
        private object instance = null;

        /// <summary>
        /// Lets Instance skip remapping once a Map call has succeeded.
        /// </summary>
        private bool isMapped = false;

        /// <summary>
        /// 忽略的无法序列化或者不进行序列化的字段
        /// </summary>
        private static List<Type> ignoreTypes = new List<Type>()
        {
            typeof(Enum), typeof(Enum[]),
            typeof(List<Enum>),
        };

        /// <summary>
        /// 将数据容器的数据映射哽类中
        /// </summary>
        private void MapDatas()
        {
            if (instance == null) return;

            // 获取对象的所有字段列表，准备将数据映射给字段
            Type type = instance.GetType();
            List<MemberInfo> memberInfos = new List<MemberInfo>();
            GetSerializedMembers(type, memberInfos);

            for (int i = 0; i < memberInfos.Count; i++)
            {
                MemberInfo memberInfo = memberInfos[i];

                // 将数据设置给字段
                if (memberInfo is FieldInfo)
                {
                    FieldInfo fieldInfo = memberInfo as FieldInfo;
                    // A member is written only when Result is true, so members without a usable
                    // entry keep the value the constructor or component already gave them.
                    var tryValue = dataSet.GetData(fieldInfo.Name, fieldInfo.FieldType);
                    if (tryValue.Result)
                    {
                        fieldInfo.SetValue(instance, tryValue.Value);
                    }
                }
                else if (memberInfo is PropertyInfo)
                {
                    PropertyInfo propertyInfo = memberInfo as PropertyInfo;
                    var tryValue = dataSet.GetData(propertyInfo.Name, propertyInfo.PropertyType);
                    if (tryValue.Result)
                    {
                        propertyInfo.SetValue(instance, tryValue.Value, null);
                    }
                }
            }

            // Callback
            IMappable mappable = instance as IMappable;
            if (mappable != null)
            {
                // OnMaped on the instance runs before the Maped event, so subscribers see the
                // object after its own post-mapping step.
                mappable.OnMaped(dataSet);
            }

            if (Maped != null)
            {
                Maped(instance, dataSet);
            }
        }
    }
}

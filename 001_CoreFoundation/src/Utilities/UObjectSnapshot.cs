/*
 * Captures property and field values of a Unity object, and optionally of its components, so they
 * can be written back later. Store clears the old records, gathers the target and, for a
 * GameObject, its components minus excluded types, then records the current value of each
 * qualifying member. Restore replays those records in the same order through setters and field
 * writes. includeMemberTypes filters properties and excludeComponentTypes filters components; both
 * are set at construction and can be replaced through properties.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using UnityEngine;

using CoreFoundation;
using CoreFoundation.Helpers;

namespace CoreFoundation.Utilities
{
    public class UObjectSnapshot
    {
        //==============================================
        //
        //==============================================

        public UObjectSnapshot()
        {
            // Uses the shared default arrays themselves, not copies.
            this.includeMemberTypes = defaultIncludeMemberTypes;
            this.excludeComponentTypes = defaultExcludeComponentTypes;
        }

        /// <summary>
        /// With mergeDefault false the given arrays are used as they are. With true, the given
        /// types are appended to the defaults and duplicates dropped, so adding typeof(string) to
        /// the includes gives the nine defaults plus string; a null argument keeps the defaults.
        /// </summary>
        public UObjectSnapshot(Type[] includeMemberTypes,
            Type[] excludeComponentTypes, bool mergeDefault)
        {
            if (!mergeDefault)
            {
                this.includeMemberTypes = includeMemberTypes;
                this.excludeComponentTypes = excludeComponentTypes;
            }
            else
            {
                this.includeMemberTypes = defaultIncludeMemberTypes;
                this.excludeComponentTypes = defaultExcludeComponentTypes;

                if (includeMemberTypes != null)
                {
                    List<Type> typeList = new List<Type>();
                    typeList.AddRange(this.includeMemberTypes);

                    for (int i = 0; i < includeMemberTypes.Length; i++)
                    {
                        if (!typeList.Contains(includeMemberTypes[i]))
                        {
                            typeList.Add(includeMemberTypes[i]);
                        }
                    }

                    this.includeMemberTypes = typeList.ToArray();
                }

                if (excludeComponentTypes != null)
                {
                    List<Type> typeList = new List<Type>();
                    typeList.AddRange(this.excludeComponentTypes);

                    for (int i = 0; i < excludeComponentTypes.Length; i++)
                    {
                        if (!typeList.Contains(excludeComponentTypes[i]))
                        {
                            typeList.Add(excludeComponentTypes[i]);
                        }
                    }

                    this.excludeComponentTypes = typeList.ToArray();
                }
            }
        }

        /// <summary>
        /// Replacing the array affects the next Store only; records already taken keep their
        /// values.
        /// </summary>
        public Type[] IncludeMemberTypes
        {
            get
            {
                return this.includeMemberTypes;
            }

            set
            {
                this.includeMemberTypes = value;
            }
        }

        public Type[] ExcludeComponentTypes
        {
            get
            {
                return this.excludeComponentTypes;
            }

            set
            {
                this.excludeComponentTypes = value;
            }
        }

        //==============================================
        //
        //==============================================

        private static readonly Type[] defaultIncludeMemberTypes = new Type[]
        {
            typeof(float),
            typeof(int),
            typeof(bool),
            typeof(Vector2),
            typeof(Vector3),
            typeof(Vector4),
            typeof(Quaternion),
            typeof(Color),
            typeof(UnityEngine.Object),
        };

        /// <summary>
        /// A component is skipped when ReflectHelper.IsAssignableTo relates its type to any entry
        /// here.
        /// </summary>
        private static readonly Type[] defaultExcludeComponentTypes = new Type[]
        {
            typeof(Camera),
            typeof(Animator),
            typeof(Animation),
            typeof(MeshFilter),
            typeof(MeshRenderer),
            typeof(Material),
            typeof(Rigidbody),
        };

        //==============================================
        //
        //==============================================

        public void Store(UnityEngine.Object target, bool includeChildren = false)
        {
            // A null target records nothing and keeps the previous records. Otherwise the earlier
            // records are cleared first, so an instance holds one snapshot at a time.
            if (target == null)
            {
                return;
            }

            recordList.Clear();

            List<UnityEngine.Object> objList = new List<UnityEngine.Object>();
            objList.Add(target);

            // Only a GameObject target is expanded to its components; any other Unity object is
            // recorded on its own.
            if (target is GameObject)
            {
                GameObject targetGameObject = (GameObject)target;
                Component[] components = null;

                if (includeChildren)
                {
                    // The true argument makes GetComponentsInChildren include components on
                    // inactive children too.
                    components = targetGameObject.GetComponentsInChildren<Component>(true);
                }
                else
                {
                    components = targetGameObject.GetComponents<Component>();
                }

                for (int i = 0; i < components.Length; i++)
                {
                    Component component = components[i];

                    // A slot whose script is missing comes back as a null component and is
                    // skipped.
                    if (component == null)
                    {
                        continue;
                    }

                    Type type = component.GetType();

                    if (this.IsExcludeComponentType(type))
                    {
                        continue;
                    }

                    objList.Add(component);
                }
            }

            for (int i = 0; i < objList.Count; i++)
            {
                UnityEngine.Object childObject = objList[i];

                // ---------- properties ----------
                PropertyInfo[] propertys = childObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

                for (int j = 0; j < propertys.Length; j++)
                {
                    PropertyInfo property = propertys[j];

                    object[] obsoletes = property.GetCustomAttributes(typeof(ObsoleteAttribute), true);

                    if (obsoletes != null && obsoletes.Length > 0)
                    {
                        // skip type [Obsolete] property.
                        continue;
                    }

                    // A property needs both a getter and a setter so it can be read now and
                    // written back in Restore.
                    if (!property.CanRead || !property.CanWrite)
                    {
                        continue;
                    }

                    if (!this.IsIncludeMemberType(property.PropertyType))
                    {
                        continue;
                    }

                    // A getter that throws is skipped silently, so that property is not captured.
                    try
                    {
                        object value = property.GetGetMethod().Invoke(childObject, null);

                        this.recordList.Add(new Record(childObject, property, value));
                    }
                    catch
                    {
                    }
                }

                // ---------- fields ----------
                FieldInfo[] fields = childObject.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);

                // Public instance fields are recorded whatever their type, without the include
                // filter applied to properties.
                for (int j = 0; j < fields.Length; j++)
                {
                    FieldInfo field = fields[j];

                    // A reference value is stored as a reference, so Restore puts back the same
                    // object, not its earlier contents; struct values such as Vector3 are boxed
                    // copies.
                    object value = field.GetValue(childObject);

                    this.recordList.Add(new Record(childObject, field, value));
                }
            }
        }

        /// <summary>
        /// Replays records in capture order: the target before its components, and properties
        /// before fields within each object. Records for destroyed objects are skipped because
        /// Unity's null check is true for them. A failing write is logged as a warning and the rest
        /// continue, and the records are kept, so Restore can run more than once.
        /// </summary>
        public void Restore()
        {
            for (int i = 0; i < recordList.Count; i++)
            {
                Record record = recordList[i];

                if (record.target == null)
                {
                    continue;
                }

                if (record.member == null)
                {
                    continue;
                }

                try
                {
                    if (record.member.MemberType == MemberTypes.Property)
                    {
                        PropertyInfo property = (record.member as PropertyInfo);

                        property.GetSetMethod().Invoke(record.target, new object[] { record.value });
                    }
                    else if (record.member.MemberType == MemberTypes.Field)
                    {
                        FieldInfo field = (record.member as FieldInfo);

                        field.SetValue(record.target, record.value);
                    }
                    else
                    {
                        Log.Warning("Can not support record member type: " + record.member.MemberType);
                    }
                }
                catch (Exception exception)
                {
                    Log.Warning(exception.ToString());
                }
            }
        }

        //==============================================
        //
        //==============================================

        private bool IsExcludeComponentType(Type type)
        {
            // Linear scan: the first matching entry decides.
            for (int i = 0; i < excludeComponentTypes.Length; i++)
            {
                Type excludeType = excludeComponentTypes[i];

                if (ReflectHelper.IsAssignableTo(type, excludeType))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsIncludeMemberType(Type type)
        {
            for (int i = 0; i < includeMemberTypes.Length; i++)
            {
                Type includeType = includeMemberTypes[i];

                if (ReflectHelper.IsAssignableTo(type, includeType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// One record per captured member, in capture order; replaced on each Store with a non-null
        /// target.
        /// </summary>
        private List<Record> recordList = new List<Record>();
        private Type[] includeMemberTypes = null;
        private Type[] excludeComponentTypes = null;

        /// <summary>
        /// A value type, so records are copied into and out of the list.
        /// </summary>
        private struct Record
        {
            public UnityEngine.Object target;
            public System.Reflection.MemberInfo member;
            public object value;

            public Record(UnityEngine.Object target, System.Reflection.MemberInfo member, object value)
            {
                this.target = target;
                this.member = member;
                this.value = value;
            }
        }
    }
}

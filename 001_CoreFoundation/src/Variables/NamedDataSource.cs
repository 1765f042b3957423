/*
 * Stores named variables as serializable entries of id, name, kind and a boxed value, and builds
 * the typed NamedVariable for an entry lazily from those. Ids come from a serialized counter that
 * only grows, so a removed id is not handed out again and ids need not stay contiguous. Lookups by
 * id or name search the list linearly. Name lookup returns the first match, so duplicate names are
 * allowed but only the first one is reachable by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名变量的存储（INamedDatabase的数据部分）。变量id从1开始递增，删除后不再复用。
    /// </summary>
    [Serializable]
    public class NamedDataSource
    {
        /// <summary>
        /// The serializer fills fields by their declared types, so an entry keeps its type and value, and the
        /// variable is built from them on first lookup.
        /// </summary>
        [Serializable]
        private class Entry
        {
            public int id;
            public string name;
            public NamedVariableType type;
            public NValue value = new NValue();
            /// <summary>
            /// The serializer skips this field, so after loading it is null and gets rebuilt on
            /// first access.
            /// </summary>
            [NonSerialized]
            public NamedVariable variable;

            public NamedVariable Variable
            {
                get
                {
                    // When the kind is not supported, Create gives null, the cache stays empty,
                    // and every access tries again and returns null.
                    if (variable == null)
                    {
                        variable = Create(type);
                        // IsInstanceOfType is false for null, so a null or mismatched stored value
                        // leaves the variable at its default. For example, an Int entry holding a
                        // boxed 5 yields an NInt of 5, while one holding a string yields 0.
                        if (variable != null && variable.ValueType.IsInstanceOfType(value.Value))
                        {
                            variable.SetValue(value.Value);
                        }
                    }

                    return variable;
                }
            }
        }

        [SerializeField] private List<Entry> entries = new List<Entry>();
        [SerializeField] private int lastId = 0;

        public string GetVariableName(int id)
        {
            Entry entry = Find(id);
            return entry != null ? entry.name : null;
        }

        public void SetVariableName(int id, string name)
        {
            Entry entry = Find(id);
            if (entry != null)
            {
                entry.name = name;
            }
        }

        public NamedVariable GetVariable(int id)
        {
            Entry entry = Find(id);
            return entry != null ? entry.Variable : null;
        }

        /// <summary>
        /// The first variable with that name, or null.
        /// </summary>
        public NamedVariable GetVariable(string name)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].name == name)
                {
                    return entries[i].Variable;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds a new variable of the type under the next id.
        /// </summary>
        public NamedVariable AddVariable(NamedVariableType type, string name)
        {
            NamedVariable variable = Create(type);
            // An unsupported kind adds nothing and consumes no id.
            if (variable == null)
            {
                return null;
            }

            Entry entry = new Entry();
            // Pre-increment gives the first variable id 1, and lastId keeps the highest id ever
            // issued. For example, after adding ids 1, 2 and 3 and removing 3, the next add gets
            // 4.
            entry.id = ++lastId;
            entry.name = name;
            entry.type = type;
            // The new variable is cached directly at its type's default, and the entry's stored
            // value is not filled from it here.
            entry.variable = variable;
            entries.Add(entry);
            return variable;
        }

        public bool RemoveVariable(int id)
        {
            // Removes every entry with that id and leaves lastId unchanged; returns true when at
            // least one entry was removed.
            return entries.RemoveAll(e => e.id == id) > 0;
        }

        /// <summary>
        /// Appends every variable to the list.
        /// </summary>
        public void GetVariableList(List<NamedVariable> variableList)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                // An entry of an unsupported kind appends null.
                variableList.Add(entries[i].Variable);
            }
        }

        /// <summary>
        /// Appends the variables of the type to the list.
        /// </summary>
        public void GetVariableList(NamedVariableType type, List<NamedVariable> variableList)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].type == type)
                {
                    variableList.Add(entries[i].Variable);
                }
            }
        }

        private Entry Find(int id)
        {
            return entries.Find(e => e.id == id);
        }

        /// <summary>
        /// Maps each supported kind to a fresh variable; any other kind gives null.
        /// </summary>
        private static NamedVariable Create(NamedVariableType type)
        {
            switch (type)
            {
                case NamedVariableType.Int: return new NInt();
                case NamedVariableType.Float: return new NFloat();
                case NamedVariableType.Bool: return new NBool();
                case NamedVariableType.String: return new NString();
                case NamedVariableType.Vector2: return new NVector2();
                case NamedVariableType.Vector3: return new NVector3();
                case NamedVariableType.Vector4: return new NVector4();
                case NamedVariableType.Quaternion: return new NQuaternion();
                case NamedVariableType.Rect: return new NRect();
                case NamedVariableType.Color: return new NColor();
                case NamedVariableType.Object: return new NObject();
                case NamedVariableType.Enum: return new NEnum();
                case NamedVariableType.Array: return new NArray();
            }

            return null;
        }
    }
}

/*
 * Holds one value whose type is chosen at runtime, in fields Unity can serialize. The type tag
 * selects which backing field is live, and every four-float type shares one Vector4. Typed
 * properties check the tag first, while Value goes through GetValue and SetValue, which switch on
 * the tag and box or unbox to match. An enum is kept as its full type name in stringValue and its
 * number in intValue, and the Enum object is rebuilt on demand because that cache is not
 * serialized. The static GetType maps a System.Type to the matching tag.
 */
using System;
using UnityEngine;
using CoreFoundation.Helpers;

namespace CoreFoundation
{
    /// <summary>
    /// The value object for parameters
    /// </summary>
    [Serializable]
    public class MutableValue : IValue<object>, IValue
    {
        /// <summary>
        /// Gets or sets the valu type
        /// </summary>
        public MutableType Type
        {
            // Changing the tag does not convert the stored data; e.g. switching Int to Float makes
            // Value read floatValue, which still holds its own earlier number.
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// The object type value
        /// </summary>
        public object Value
        {
            // Reads and writes go through the tag-driven switch; a write whose boxed type does not
            // match the tag throws instead of logging.
            get { return GetValue(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The int value
        /// </summary>
        public int IntValue
        {
            // Every typed accessor calls Check, which only logs when the tag differs; the result
            // is ignored, so the read or write still reaches the backing field.
            get { Check(MutableType.Int); return intValue; }
            set { Check(MutableType.Int); intValue = value; }
        }

        /// <summary>
        /// The float value
        /// </summary>
        public float FloatValue
        {
            get { Check(MutableType.Float); return floatValue; }
            set { Check(MutableType.Float); floatValue = value; }
        }

        /// <summary>
        /// The bool value
        /// </summary>
        public bool BoolValue
        {
            get { Check(MutableType.Bool); return boolValue; }
            set { Check(MutableType.Bool); boolValue = value; }
        }

        /// <summary>
        /// The string value
        /// </summary>
        public string StringValue
        {
            get { Check(MutableType.String); return stringValue; }
            set { Check(MutableType.String); stringValue = value; }
        }

        /// <summary>
        /// The Vector2 value
        /// </summary>
        public Vector2 Vector2Value
        {
            // Vector2, Vector3, Vector4, Quaternion, Rect and Color all live in vector4Value; this
            // setter writes x and y only, leaving z and w as they were.
            get { Check(MutableType.Vector2); return new Vector2(vector4Value.x, vector4Value.y); }
            set { Check(MutableType.Vector2); vector4Value.x = value.x; vector4Value.y = value.y; }
        }

        /// <summary>
        /// The Vector3 value
        /// </summary>
        public Vector3 Vector3Value
        {
            get { Check(MutableType.Vector3); return new Vector3(vector4Value.x, vector4Value.y, vector4Value.z); }
            set { Check(MutableType.Vector3); vector4Value.x = value.x; vector4Value.y = value.y; vector4Value.z = value.z; }
        }

        /// <summary>
        /// The Vector4 value
        /// </summary>
        public Vector4 Vector4Value
        {
            get { Check(MutableType.Vector4); return vector4Value; }
            set { Check(MutableType.Vector4); vector4Value = value; }
        }

        /// <summary>
        /// The Quaternion value
        /// </summary>
        public Quaternion QuaternionValue
        {
            get { Check(MutableType.Quaternion); return new Quaternion(vector4Value.x, vector4Value.y, vector4Value.z, vector4Value.w); }
            set { Check(MutableType.Quaternion); vector4Value.x = value.x; vector4Value.y = value.y; vector4Value.z = value.z; vector4Value.w = value.w; }
        }

        /// <summary>
        /// The Rect value
        /// </summary>
        public Rect RectValue
        {
            get { Check(MutableType.Rect); return new Rect(vector4Value.x, vector4Value.y, vector4Value.z, vector4Value.w); }
            // Rect is packed as x, y, width, height into x, y, z, w; e.g. Rect(10, 20, 300, 40)
            // stores (10, 20, 300, 40).
            set { Check(MutableType.Rect); vector4Value.x = value.x; vector4Value.y = value.y; vector4Value.z = value.width; vector4Value.w = value.height; }
        }

        /// <summary>
        /// The Color value
        /// </summary>
        public Color ColorValue
        {
            get { Check(MutableType.Color); return new Color(vector4Value.x, vector4Value.y, vector4Value.z, vector4Value.w); }
            // Color channels r, g, b and a map to x, y, z and w in that order.
            set { Check(MutableType.Color); vector4Value.x = value.r; vector4Value.y = value.g; vector4Value.z = value.b; vector4Value.w = value.a; }
        }

        /// <summary>
        /// The Enum value
        /// </summary>
        public Enum EnumValue
        {
            get
            {
                Check(MutableType.Enum);
                // enumValue is not serialized, so after deserialization it is null and is rebuilt
                // from the stored type name and number; e.g. an enum type name with intValue 2
                // parses to that enum's member whose value is 2.
                if (enumValue == null && !string.IsNullOrEmpty(stringValue))
                {
                    Type type = ReflectHelper.GetType(stringValue);
                    enumValue = Enum.Parse(type, intValue.ToString()) as Enum;
                }
                return enumValue;
            }
            set
            {
                Check(MutableType.Enum);
                enumValue = value;
                // The name is cleared first so a null assignment leaves no stale type name;
                // intValue keeps its old number in that case.
                stringValue = string.Empty;
                if (value != null)
                {
                    stringValue = value.GetType().FullName;
                    // Convert.ToInt32 takes the enum's underlying number; a value outside int's
                    // range throws OverflowException here.
                    intValue = Convert.ToInt32(value);
                }
            }
        }

        /// <summary>
        /// The Object type value
        /// </summary>
        public UnityEngine.Object ObjectValue
        {
            get { Check(MutableType.Object); return objectValue; }
            set { Check(MutableType.Object); objectValue = value; }
        }

        /// <summary>
        /// Gets the Value type
        /// </summary>
        public Type ValueType
        {
            get
            {
                // Returns the CLR type the tag stands for; Enum resolves the stored full type name
                // through ReflectHelper, and a tag with no case, such as None, falls through to
                // null.
                switch (type)
                {
                    case MutableType.Int: return typeof(int);
                    case MutableType.Float: return typeof(float);
                    case MutableType.Bool: return typeof(bool);
                    case MutableType.String: return typeof(string);
                    case MutableType.Vector2: return typeof(Vector2);
                    case MutableType.Vector3: return typeof(Vector3);
                    case MutableType.Vector4: return typeof(Vector4);
                    case MutableType.Quaternion: return typeof(Quaternion);
                    case MutableType.Rect: return typeof(Rect);
                    case MutableType.Color: return typeof(Color);
                    case MutableType.Enum: return ReflectHelper.GetType(stringValue);
                    // An Object value gives its object's type; with no object, the name in stringValue.
                    case MutableType.Object: return objectValue != null ? objectValue.GetType() : ReflectHelper.GetType(stringValue);
                }
                return null;
            }
        }

        /// <summary>
        /// Unity serializes these fields; only the ones the tag selects are meaningful, and the
        /// others keep whatever was last written.
        /// </summary>
        [SerializeField]
        private MutableType type = MutableType.Int;

        [SerializeField]
        private int intValue = 0;

        [SerializeField]
        private float floatValue = 0;

        [SerializeField]
        private bool boolValue = false;

        [SerializeField]
        private string stringValue = string.Empty;

        [SerializeField]
        private Vector4 vector4Value = Vector4.zero;

        [SerializeField]
        private UnityEngine.Object objectValue = null;

        /// <summary>
        /// Cache of the enum object, rebuilt from stringValue and intValue by the EnumValue getter.
        /// </summary>
        private Enum enumValue = null;

        /// <summary>
        /// A new instance with type empty value
        /// </summary>
        public MutableValue()
        {
            type = MutableType.Int;
        }

        /// <summary>
        /// A new instance with type and empty value
        /// </summary>
        public MutableValue(MutableType type)
        {
            this.type = type;
        }

        /// <summary>
        /// A new instance with type from the origin
        /// </summary>
        public MutableValue(MutableValue source)
        {
            Copy(source);
        }

        /// <summary>
        /// Copies field by field, so objectValue and the cached enumValue become shared references
        /// while the Vector4 struct is copied by value.
        /// </summary>
        public void Copy(MutableValue source)
        {
            type = source.type;
            intValue = source.intValue;
            floatValue = source.floatValue;
            boolValue = source.boolValue;
            stringValue = source.stringValue;
            vector4Value = source.vector4Value;
            objectValue = source.objectValue;
            enumValue = source.enumValue;
        }

        /// <summary>
        /// This will reset the all value, but not type
        /// </summary>
        public void Reset()
        {
            // Clears every backing field to its default but keeps the tag, so a Vector3 value
            // becomes (0, 0, 0) and an Object value becomes null.
            intValue = 0;
            floatValue = 0;
            boolValue = false;
            stringValue = string.Empty;
            vector4Value = Vector4.zero;
            objectValue = null;
            enumValue = null;
        }

        public override string ToString()
        {
            // Value goes through GetValue, so a String tag with a null string, an Object tag with
            // no object, or an Enum with no stored type name prints Null.
            if (Value == null) return "Null";
            return Value.ToString();
        }

        /// <summary>
        /// Get the mutable type by the system type
        /// </summary>
        public static MutableType GetType(Type type)
        {
            // Exact matches are tested first, then Enum and UnityEngine.Object by assignability,
            // so any enum type maps to Enum and any asset or component type maps to Object; e.g.
            // typeof(double) matches nothing and gives None.
            if (type == null) return MutableType.None;
            else if (type == typeof(int)) return MutableType.Int;
            else if (type == typeof(float)) return MutableType.Float;
            else if (type == typeof(bool)) return MutableType.Bool;
            else if (type == typeof(string)) return MutableType.String;
            else if (type == typeof(Vector2)) return MutableType.Vector2;
            else if (type == typeof(Vector3)) return MutableType.Vector3;
            else if (type == typeof(Vector4)) return MutableType.Vector4;
            else if (type == typeof(Quaternion)) return MutableType.Quaternion;
            else if (type == typeof(Rect)) return MutableType.Rect;
            else if (type == typeof(Color)) return MutableType.Color;
            else if (ReflectHelper.IsAssignableTo(type, typeof(Enum))) return MutableType.Enum;
            else if (ReflectHelper.IsAssignableTo(type, typeof(UnityEngine.Object))) return MutableType.Object;

            return MutableType.None;
        }

        /// <summary>
        /// 检查当前值类型
        /// </summary>
        private bool Check(MutableType type)
        {
            // Logs the expected type in lower case; e.g. reading FloatValue on an Int value logs
            // "not a float value".
            if (this.type != type)
            {
                Log.Error(string.Format("The generic value object is not a {0} value", type.ToString().ToLower()));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 根据当前值类型返回真实的值对象
        /// </summary>
        private object GetValue()
        {
            // The packed types are returned as fresh structs built from vector4Value, so changing
            // the returned Vector3 or Color does not change this object.
            switch (type)
            {
                case MutableType.Int: return intValue;
                case MutableType.Float: return floatValue;
                case MutableType.Bool: return boolValue;
                case MutableType.String: return stringValue;
                case MutableType.Vector2: return new Vector2(vector4Value.x, vector4Value.y);
                case MutableType.Vector3: return new Vector3(vector4Value.x, vector4Value.y, vector4Value.z);
                case MutableType.Vector4: return vector4Value;
                case MutableType.Quaternion: return new Quaternion(vector4Value.x, vector4Value.y, vector4Value.z, vector4Value.w);
                case MutableType.Rect: return new Rect(vector4Value.x, vector4Value.y, vector4Value.z, vector4Value.w);
                case MutableType.Color: return new Color(vector4Value.x, vector4Value.y, vector4Value.z, vector4Value.w);
                // Goes through EnumValue so the cached enum is rebuilt when needed.
                case MutableType.Enum: return EnumValue;
                case MutableType.Object: return objectValue;
            }
            return null;
        }

        /// <summary>
        /// 设置多元类型的真实的值
        /// </summary>
        private void SetValue(object value)
        {
            switch (type)
            {
                // Each cast unboxes to the exact type, so passing a boxed double for a Float value
                // throws InvalidCastException.
                case MutableType.Int: intValue = (int)value; break;
                case MutableType.Float: floatValue = (float)value; break;
                case MutableType.Bool: boolValue = (bool)value; break;
                case MutableType.String: stringValue = (string)value; break;
                case MutableType.Vector2:
                    Vector2 v2 = (Vector2)value;
                    // Zeroing first clears any z and w left by an earlier wider value; Vector4 is
                    // assigned whole, and Quaternion, Rect and Color overwrite all four
                    // components.
                    vector4Value = Vector4.zero;
                    vector4Value.x = v2.x;
                    vector4Value.y = v2.y;
                    break;

                case MutableType.Vector3:
                    Vector3 v3 = (Vector3)value;
                    vector4Value = Vector4.zero;
                    vector4Value.x = v3.x;
                    vector4Value.y = v3.y;
                    vector4Value.z = v3.z;
                    break;

                case MutableType.Vector4: vector4Value = (Vector4)value; break;

                case MutableType.Quaternion:
                    Quaternion quat = (Quaternion)value;
                    vector4Value.x = quat.x;
                    vector4Value.y = quat.y;
                    vector4Value.z = quat.z;
                    vector4Value.w = quat.w;
                    break;

                case MutableType.Rect:
                    Rect rect = (Rect)value;
                    vector4Value.x = rect.x;
                    vector4Value.y = rect.y;
                    vector4Value.z = rect.width;
                    vector4Value.w = rect.height;
                    break;

                case MutableType.Color:
                    Color color = (Color)value;
                    vector4Value.x = color.r;
                    vector4Value.y = color.g;
                    vector4Value.z = color.b;
                    vector4Value.w = color.a;
                    break;

                case MutableType.Enum:
                    // Goes through the EnumValue setter so the type name and number are stored for
                    // serialization.
                    EnumValue = (Enum)value;
                    break;

                case MutableType.Object: objectValue = (UnityEngine.Object)value; break;
            }
        }
    }
}

/*
 * Stores an array variable whose elements sit in one of six serialized backing arrays, chosen by
 * element kind, and are exposed through a cache of boxed values. Reads go through Value, which
 * builds the cache lazily from the backing array that elementType selects. Writes land in the
 * cache and are pushed back by SaveChanges, which saves each element through Save and reloads it
 * through Load, so the cache holds the normalized form. Enum shares intValues, and the six
 * vector-like kinds share vector4Values. When GetLinkedVariable returns a variable, Reset, Resize,
 * InitArray and SaveChanges forward to it and the cache is re-read from it.
 */
using System;
using CoreFoundation.Helpers;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// Only typeName, elementType and the backing arrays are marked for serialization; the cache
    /// and the resolved type are plain fields, filled again by Value and ValueType on use.
    /// </summary>
    [Serializable]
    public class NArray : NamedVariable, IValue<Array>, IValue
    {
        /// <summary>
        /// Full name of the element type, set by SetElementType. When empty, ValueType falls back
        /// to the type implied by elementType.
        /// </summary>
        [SerializeField] private string typeName = string.Empty;
        /// <summary>
        /// Selects which backing array holds the data and how Load and Save convert it. Float is
        /// the kind of a freshly constructed, empty array.
        /// </summary>
        [SerializeField] private NamedVariableType elementType = NamedVariableType.Float;
        /// <summary>
        /// Only the array matching elementType is read. The others keep whatever length they last
        /// had, except after Reset or Copy, which replace all six.
        /// </summary>
        [SerializeField] private float[] floatValues = new float[0];
        [SerializeField] private int[] intValues = new int[0];
        [SerializeField] private bool[] boolValues = new bool[0];
        [SerializeField] private string[] stringValues = new string[0];
        /// <summary>
        /// Vector2, Vector3, Vector4, Quaternion, Rect and Color all pack into Vector4; the smaller
        /// vectors leave their unused components at zero.
        /// </summary>
        [SerializeField] private Vector4[] vector4Values = new Vector4[0];
        [SerializeField] private UnityEngine.Object[] objectValues = new UnityEngine.Object[0];

        /// <summary>
        /// When InitArray builds the cache locally it is an object[], so any boxed value can be set
        /// into it; the value only becomes typed storage through SaveChanges.
        /// </summary>
        private Array value = null;
        /// <summary>
        /// Resolved from typeName on the first read of ValueType and reused afterwards; Copy
        /// carries it over from the source.
        /// </summary>
        private Type valueType = null;

        public Array Value
        {
            get
            {
                // Negative id means the variable holds its own data, and the cache is built on
                // first read. Zero id reads as null here, and the setter ignores writes.
                if (id < 0)
                {
                    if (value == null)
                    {
                        InitArray();
                    }

                    return value;
                }
                else if (id > 0)
                {
                    // Positive id reads through the linked variable; the result is null when none
                    // is found or the link is not an NArray.
                    NamedVariable linkedVariable = GetLinkedVariable();
                    if (linkedVariable != null)
                    {
                        NArray a = linkedVariable as NArray;
                        if (a != null)
                        {
                            // Through the linked array's Value, so an uninitialised cache is
                            // built from its backing arrays.
                            return a.Value;
                        }
                    }

                    return null;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Positive id forwards the write to the linked NArray, and zero id drops it.
                if (id > 0)
                {
                    NamedVariable linkedVariable = GetLinkedVariable();
                    if (linkedVariable != null)
                    {
                        NArray a = linkedVariable as NArray;
                        if (a != null)
                        {
                            a.Value = value;
                        }
                    }
                }
                else if (id != 0)
                {
                    // The backing arrays take the new elements, so Resize and SaveChanges keep
                    // them; null only drops the cache, which is then rebuilt from them.
                    if (value != null)
                    {
                        Reset(value.Length);
                    }

                    // SaveChanges rewrites each slot of the assigned array with its reloaded form.
                    // For example, a null slot of an object[] assigned to a Color array comes back
                    // as Color.white.
                    this.value = value;
                    if (value != null)
                    {
                        SaveChanges();
                    }
                }
            }
        }

        public override NamedVariableType Type => NamedVariableType.Array;

        public NamedVariableType ElementType
        {
            get => elementType;
            set
            {
                // Changing the kind discards every element: all backing arrays drop to length 0
                // and the cache is rebuilt empty. Setting the current kind again does nothing.
                if (elementType != value)
                {
                    elementType = value;

                    Reset();
                    InitArray();
                }
            }
        }

        public object this[int index]
        {
            // A missing array reads as null; an out-of-range index throws from Array.GetValue.
            get => Value?.GetValue(index);
            set
            {
                if (Value != null)
                {
                    // Each element write runs a full SaveChanges pass over the whole array, so
                    // storage and cache stay in step.
                    Value.SetValue(value, index);
                    SaveChanges();
                }
            }
        }

        /// <summary>
        /// Zero whenever Value is null, as with id 0 or a link that is not an NArray.
        /// </summary>
        public int Length => Value?.Length ?? 0;

        public override Type ValueType
        {
            get
            {
                // With no typeName, the type comes from elementType, where Enum and Object have no
                // fixed type and give null.
                if (string.IsNullOrEmpty(typeName))
                {
                    return GetElementValueType();
                }
                else
                {
                    if (valueType == null)
                    {
                        // Resolved only once; later calls return the cached Type even if typeName
                        // changes.
                        valueType = ReflectHelper.GetType(typeName);
                    }

                    return valueType;
                }
            }
        }

        public NArray()
        {
        }

        public NArray(Type type)
        {
            // Only picks the element kind. For float the kind is already Float, so no reset
            // happens and the cache is built on the first read of Value.
            SetElementType(type);
        }

        public NArray(Array array)
        {
            // A null array leaves the default empty Float array.
            if (array == null)
            {
                return;
            }

            // The kind is set first so that Reset sizes the right storage and Save and Load use
            // the right conversion.
            SetElementType(array.GetType().GetElementType());
            Reset(array.Length);
            for (int i = 0; i < value.Length; ++i)
            {
                //Save using standard value
                Save(i, array.GetValue(i));
                //Standardize it in the local array
                value.SetValue(Load(i), i);
            }
        }

        public NArray(NArray source) : base(source)
        {
        }

        public void Reset()
        {
            Reset(0);
        }

        /// <summary>
        /// With a link, the linked array is reset and this cache is re-read through Value.
        /// Otherwise every backing array is replaced, not only the active one, so all stored data
        /// is lost; a negative length throws OverflowException when the arrays are created.
        /// </summary>
        public void Reset(int length)
        {
            NamedVariable linkedVariable = GetLinkedVariable();
            if (linkedVariable != null)
            {
                NArray a = linkedVariable as NArray;
                a.Reset(length);
                this.value = Value;
            }
            else
            {
                floatValues = new float[length];
                intValues = new int[length];
                boolValues = new bool[length];
                stringValues = new string[length];
                vector4Values = new Vector4[length];
                objectValues = new UnityEngine.Object[length];
                InitArray();
            }
        }

        //Resize without erasing data
        public void Resize(int newLength)
        {
            // With a link, the resize is forwarded and this cache is re-read; the clamping and
            // copying below then run only on the linked array.
            NamedVariable linkedVariable = GetLinkedVariable();
            if (linkedVariable != null)
            {
                NArray a = linkedVariable as NArray;
                a.Resize(newLength);
                this.value = Value;
            }
            else
            {
                // Negative lengths clamp to 0, so Resize(-1) empties the array instead of
                // throwing.
                if (newLength < 0)
                {
                    newLength = 0;
                }

                // Length reads Value, which may build the cache first. An unchanged length leaves
                // storage and cache untouched.
                if (newLength == Length)
                {
                    //Nothing to do here
                    return;
                }

                // Only the active backing array is resized. The first min(old, new) elements are
                // copied, and the rest keep what TArray.Reset put there. For example, floats [1,
                // 2, 3] resized to 5 keep 1, 2, 3 at indexes 0 to 2; resized to 2 they keep 1 and
                // 2.
                switch (elementType)
                {
                    case NamedVariableType.Float:
                        float[] tempFloatValues = new float[newLength];
                        TArray<float>.Reset(tempFloatValues);
                        Array.Copy(floatValues, tempFloatValues, Math.Min(floatValues.Length, newLength));
                        floatValues = tempFloatValues;
                        break;

                    case NamedVariableType.Int:
                    case NamedVariableType.Enum:
                        int[] tempIntValues = new int[newLength];
                        TArray<int>.Reset(tempIntValues);
                        Array.Copy(intValues, tempIntValues, Math.Min(intValues.Length, newLength));
                        intValues = tempIntValues;
                        break;

                    case NamedVariableType.Bool:
                        bool[] tempBoolValues = new bool[newLength];
                        TArray<bool>.Reset(tempBoolValues);
                        Array.Copy(boolValues, tempBoolValues, Math.Min(boolValues.Length, newLength));
                        boolValues = tempBoolValues;
                        break;

                    case NamedVariableType.Object:
                        UnityEngine.Object[] tempObjectValues = new UnityEngine.Object[newLength];
                        TArray<UnityEngine.Object>.Reset(tempObjectValues);
                        Array.Copy(objectValues, tempObjectValues, Math.Min(objectValues.Length, newLength));
                        objectValues = tempObjectValues;
                        break;

                    case NamedVariableType.String:
                        string[] tempStringValues = new string[newLength];
                        TArray<string>.Reset(tempStringValues);
                        Array.Copy(stringValues, tempStringValues, Math.Min(stringValues.Length, newLength));
                        stringValues = tempStringValues;
                        break;

                    case NamedVariableType.Vector2:
                    case NamedVariableType.Vector3:
                    case NamedVariableType.Vector4:
                    case NamedVariableType.Quaternion:
                    case NamedVariableType.Rect:
                    case NamedVariableType.Color:
                        Vector4[] tempVectorValues = new Vector4[newLength];
                        // Color padding uses Vector4.one, which is white and matches the default
                        // Save gives a null Color; the other vector kinds pad with zero.
                        if (elementType == NamedVariableType.Color)
                        {
                            TArray<Vector4>.Reset(tempVectorValues, Vector4.one);
                        }
                        else
                        {
                            TArray<Vector4>.Reset(tempVectorValues, Vector4.zero);
                        }

                        Array.Copy(vector4Values, tempVectorValues, Math.Min(vector4Values.Length, newLength));
                        vector4Values = tempVectorValues;
                        break;

                    default:
                        Log.Error(elementType);
                        throw new ArgumentOutOfRangeException();
                }

                // The cache is rebuilt from storage, so element edits made directly on the old
                // cache without SaveChanges are lost.
                InitArray();
            }
        }

        public override NamedVariable Clone()
        {
            return new NArray(this);
        }

        /// <summary>
        /// Sources that are not NArray are ignored. All six backing arrays are copied into new
        /// arrays, so later writes do not reach the source, though UnityEngine.Object elements
        /// still refer to the same objects.
        /// </summary>
        public override void Copy(NamedVariable source)
        {
            NArray a = source as NArray;
            if (a == null)
            {
                return;
            }

            base.Copy(source);
            int length = a.floatValues.Length;
            floatValues = new float[length];
            Array.Copy(a.floatValues, floatValues, length);
            length = a.intValues.Length;
            intValues = new int[length];
            Array.Copy(a.intValues, intValues, length);
            length = a.boolValues.Length;
            boolValues = new bool[length];
            Array.Copy(a.boolValues, boolValues, length);
            length = a.stringValues.Length;
            stringValues = new string[length];
            Array.Copy(a.stringValues, stringValues, length);
            length = a.vector4Values.Length;
            vector4Values = new Vector4[length];
            Array.Copy(a.vector4Values, vector4Values, length);
            length = a.objectValues.Length;
            objectValues = new UnityEngine.Object[length];
            Array.Copy(a.objectValues, objectValues, length);
            // Kind and type are copied before InitArray, because it picks the backing array by
            // elementType.
            elementType = a.elementType;
            valueType = a.valueType;
            typeName = a.typeName;

            InitArray();
        }

        /// <summary>
        /// Targets that are not NArray give Int32.MinValue. Arrays of different lengths compare by
        /// length, so 2 against 5 gives a negative result.
        /// </summary>
        public override int CompareTo(object target)
        {
            NArray a = target as NArray;
            if (a == null)
            {
                return Int32.MinValue;
            }

            if (Value.Length != a.Value.Length)
            {
                return Value.Length.CompareTo(a.Value.Length);
            }

            return Int32.MinValue;
        }

        /// <summary>
        /// Formats type name and length, e.g. three floats give Single[3]. When ValueType is null
        /// the kind name is used instead, e.g. Enum[3].
        /// </summary>
        public override string ToString()
        {
            if (Value == null)
            {
                return "Null";
            }

            if (ValueType != null)
            {
                return string.Format("{0}[{1}]", ValueType.Name, Length);
            }

            return string.Format("{0}[{1}]", elementType, Length);
        }

        /// <summary>
        /// A null NArray throws NullReferenceException; otherwise the result is the cache, which
        /// may itself be null.
        /// </summary>
        public static implicit operator Array(NArray value)
        {
            return value.Value;
        }

        /// <summary>
        /// Builds the cache as an object[] with one Load result per element of the active backing
        /// array. With a link, the cache becomes the same instance as the linked array's Value, so
        /// writes into it reach the linked cache.
        /// </summary>
        private void InitArray()
        {
            NamedVariable linkedVariable = GetLinkedVariable();
            if (linkedVariable != null)
            {
                NArray a = linkedVariable as NArray;
                this.value = a.Value;
            }
            else
            {
                Array array = GetArray();
                if (array == null)
                {
                    // A null backing array gives an empty cache, not a null one.
                    value = new object[0];
                }
                else
                {
                    value = new object[array.Length];
                    for (int i = 0; i < value.Length; ++i)
                    {
                        value.SetValue(Load(i), i);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the cache into storage element by element, then overwrites each cache slot with
        /// its reloaded form; the local path needs the cache already built. With a link, the linked
        /// variable saves its own cache, which InitArray made this cache.
        /// </summary>
        public void SaveChanges()
        {
            NamedVariable linkedVariable = GetLinkedVariable();
            if (linkedVariable != null)
            {
                NArray a = linkedVariable as NArray;
                a.SaveChanges();
            }
            else
            {
                for (int i = 0; i < value.Length; ++i)
                {
                    Save(i, value.GetValue(i));
                    value.SetValue(Load(i), i);
                }
            }
        }

        /// <summary>
        /// Maps the kind to its backing array: Enum shares intValues and the six vector-like kinds
        /// share vector4Values. Any other kind, including Array, is logged and throws.
        /// </summary>
        private Array GetArray()
        {
            switch (elementType)
            {
                case NamedVariableType.Float:
                    return floatValues;

                case NamedVariableType.Int:
                case NamedVariableType.Enum:
                    return intValues;

                case NamedVariableType.Bool:
                    return boolValues;

                case NamedVariableType.Object:
                    return objectValues;

                case NamedVariableType.String:
                    return stringValues;

                case NamedVariableType.Vector2:

                case NamedVariableType.Vector3:
                case NamedVariableType.Vector4:
                case NamedVariableType.Quaternion:
                case NamedVariableType.Rect:
                case NamedVariableType.Color:
                    return vector4Values;

                default:
                    Log.Error(elementType);
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Converts one stored slot back to its element type, boxed. Vector2 and Vector3 drop the
        /// trailing components, and Rect reads x, y, z, w as x, y, width, height, so a stored (1,
        /// 2, 3, 4) loads as a Rect at (1, 2) sized 3 by 4.
        /// </summary>
        private object Load(int index)
        {
            Vector4 value;
            switch (elementType)
            {
                case NamedVariableType.Float:
                    return floatValues[index];

                case NamedVariableType.Int:
                    return intValues[index];

                case NamedVariableType.Bool:
                    return boolValues[index];

                case NamedVariableType.String:
                    return stringValues[index];

                case NamedVariableType.Vector2:
                    value = vector4Values[index];
                    return new Vector2(value.x, value.y);

                case NamedVariableType.Vector3:
                    value = vector4Values[index];
                    return new Vector3(value.x, value.y, value.z);

                case NamedVariableType.Vector4:
                    return vector4Values[index];

                case NamedVariableType.Color:
                    value = vector4Values[index];
                    return new Color(value.x, value.y, value.z, value.w);

                case NamedVariableType.Rect:
                    value = vector4Values[index];
                    return new Rect(value.x, value.y, value.z, value.w);

                case NamedVariableType.Quaternion:
                    value = vector4Values[index];
                    return new Quaternion(value.x, value.y, value.z, value.w);

                case NamedVariableType.Object:
                    return objectValues[index];

                case NamedVariableType.Enum:
                    // Enum.ToObject needs ValueType to resolve, which here comes from typeName;
                    // the stored int is turned back into that enum.
                    return Enum.ToObject(ValueType, intValues[index]);

                case NamedVariableType.Array:
                    Log.Error("Nested arrays are not supported yet!");
                    //We need something to be returned to avoid all the code failing.
                    return null;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Writes one boxed element into the active backing array. Null becomes the kind's default:
        /// 0, false, zero vectors, an empty Rect, Color.white or Quaternion.identity. Value types
        /// are unboxed by exact type, so a boxed int saved into a Float array throws
        /// InvalidCastException.
        /// </summary>
        private void Save(int index, object value)
        {
            switch (elementType)
            {
                case NamedVariableType.Float:
                    floatValues[index] = value != null ? (float) value : 0f;
                    break;

                case NamedVariableType.Int:
                    intValues[index] = value != null ? (int) value : 0;
                    break;

                case NamedVariableType.Bool:
                    boolValues[index] = value != null ? (bool) value : false;
                    break;

                case NamedVariableType.String:
                    // The as cast turns a value of the wrong type into null instead of throwing.
                    stringValues[index] =  value as string;
                    break;

                case NamedVariableType.Vector2:
                    Vector2 vector2 = value != null ? (Vector2) value : Vector2.zero;
                    // The Vector2 converts to a Vector4 with z and w set to zero.
                    vector4Values[index] = vector2;
                    break;

                case NamedVariableType.Vector3:
                    Vector3 vector3 = value != null ? (Vector3) value : Vector3.zero;
                    vector4Values[index] = vector3;
                    break;

                case NamedVariableType.Vector4:
                    vector4Values[index] = value != null ? (Vector4) value : Vector4.zero;
                    break;

                case NamedVariableType.Color:
                    Color color = value != null ? (Color) value : Color.white;
                    vector4Values[index] = color;
                    break;

                case NamedVariableType.Rect:
                    Rect rect = value != null ? (Rect) value : new Rect(0,0,0,0);
                    vector4Values[index] = new Vector4(rect.x, rect.y, rect.width, rect.height);
                    break;

                case NamedVariableType.Quaternion:
                    Quaternion quaternion = value != null ? (Quaternion) value : Quaternion.identity;
                    vector4Values[index] = new Vector4(quaternion.x, quaternion.y, quaternion.z, quaternion.w);
                    break;

                case NamedVariableType.Object:
                    objectValues[index] = value as UnityEngine.Object;
                    break;

                case NamedVariableType.Enum:
                    // Convert.ToInt32 accepts any enum or numeric value and gives 0 for null.
                    intValues[index] = Convert.ToInt32(value);
                    break;

                case NamedVariableType.Array:
                    Log.Error("Nested arrays are not supported yet!");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Records the exact type in typeName and valueType before setting ElementType, so
        /// ValueType reports it, e.g. a particular enum instead of null. Exact matches are checked
        /// first; enums and UnityEngine.Object subtypes are matched by assignability, and anything
        /// else is logged.
        /// </summary>
        private void SetElementType(Type type)
        {
            if (type == null)
            {
                Log.Exception(new ArgumentNullException("type"));
            }

            typeName = type.FullName;
            valueType = type;

            if (type == typeof(float))
            {
                ElementType = NamedVariableType.Float;
            }
            else if (type == typeof(int))
            {
                ElementType = NamedVariableType.Int;
            }
            else if (type == typeof(bool))
            {
                ElementType = NamedVariableType.Bool;
            }
            else if (type == typeof(string))
            {
                ElementType = NamedVariableType.String;
            }
            else if (type == typeof(Vector2))
            {
                ElementType = NamedVariableType.Vector2;
            }
            else if (type == typeof(Vector3))
            {
                ElementType = NamedVariableType.Vector3;
            }
            else if (type == typeof(Vector4))
            {
                ElementType = NamedVariableType.Vector4;
            }
            else if (type == typeof(Quaternion))
            {
                ElementType = NamedVariableType.Quaternion;
            }
            else if (type == typeof(Color))
            {
                ElementType = NamedVariableType.Color;
            }
            else if (type == typeof(Rect))
            {
                ElementType = NamedVariableType.Rect;
            }
            else if (ReflectHelper.IsAssignableTo(type, typeof(Enum)))
            {
                ElementType = NamedVariableType.Enum;
            }
            else if (ReflectHelper.IsAssignableTo(type, typeof(UnityEngine.Object)))
            {
                ElementType = NamedVariableType.Object;
            }
            else
            {
                Log.Exception(new NotSupportedException("type"));
            }
        }

        /// <summary>
        /// Gives the fixed type for kinds that have one; Enum, Object and Array give null.
        /// </summary>
        private Type GetElementValueType()
        {
            switch (elementType)
            {
                case NamedVariableType.Float:
                    return typeof(float);
                case NamedVariableType.Int:
                    return typeof(int);
                case NamedVariableType.Bool:
                    return typeof(bool);
                case NamedVariableType.String:
                    return typeof(string);
                case NamedVariableType.Vector2:
                    return typeof(Vector2);
                case NamedVariableType.Vector3:
                    return typeof(Vector3);
                case NamedVariableType.Vector4:
                    return typeof(Vector4);
                case NamedVariableType.Quaternion:
                    return typeof(Quaternion);
                case NamedVariableType.Color:
                    return typeof(Color);
                case NamedVariableType.Rect:
                    return typeof(Rect);
            }

            return null;
        }

        /// <summary>
        /// Explicit IValue access; setting something other than an Array throws
        /// InvalidCastException from the cast.
        /// </summary>
        object IValue.Value
        {
            get => Value;
            set => Value = (Array) value;
        }
    }
}

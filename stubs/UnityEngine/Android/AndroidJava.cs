// Stand-in for the Unity engine's Android interop (UnityEngine: AndroidJavaObject, AndroidJavaClass,
// AndroidJavaException). The Java side of a build is played by C# classes marked [JavaClass] in the loaded
// assemblies, found by the Java class's own name (the part after its package); a call reaches their members by
// name, as JNI reaches the Java ones. A class or method that no stand-in holds throws, as JNI does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Stand-in only: marks a class that plays the Java class of the same name in an Android build.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class JavaClassAttribute : Attribute
    {
    }

    public partial class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }
    }

    public partial class AndroidJavaObject
    {
        private static readonly Dictionary<string, Type> classes = new Dictionary<string, Type>();
        private static int scannedAssemblies;
        private readonly Type javaClass;
        private readonly object instance;

        internal AndroidJavaObject(Type javaClass, object instance)
        {
            this.javaClass = javaClass;
            this.instance = instance;
        }

        public void CallStatic(string methodName, params object[] args)
        {
            this.Invoke(null, methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return ToJava<T>(this.Invoke(null, methodName, args));
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return ToJava<T>(this.Invoke(this.instance, methodName, args));
        }

        public T GetStatic<T>(string fieldName)
        {
            FieldInfo field = this.javaClass.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
            }

            return ToJava<T>(field.GetValue(null));
        }

        internal static Type FindClass(string className)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length != scannedAssemblies)
            {
                scannedAssemblies = assemblies.Length;
                foreach (Assembly assembly in assemblies)
                {
                    if (assembly != typeof(JavaClassAttribute).Assembly
                        && Array.FindIndex(assembly.GetReferencedAssemblies(), n => n.Name == "UnityEngine") < 0)
                    {
                        continue;
                    }

                    foreach (Type type in assembly.GetTypes())
                    {
                        if (type.IsDefined(typeof(JavaClassAttribute), false))
                        {
                            classes[type.Name] = type;
                        }
                    }
                }
            }

            Type found;
            if (className == null || !classes.TryGetValue(className.Substring(className.LastIndexOf('.') + 1), out found))
            {
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            }

            return found;
        }

        private object Invoke(object target, string methodName, object[] args)
        {
            args = args ?? new object[0];
            BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            foreach (MethodInfo method in this.javaClass.GetMethods(flags))
            {
                ParameterInfo[] parameters = method.GetParameters();
                bool varargs = parameters.Length > 0 && parameters[parameters.Length - 1].IsDefined(typeof(ParamArrayAttribute), false);
                if (method.Name != methodName || (parameters.Length != args.Length && !(varargs && args.Length >= parameters.Length - 1)))
                {
                    continue;
                }

                object[] values = new object[parameters.Length];
                for (int i = 0; i < args.Length && i < values.Length; i++)
                {
                    values[i] = args[i] is AndroidJavaObject ? ((AndroidJavaObject)args[i]).instance : args[i];
                }

                if (varargs)
                {
                    int fixedCount = parameters.Length - 1;
                    object[] rest = new object[args.Length - fixedCount];
                    Array.Copy(args, fixedCount, rest, 0, rest.Length);
                    values[fixedCount] = rest;
                }

                try
                {
                    return method.Invoke(target, values);
                }
                catch (TargetInvocationException e)
                {
                    throw new AndroidJavaException(e.InnerException.ToString());
                }
            }

            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
        }

        private static T ToJava<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject) && value != null && !(value is AndroidJavaObject))
            {
                value = new AndroidJavaObject(value.GetType(), value);
            }

            return value == null ? default(T) : value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T));
        }
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(FindClass(className), null)
        {
        }
    }
}

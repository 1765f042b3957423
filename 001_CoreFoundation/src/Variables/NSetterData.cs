/*
 * Holds one invokable setter target: either a delegate handed to a constructor (Dynamic), or a
 * serialized UnityEngine.Object plus a property or method name found by reflection. Invoke lazily
 * runs Initialize, which for serialized targets binds the property setter or method to the typed
 * Action field that matches the parameter type. Then, depending on callState, InvokeDelegate calls
 * that field with the matching typed getter of the stored NValue. Parameter types outside the
 * fixed list go through an Action<T> built at run time and DynamicInvoke.
 */
using System;
using System.Reflection;
using CoreFoundation.Helpers;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// The call state, target, names, parameter type and value are serialized; for non-dynamic
    /// instances Initialize binds the delegates again from them.
    /// </summary>
    [Serializable]
    public class NSetterData
    {
        // 事件调用类型
        private enum EventCallState
        {
            /// <summary>
            /// Never invokes.
            /// </summary>
            Off,
            /// <summary>
            /// Invokes both in edit mode and in play mode.
            /// </summary>
            EditorAndRuntime,
            /// <summary>
            /// Invokes only while the application is playing.
            /// </summary>
            RuntimeOnly
        }

        /// <summary>
        /// True for instances built from a delegate. Initialize then does nothing, and the delegate
        /// set by the constructor is used.
        /// </summary>
        public bool Dynamic { get; private set; } = false;

        [SerializeField] private EventCallState callState = EventCallState.EditorAndRuntime;
        [SerializeField] private UnityEngine.Object targetUObject = null;
        [SerializeField] private string propertyName = String.Empty;
        [SerializeField] private string methodName = String.Empty;
        /// <summary>
        /// Full type name of the parameter, resolved with ReflectHelper.GetType. For a
        /// parameterless method it must name void, so the lookup uses an empty signature.
        /// </summary>
        [SerializeField] private string paramType = String.Empty;
        [SerializeField] private NValue value = new NValue();

        /// <summary>
        /// isInit marks that Initialize has run; error stops Invoke from calling anything after a
        /// failed lookup.
        /// </summary>
        private bool isInit = false;
        private bool error = false;

        /// <summary>
        /// Decides which Action field InvokeDelegate calls; null or void selects the parameterless
        /// one.
        /// </summary>
        private Type methodParamType;
        /// <summary>
        /// Fallback for parameter types outside the fixed list, and the delegate given to the
        /// Delegate constructor. It is called through DynamicInvoke with value.Value.
        /// </summary>
        private Delegate invokeAction;
        /// <summary>
        /// Typed delegates, one per supported parameter type; InvokeDelegate calls the one matching
        /// methodParamType with the matching NValue getter.
        /// </summary>
        private Action voidAction;
        private Action<int> intAction;
        private Action<float> floatAction;
        private Action<bool> boolAction;
        private Action<string> stringAction;
        private Action<Vector2> vector2Action;
        private Action<Vector3> vector3Action;
        private Action<Vector4> vector4Action;
        private Action<Quaternion> quaternionAction;
        private Action<Rect> rectAction;
        private Action<Color> colorAction;
        
        public NSetterData()
        { }

        /// <summary>
        /// Accepts a delegate with zero or one parameter. More parameters throw, and so does a
        /// parameter type for which MutableValue.GetType returns a negative code. With no
        /// parameter, methodParamType stays null, so InvokeDelegate passes no arguments.
        /// </summary>
        public NSetterData(Delegate listener)
        {
            Dynamic = true;
            invokeAction = listener;

            if (listener != null)
            {
                MethodInfo methodInfo = listener.Method;
                methodName = methodInfo.Name;

                ParameterInfo[] parameters = methodInfo.GetParameters();
                int count = parameters.Length;
                if (count > 1)
                {
                    throw new Exception("Maximum 1 parameter!");
                }

                if (count == 1)
                {
                    Type type = parameters[0].ParameterType;
                    if ((int)MutableValue.GetType(type) < 0)
                    {
                        throw new Exception(string.Format("Not support type:{0}", type));
                    }

                    // paramType is filled only in the editor; methodParamType tells InvokeDelegate
                    // to pass the value.
                    methodParamType = type;
                    if (Application.isEditor)
                    {
                        paramType = type.FullName;
                    }
                }

                // Only a non-null listener is recorded in DynamicListener.
                DynamicListener = listener;
            }
        }

        /// <summary>
        /// Each typed constructor stores its listener in the matching field and leaves invokeAction
        /// null, so InvokeDelegate reaches the typed branch. The method and parameter names are
        /// kept only in the editor.
        /// </summary>
        public NSetterData(Action<int> listener)
        {
            Dynamic = true;
            intAction = listener;
            methodParamType = typeof(int);
            DynamicListener = listener;

            if (Application.isEditor)
            {
                paramType = methodParamType.FullName;
                methodName = listener.Method.Name;
            }
        }

        public NSetterData(Action<float> listener)
        {
            Dynamic = true;
            floatAction = listener;
            methodParamType = typeof(float);
            DynamicListener = listener;

            if (Application.isEditor)
            {
                paramType = methodParamType.FullName;
                methodName = listener.Method.Name;
            }
        }

        public NSetterData(Action<bool> listener)
        {
            Dynamic = true;
            boolAction = listener;
            methodParamType = typeof(bool);
            DynamicListener = listener;

            if (Application.isEditor)
            {
                paramType = methodParamType.FullName;
                methodName = listener.Method.Name;
            }
        }

        public NSetterData(Action<string> listener)
        {
            Dynamic = true;
            stringAction = listener;
            methodParamType = typeof(string);
            DynamicListener = listener;

            if (Application.isEditor)
            {
                paramType = methodParamType.FullName;
                methodName = listener.Method.Name;
            }
        }

        public NSetterData(Action<Vector2> listener)
        {
            Dynamic = true;
            vector2Action = listener;
            methodParamType = typeof(Vector2);
            DynamicListener = listener;

            if (Application.isEditor)
            {
                paramType = methodParamType.FullName;
                methodName = listener.Method.Name;
            }
        }

        public NSetterData(Action<Vector3> listener)
        {
            Dynamic = true;
            vector3Action = listener;
            methodParamType = typeof(Vector3);
            DynamicListener = listener;

            if (Application.isEditor)
            {
                paramType = methodParamType.FullName;
                methodName = listener.Method.Name;
            }
        }

        public NSetterData(Action<Vector4> listener)
        {
            Dynamic = true;
            vector4Action = listener;
            methodParamType = typeof(Vector4);
            DynamicListener = listener;

            if (Application.isEditor)
            {
                paramType = methodParamType.FullName;
                methodName = listener.Method.Name;
            }
        }

        public NSetterData(Action<Quaternion> listener)
        {
            Dynamic = true;
            quaternionAction = listener;
            methodParamType = typeof(Quaternion);
            DynamicListener = listener;

            if (Application.isEditor)
            {
                paramType = methodParamType.FullName;
                methodName = listener.Method.Name;
            }
        }

        public NSetterData(Action<Rect> listener)
        {
            Dynamic = true;
            rectAction = listener;
            methodParamType = typeof(Rect);
            DynamicListener = listener;

            if (Application.isEditor)
            {
                paramType = methodParamType.FullName;
                methodName = listener.Method.Name;
            }
        }

        public NSetterData(Action<Color> listener)
        {
            Dynamic = true;
            colorAction = listener;
            methodParamType = typeof(Color);
            DynamicListener = listener;

            if (Application.isEditor)
            {
                paramType = methodParamType.FullName;
                methodName = listener.Method.Name;
            }
        }

        /// <summary>
        /// Outside play mode Initialize runs on every call, so edits to the serialized fields take
        /// effect at once and an earlier error is retried. In play mode it runs once, and a failure
        /// silences every later call.
        /// </summary>
        public void Invoke()
        {
            if (!isInit || !Application.isPlaying)
            {
                error = false;
                isInit = true;
                Initialize();
            }

            if (error)
            {
                return;
            }

            switch (callState)
            {
                case EventCallState.Off:
                    break;

                case EventCallState.EditorAndRuntime:
                    InvokeDelegate();
                    break;

                case EventCallState.RuntimeOnly:
                    if (Application.isPlaying)
                    {
                        InvokeDelegate();
                    }
                    break;
            }
        }

        /// <summary>
        /// Dynamic instances need no lookup. For serialized ones, a property name wins over a
        /// method name; a missing target, or neither name set, sets error without logging.
        /// </summary>
        private void Initialize()
        {
            if (!Dynamic)
            {
                if (targetUObject == null)
                {
                    error = true;
                }
                else
                {
                    Type type = targetUObject.GetType();

                    if (!string.IsNullOrEmpty(propertyName))
                    {
                        // GetProperty finds only public properties. paramType must resolve and
                        // equal the property type exactly, e.g. a float property needs
                        // System.Single.
                        PropertyInfo propertyInfo = type.GetProperty(propertyName);
                        if (propertyInfo == null)
                        {
                            error = true;
                            Log.ErrorFormat("Can't find property:{0}", propertyName);
                            return;
                        }

                        Type paramType = ReflectHelper.GetType(this.paramType);
                        if (paramType == null)
                        {
                            error = true;
                            Log.ErrorFormat("Param type not exsits:{0}", this.paramType);
                            return;
                        }

                        if (paramType != propertyInfo.PropertyType)
                        {
                            error = true;
                            Log.ErrorFormat("Property type not match:{0}", propertyName);
                            return;
                        }

                        // Binds the property's public setter, so invoking assigns the stored value
                        // to the property.
                        InitDelegate(propertyInfo.PropertyType, propertyInfo.GetSetMethod());
                    }
                    else if (!string.IsNullOrEmpty(methodName))
                    {
                        Type paramType = ReflectHelper.GetType(this.paramType);
                        if (paramType == null)
                        {
                            error = true;
                            Log.ErrorFormat("Param type not exsits:{0}", this.paramType);
                            return;
                        }

                        // Void means a parameterless method; otherwise the lookup wants a public
                        // method taking exactly that one type.
                        Type[] paramTypes = paramType == typeof(void) ? new Type[] { } : new Type[] { paramType };
                        MethodInfo methodInfo = type.GetMethod(methodName, paramTypes);
                        if (methodInfo == null)
                        {
                            error = true;
                            Log.ErrorFormat("Method not exsits:{0}", methodName);
                            return;
                        }

                        InitDelegate(paramType, methodInfo);
                    }
                    else
                    {
                        error = true;
                    }
                }
            }
        }

        /// <summary>
        /// Binds methodInfo to targetUObject as its instance. Delegate.CreateDelegate throws
        /// ArgumentException when the method signature does not fit the Action type.
        /// </summary>
        private void InitDelegate(Type type, MethodInfo methodInfo)
        {
            methodParamType = type;

            if (type == null || type == typeof(void))
            {
                voidAction = (Action)Delegate.CreateDelegate(typeof(Action), targetUObject, methodInfo);
            }
            else if (type == typeof(int))
            {
                intAction = CreateAction<int>(methodInfo);
            }
            else if (type == typeof(float))
            {
                floatAction = CreateAction<float>(methodInfo);
            }
            else if (type == typeof(bool))
            {
                boolAction = CreateAction<bool>(methodInfo);
            }
            else if (type == typeof(string))
            {
                stringAction = CreateAction<string>(methodInfo);
            }
            else if (type == typeof(Vector2))
            {
                vector2Action = CreateAction<Vector2>(methodInfo);
            }
            else if (type == typeof(Vector3))
            {
                vector3Action = CreateAction<Vector3>(methodInfo);
            }
            else if (type == typeof(Vector4))
            {
                vector4Action = CreateAction<Vector4>(methodInfo);
            }
            else if (type == typeof(Quaternion))
            {
                quaternionAction = CreateAction<Quaternion>(methodInfo);
            }
            else if (type == typeof(Rect))
            {
                rectAction = CreateAction<Rect>(methodInfo);
            }
            else if (type == typeof(Color))
            {
                colorAction = CreateAction<Color>(methodInfo);
            }
            else
            {
                // Any other type gets an Action<T> built at run time, stored in invokeAction and
                // later called through DynamicInvoke.
                Type delegateType = typeof(Action<>).MakeGenericType(type);
                invokeAction = Delegate.CreateDelegate(delegateType, targetUObject, methodInfo);
            }
        }

        private Action<T> CreateAction<T>(MethodInfo methodInfo)
        {
            return (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), targetUObject, methodInfo);
        }

        /// <summary>
        /// Branches on methodParamType in the same order that InitDelegate assigns the fields,
        /// reading the value through the NValue getter for that type; a Vector3 target, for
        /// example, gets value.Vector3Value.
        /// </summary>
        private void InvokeDelegate()
        {
            if (Dynamic && invokeAction != null)
            {
                // A delegate given as such is called with the value, or with nothing when it has
                // no parameter.
                invokeAction.DynamicInvoke(methodParamType == null ? null : new object[] { value.Value });
            }
            else if (methodParamType == null || methodParamType == typeof(void))
            {
                voidAction();
            }
            else if (methodParamType == typeof(int))
            {
                intAction(value.IntValue);
            }
            else if (methodParamType == typeof(float))
            {
                floatAction(value.FloatValue);
            }
            else if (methodParamType == typeof(bool))
            {
                boolAction(value.BoolValue);
            }
            else if (methodParamType == typeof(string))
            {
                stringAction(value.StringValue);
            }
            else if (methodParamType == typeof(Vector2))
            {
                vector2Action(value.Vector2Value);
            }
            else if (methodParamType == typeof(Vector3))
            {
                vector3Action(value.Vector3Value);
            }
            else if (methodParamType == typeof(Vector4))
            {
                vector4Action(value.Vector4Value);
            }
            else if (methodParamType == typeof(Quaternion))
            {
                quaternionAction(value.QuaternionValue);
            }
            else if (methodParamType == typeof(Rect))
            {
                rectAction(value.RectValue);
            }
            else if (methodParamType == typeof(Color))
            {
                colorAction(value.ColorValue);
            }
            else
            {
                // Non-dynamic fallback for types bound in the last InitDelegate branch;
                // value.Value is passed as the argument.
                invokeAction.DynamicInvoke(value.Value);
            }
        }

        /// <summary>
        /// The listener given to a constructor, exposed within the assembly; it stays unset for
        /// serialized instances and for a null Delegate.
        /// </summary>
        internal Delegate DynamicListener { get; private set; }
    }
}

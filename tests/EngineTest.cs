using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using CoreFoundation;
using CoreFoundation.Assets;
using CoreFoundation.Assets.Bundle;
using CoreFoundation.Managers;
using Example;
using UnityEngine;
using Xunit;

// The engine and the framework keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts on a fresh engine and ends with the program's own exit (OnApplicationQuit reaches the
    /// Launcher, which shuts the app down).
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest()
        {
            EngineLoop.Reset();

            // A new run of the program starts these classes afresh: the SDK manager without the adapters it made in
            // the last run, the voice SDK's singleton able to make itself again (it stops once the program has quit),
            // and the default and bundle loaders, the bundle updater and the background download without the last run's
            // switches and events.
            foreach (Type type in ProgramStatics)
            {
                ResetStatics(type);
            }
        }

        private static readonly Type[] ProgramStatics =
        {
            typeof(SDKManager), typeof(YunvaIM.MonoSingleton<YunvaIM.YunVaImSDK>), typeof(AssetDefaultLoader), typeof(BundleUpdater), typeof(BundleLoader),
            typeof(BundleBGDownLoad)
        };

        /// <summary>Every static field back at its default, then the class's static initializers run again.</summary>
        private static void ResetStatics(Type type)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!field.IsInitOnly && !field.IsLiteral)
                {
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
            }

            if (type.TypeInitializer != null)
            {
                DynamicMethod rerun = new DynamicMethod("Rerun", null, Type.EmptyTypes, type.Module, true);
                ILGenerator il = rerun.GetILGenerator();
                il.Emit(OpCodes.Call, type.TypeInitializer);
                il.Emit(OpCodes.Ret);
                rerun.Invoke(null, null);
            }
        }

        public const string BundleLoaderClass = "CoreFoundation.Assets.Bundle.BundleLoader";

        /// <summary>A first scene's Launcher data naming the loader class, with more of the platform setting's fields.</summary>
        public static string LauncherData(string loaderClass = "CoreFoundation.Assets.AssetDefaultLoader", string setting = "")
        {
            return "{\"entryClass\":\"Example.ExampleApp\",\"defaultSetting\":{\"loaderClass\":\"" + loaderClass + "\",\"debugLevel\":3"
                + (setting.Length > 0 ? "," + setting : string.Empty) + "}}";
        }

        /// <summary>Starts the app from its first scene (content: what else the scene holds), as the engine would.</summary>
        public static void StartApp(string launcherData = FirstScene.LauncherData, Action<GameObject> content = null)
        {
            FirstScene.Build(launcherData, true, content);
            Assert.True(EngineLoop.RunUntil(() => App.IsInitialized, 300));
        }

        /// <summary>
        /// Sets a field as a scene's data does: private ones of base classes too, a dotted path through nested fields,
        /// a Type for a static one.
        /// </summary>
        public static void Set(object target, string path, object value)
        {
            int dot = path.LastIndexOf('.');
            object owner = dot < 0 ? target : Get<object>(target, path.Substring(0, dot));
            Type type = owner as Type;
            Field(type ?? owner.GetType(), path.Substring(dot + 1)).SetValue(type != null ? null : owner, value);
        }

        public static T Get<T>(object target, string path)
        {
            foreach (string name in path.Split('.'))
            {
                target = Field(target.GetType(), name).GetValue(target);
            }

            return (T)target;
        }

        private static FieldInfo Field(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return f;
                }
            }

            throw new MissingFieldException(type.Name, name);
        }

        /// <summary>
        /// Adds a component whose serialized fields come from JSON (if any) and the fields given, as a scene file fills
        /// them before the object wakes.
        /// </summary>
        protected static T AddFilled<T>(GameObject go, string json, params (string Field, object Value)[] fields) where T : Component
        {
            bool active = go.activeSelf;
            go.SetActive(false);
            T component = go.AddComponent<T>();
            if (json != null)
            {
                JsonUtility.FromJsonOverwrite(json, component);
            }

            foreach ((string field, object value) in fields)
            {
                Set(component, field, value);
            }

            go.SetActive(active);
            return component;
        }

        public virtual void Dispose()
        {
            Application.Quit();
            EngineLoop.Frame();
            if (SceneManager.PersistScene != null)
            {
                // A start-up that failed after the scenes were set up is never shut down by the app.
                SceneManager.Shutdown();
            }

            EngineLoop.Reset();
        }
    }

    /// <summary>Records the Launcher's static events while a test runs.</summary>
    public sealed class LauncherEvents : IDisposable
    {
        public readonly List<string> Steps = new List<string>();
        private readonly Action<Launcher> preparing;
        private readonly Action<Launcher> prepared;
        private readonly Action<Launcher> initialized;
        private readonly Action<Launcher> failed;

        public LauncherEvents()
        {
            Launcher.Preparing += this.preparing = l => this.Steps.Add("Preparing");
            Launcher.Prepared += this.prepared = l => this.Steps.Add("Prepared");
            Launcher.Initialized += this.initialized = l => this.Steps.Add("Initialized");
            Launcher.Failed += this.failed = l => this.Steps.Add("Failed");
        }

        public void Dispose()
        {
            Launcher.Preparing -= this.preparing;
            Launcher.Prepared -= this.prepared;
            Launcher.Initialized -= this.initialized;
            Launcher.Failed -= this.failed;
        }
    }

    /// <summary>A log handler that records each line it is given.</summary>
    public sealed class RecordingLog : ILogHandler
    {
        public readonly List<string> Lines = new List<string>();

        public void Info(object message, uint logLevel) { Lines.Add("info " + logLevel + " " + message); }

        public void Warning(object message) { Lines.Add("warning " + message); }

        public void Error(object message) { Lines.Add("error " + message); }

        public void Exception(Exception exception) { Lines.Add("exception " + exception.Message); }
    }
}

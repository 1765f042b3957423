using System.Collections.Generic;
using System.Reflection;
using CoreFoundation;
using Example;
using UnityEngine;
using Xunit;

namespace Tests.CoreFoundation
{
    /// <summary>A test that starts the example's app from its first scene, as the engine would.</summary>
    public abstract class AppTest : EngineTest
    {
        protected static void StartApp()
        {
            FirstScene.Build();
            Assert.True(EngineLoop.RunUntil(() => App.IsInitialized, 100));
        }

        /// <summary>Sets a serialized field that refers to an engine object, as a scene file does.</summary>
        protected static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        /// <summary>
        /// Adds a component whose serialized fields come from JSON and the references given, as a scene file fills
        /// them before the object wakes.
        /// </summary>
        protected static T AddFilled<T>(GameObject go, string json, params KeyValuePair<string, object>[] references) where T : Component
        {
            bool active = go.activeSelf;
            go.SetActive(false);
            T component = go.AddComponent<T>();
            JsonUtility.FromJsonOverwrite(json, component);
            foreach (KeyValuePair<string, object> reference in references)
            {
                SetField(component, reference.Key, reference.Value);
            }

            go.SetActive(active);
            return component;
        }
    }
}

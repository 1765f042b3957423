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

        /// <summary>A GameObject with a component whose serialized fields come from JSON, as a scene file fills them.</summary>
        protected static T AddFilled<T>(GameObject go, string json) where T : Component
        {
            bool active = go.activeSelf;
            go.SetActive(false);
            T component = go.AddComponent<T>();
            JsonUtility.FromJsonOverwrite(json, component);
            go.SetActive(active);
            return component;
        }
    }
}

/*
 * Fans profiler sample calls out to every IProfiler implementation. The static constructor creates
 * one instance of each type that ReflectHelper.GetAllSubTypes returns for IProfiler. BeginSample,
 * BeginSampleObject and EndSample then call those instances in list order, and when none exist the
 * calls do nothing. Callers pair each Begin with an EndSample, as App.Update does.
 */
using CoreFoundation.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace CoreFoundation
{
    [Pair("Lua", "Profiler")]
    public static class Profiler
    {
        private static List<IProfiler> profilers;

        public static void BeginSample(string name)
        {
            for (int i = 0; i < profilers.Count; i++)
            {
                profilers[i].BeginSample(name);
            }
        }

        public static void BeginSampleObject(string name, UnityEngine.Object targetObject)
        {
            for (int i = 0; i < profilers.Count; i++)
            {
                profilers[i].BeginSample(name, targetObject);
            }
        }

        public static void EndSample()
        {
            for (int i = 0; i < profilers.Count; i++)
            {
                profilers[i].EndSample();
            }
        }

        static Profiler()
        {
            profilers = new List<IProfiler>();
            Type[] types = ReflectHelper.GetAllSubTypes(typeof(IProfiler));
            for (int i = 0; i < types.Length; i++)
            {
                Type type = types[i];
                IProfiler profiler = (IProfiler)ReflectHelper.Create(type);
                profilers.Add(profiler);
            }
        }
    }
}

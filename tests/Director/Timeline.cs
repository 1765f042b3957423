using System.Collections.Generic;
using Director;
using DirectorLibrary;
using UnityEngine;

namespace Tests.Director
{
    /// <summary>
    /// Lays a timeline out as a prefab holds it: an inactive root with an EffectPlayer, then groups, tracks and
    /// graphs on its children in sibling order, their fields filled as a scene file would (JSON, and engine-object
    /// references by reflection). Activating the root runs Awake and OnEnable, the next frame Start (auto play).
    /// </summary>
    internal static class Timeline
    {
        public static readonly List<string> Trace = new List<string>();

        public static EffectPlayer Player(float duration, string json = null)
        {
            Trace.Clear();
            GameObject root = new GameObject("Timeline");
            root.SetActive(false);
            EffectPlayer player = root.AddComponent<EffectPlayer>();
            player.Duration = duration;
            player.StopMethod = DirectorStopMethod.Nothing;
            Fill(player, json);
            return player;
        }

        public static T Add<T>(Component parent, string json = null) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.transform.SetParent(parent.transform, false);
            T component = go.AddComponent<T>();
            Fill(component, json);
            return component;
        }

        public static DirectorGlobalTrack GlobalTrack(EffectPlayer player)
        {
            return Add<DirectorGlobalTrack>(Add<DirectorGlobalGroup>(player));
        }

        /// <summary>An actor group whose agent holds the target, and an actor track under it.</summary>
        public static DirectorActorTrack ActorTrack(EffectPlayer player, Transform target)
        {
            DirectorActorGroup group = Add<DirectorActorGroup>(player);
            group.TargetAgent.Object = target;
            return Add<DirectorActorTrack>(group);
        }

        public static T Graph<T>(Component track, float firetime, float duration = 0f, string json = null) where T : DirectorGraph
        {
            T graph = Add<T>(track, json);
            graph.Firetime = firetime;
            DirectorClip clip = graph as DirectorClip;
            if (clip != null)
            {
                clip.Duration = duration;
            }

            return graph;
        }

        public static void Fill(object target, string json)
        {
            if (json != null)
            {
                JsonUtility.FromJsonOverwrite(json, target);
            }
        }

        /// <summary>Activates the root (Awake, OnEnable; auto play starts on the first frame) and plays frames of 0.1 s.</summary>
        public static void Play(EffectPlayer player, int frames)
        {
            player.gameObject.SetActive(true);
            EngineLoop.Frames(frames, 0.1f);
        }

        /// <summary>Plays until the player stops.</summary>
        public static void Run(EffectPlayer player)
        {
            Play(player, 1);
            EngineLoop.RunUntil(() => !player || !player.IsPlaying, 300, 0.1f);
        }
    }

    /// <summary>An action that writes its hooks into the trace, with the play head's time.</summary>
    public class TraceAction : DirectorAction
    {
        protected override void OnTrigger() { Timeline.Trace.Add(name + ":Trigger@" + Player.PlaybackTime.ToString("0.0")); }
        protected override void OnReverse() { Timeline.Trace.Add(name + ":Reverse@" + Player.PlaybackTime.ToString("0.0")); }
        protected override void OnRestoring() { Timeline.Trace.Add(name + ":Restore"); }
    }

    /// <summary>A clip that writes its hooks into the trace; stay gives its time since the clip's start.</summary>
    public class TraceClip : DirectorClip
    {
        protected override void OnEnter() { Timeline.Trace.Add(name + ":Enter"); }
        protected override void OnStay(float selfTime) { Timeline.Trace.Add(name + ":Stay" + selfTime.ToString("0.0")); }
        protected override void OnExit() { Timeline.Trace.Add(name + ":Exit"); }
        protected override void OnReverseEnter() { Timeline.Trace.Add(name + ":ReverseEnter"); }
        protected override void OnReverseExit() { Timeline.Trace.Add(name + ":ReverseExit"); }
        protected override void OnRestoring() { Timeline.Trace.Add(name + ":Restore"); }
    }
}

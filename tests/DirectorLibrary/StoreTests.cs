/*
 * Drives store graphs on a player's global track and reads the named variables they write: fixed
 * values, values following a clip's progress through a curve or gradient, and computed ones such
 * as playback time, a distance, a condition, an agent's object and a property read. Each test adds
 * variables to the player, builds graphs whose JSON names a variable id, plays frames of 0.1 s,
 * then checks what stop or reverse gives back.
 */
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using DirectorLibrary;
using DirectorLibrary.Variable;
using Tests.Director;
using UnityEngine;
using Xunit;

namespace Tests.DirectorLibrary
{
    /// <summary>Store graphs writing named variables, linked to their player's database by id.</summary>
    public class StoreTests : EngineTest
    {
        /// <summary>
        /// Builds the graph's JSON from the id and an optional value; id 1 with value true gives
        /// {"variable":{"id":1},"value":{"value":true}}, and a null value leaves the value object
        /// out so it can be set by path afterwards.
        /// </summary>
        private static T Store<T>(Component track, int id, string value, float firetime = 0.2f, float duration = 0.3f) where T : DirectorGraph
        {
            return Timeline.Graph<T>(track, firetime, duration, "{\"variable\":{\"id\":" + id + "}" + (value != null ? ",\"value\":{\"value\":" + value + "}" : "") + "}");
        }

        [Fact]
        public void FixedStoresWriteTheirLinkedVariablesFromTheirFiretimeAndGiveThemBackAtTheEnd()
        {
            EffectPlayer player = Timeline.Player(1f);
            NBool flag = (NBool)player.AddVariable(NamedVariableType.Bool, "flag");
            NObject picked = (NObject)player.AddVariable(NamedVariableType.Object, "picked");
            DirectorGlobalTrack track = Timeline.GlobalTrack(player);
            // The ids 1 and 2 are taken to be the flag and picked variables, in the order they
            // were added.
            Store<StoreBool>(track, 1, "true");
            GameObject hero = new GameObject("Hero");
            Set(Store<StoreObject>(track, 2, null), "value.value", hero);
            List<bool> seen = new List<bool>();
            player.gameObject.SetActive(true);
            for (int i = 0; i < 8; i++)
            {
                EngineLoop.Frame(0.1f);
                seen.Add(flag.Value);
            }

            // The flag turns on at the fourth frame, once the 0.2 firetime is passed, and stays on
            // after the clip's 0.3 duration ends, so the value is not given back when the clip
            // ends.
            Assert.Equal(new[] { false, false, false, true, true, true, true, true }, seen);
            Assert.Same(hero, picked.Value);
            // Five more frames carry playback past the player's one second; only then are both
            // variables reset.
            EngineLoop.Frames(5, 0.1f);
            Assert.False(player.IsPlaying);
            Assert.False(flag.Value);
            Assert.Null(picked.Value);
        }

        [Fact]
        public void StoresGiveTheEarlierValueBackOnReverseAndOnStopWhateverTheTimelineRestores()
        {
            EffectPlayer player = Timeline.Player(1f);
            // With restoring off for the timeline, the give-back checked below comes from the
            // store itself.
            player.IsRestore = false;
            NInt count = (NInt)player.AddVariable(NamedVariableType.Int, "count");
            count.Value = 5;
            Store<StoreInt>(Timeline.GlobalTrack(player), 1, "7");
            Timeline.Play(player, 5);
            Assert.Equal(7, count.Value);

            // Going to 0.1, before the firetime, hands back the earlier 5.
            player.Goto(0.1f);
            EngineLoop.Frame(0.1f);
            Assert.Equal(5, count.Value);
            EngineLoop.Frames(3, 0.1f);
            Assert.Equal(7, count.Value);
            // The store gives back the 5 it saw before writing, not the 9 set since.
            count.Value = 9;
            player.Stop();
            Assert.Equal(5, count.Value);
        }

        [Fact]
        public void ScalableStoresFollowTheClipsProgress()
        {
            EffectPlayer player = Timeline.Player(1f);
            NFloat speed = (NFloat)player.AddVariable(NamedVariableType.Float, "speed");
            NColor tint = (NColor)player.AddVariable(NamedVariableType.Color, "tint");
            DirectorGlobalTrack track = Timeline.GlobalTrack(player);
            StoreFloat storeFloat = Store<StoreFloat>(track, 1, "{\"type\":1,\"min\":0,\"max\":10}", 0.2f, 0.4f);
            Set(storeFloat, "value.value.curve1", AnimationCurve.Linear(0, 0, 1, 1));
            StoreColor storeColor = Store<StoreColor>(track, 2, "{\"type\":1}", 0.2f, 0.4f);
            Gradient gradient = new Gradient();
            gradient.colorKeys = new[] { new GradientColorKey(new Color(0, 0, 0, 1), 0f), new GradientColorKey(Color.white, 1f) };
            Set(storeColor, "value.value.gradient1", gradient);
            Timeline.Play(player, 6);

            // Progress is the share of the 0.4 clip played: at a playback time of 0.4, (0.4 - 0.2)
            // / 0.4 = 0.5, so the linear curve scaled to 0..10 gives 5 and the black-to-white
            // gradient gives red 0.5.
            float progress = (player.PlaybackTime - 0.2f) / 0.4f;
            Assert.Equal(progress * 10f, speed.Value, 3);
            Assert.Equal(progress, tint.Value.r, 3);
            player.Stop();
            Assert.Equal(0f, speed.Value);
        }

        [Fact]
        public void ComputedStoresWriteTimeDistanceConditionAgentObjectAndGetterResults()
        {
            EffectPlayer player = Timeline.Player(1f);
            NFloat time = (NFloat)player.AddVariable(NamedVariableType.Float, "time");
            NFloat distance = (NFloat)player.AddVariable(NamedVariableType.Float, "distance");
            NBool armed = (NBool)player.AddVariable(NamedVariableType.Bool, "armed");
            NBool ready = (NBool)player.AddVariable(NamedVariableType.Bool, "ready");
            NObject picked = (NObject)player.AddVariable(NamedVariableType.Object, "picked");
            Transform a = new GameObject("A").transform;
            Transform b = new GameObject("B").transform;
            // B at (3, 4, 0) and A at the origin make the expected distance 5.
            b.position = new Vector3(3, 4, 0);
            DirectorGlobalTrack track = Timeline.GlobalTrack(player);
            Store<StoreTime>(track, 1, null);
            StoreDistance storeDistance = Store<StoreDistance>(track, 2, null);
            storeDistance.Firetime = 0.2f;
            storeDistance.TargetAgentObject("srcTransform", a);
            storeDistance.TargetAgentObject("targetTransform", b);
            // Variable 4 (ready) is written from a condition over variable 3 (armed), which is set
            // true before playing.
            Timeline.Graph<StoreCondition>(track, 0.2f, 0.3f, "{\"variable\":{\"id\":4},\"source\":{\"mode\":2,\"operands\":[{\"id\":3}]}}");
            Timeline.Graph<StoreAgentObject>(track, 0.2f, 0f, "{\"variable\":{\"id\":5}}").TargetAgentObject("agentObject", b);
            // The value store reads A's name when its clip starts and again when it ends, at 0.5.
            StoreValue storeValue = Timeline.Graph<StoreValue>(track, 0.2f, 0.3f, "{\"enter\":{\"enable\":true,\"propertyName\":\"name\"},\"exit\":{\"enable\":true,\"propertyName\":\"name\"}}");
            Set(storeValue, "enter.targetUObject", a);
            Set(storeValue, "exit.targetUObject", a);
            armed.Value = true;
            Timeline.Play(player, 5);

            Assert.Equal(player.PlaybackTime, time.Value);
            Assert.Equal(5f, distance.Value, 3);
            Assert.True(ready.Value);
            Assert.Same(b, picked.Value);
            a.name = "Renamed";
            EngineLoop.Frames(3, 0.1f);
            // The enter read saw the name before the rename and the exit read saw it after; the
            // stay slot, never set up, keeps an Int value.
            Assert.Equal("A", Get<NValue>(storeValue, "enter.value").StringValue);
            Assert.Equal("Renamed", Get<NValue>(storeValue, "exit.value").StringValue);
            Assert.Equal(MutableType.Int, Get<NValue>(storeValue, "stay.value").Type);

            player.Stop();
            Assert.Equal(0f, time.Value);
            Assert.False(ready.Value);
            Assert.Null(picked.Value);
        }
    }

    internal static class AgentExtensions
    {
        /// <summary>Points a graph's object agent at an engine object, as the scene file would.</summary>
        public static void TargetAgentObject(this Component graph, string field, Object target)
        {
            // The agent object held in the named field is changed in place; the field itself is
            // not replaced.
            EngineTest.Get<UObjectAgent>(graph, field).Object = target;
        }
    }
}

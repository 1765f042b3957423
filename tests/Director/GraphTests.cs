/*
 * Tests the timeline graph kinds that EffectPlayer plays: actor group targets, event agent
 * dispatch, batch actions, cached state for the restore, blend weights, loop values of scaleable
 * clips, keyframe order, and the player's named variable database. Timeline builds the player,
 * tracks and graphs. Tests drive them with Timeline.Play or Run, or with Goto followed by
 * EngineLoop.Frame, and compare the static Timeline.Trace list that the probe graph classes at the
 * end append to. Trace is cleared between the phases of a test so that each assert sees only its
 * own phase.
 */
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using DirectorLibrary;
using UnityEngine;
using Xunit;

namespace Tests.Director
{
    /// <summary>Actor groups, the built-in graphs, the clip bases and the player's named variables.</summary>
    public class GraphTests : EngineTest
    {
        [Fact]
        public void ActorGroupTargetReachesItsGraphsAndRefreshTakesANewOne()
        {
            EffectPlayer player = Timeline.Player(0.5f);
            Transform hero = new GameObject("Hero").transform;
            // On the actor track the graph's Target is the track's actor. On the global track
            // below there is none, so it records "none".
            Timeline.Graph<TargetAction>(Timeline.ActorTrack(player, hero), 0.1f).name = "Actor";
            Timeline.Graph<TargetAction>(Timeline.GlobalTrack(player), 0.1f).name = "Global";
            Timeline.Run(player);
            Assert.Equal(new[] { "Actor:Hero", "Global:none" }, Timeline.Trace);

            Timeline.Trace.Clear();
            // Swapping the actor group's target agent has no effect until Refresh, after which the
            // next play reaches the new actor.
            player.GetComponentInChildren<DirectorActorGroup>().TargetAgent.Object = new GameObject("Villain").transform;
            player.Refresh();
            player.Play();
            // Runs frames until the player stops.
            EngineLoop.RunUntil(() => !player.IsPlaying, 100, 0.1f);
            Assert.Equal(new[] { "Actor:Villain", "Global:none" }, Timeline.Trace);
        }

        [Fact]
        public void EventGraphsDispatchTheirAgentsToTheirHandlers()
        {
            EffectPlayer player = Timeline.Player(1f);
            DirectorGlobalTrack track = Timeline.GlobalTrack(player);
            // An event action at 0.1 carries trigger and reverse agents, and an event clip from
            // 0.3 lasting 0.2 carries five agents. Each agent records its own name through
            // RecordHandler.
            Timeline.Graph<DirectorEventAction>(track, 0.1f, 0f, "{\"trigger\":" + Agent("trigger") + ",\"reverse\":" + Agent("reverse") + "}");
            Timeline.Graph<DirectorEventClip>(track, 0.3f, 0.2f, "{\"enter\":" + Agent("enter") + ",\"stay\":" + Agent("stay") + ",\"exit\":"
                + Agent("exit") + ",\"reverseEnter\":" + Agent("reverseEnter") + ",\"reverseExit\":" + Agent("reverseExit") + "}");
            Timeline.Play(player, 7);
            // Going back to 0 runs the reverse agents: the clip's reverseEnter, one stay and
            // reverseExit, then the action's reverse.
            player.Goto(0f);
            EngineLoop.Frame(0.1f);

            Assert.Equal(new[] { "trigger", "enter", "stay", "stay", "stay", "exit", "reverseEnter", "stay", "reverseExit", "reverse" }, Timeline.Trace);
        }

        /// <summary>
        /// Builds agent JSON that names RecordHandler by its full type name, with the text as its
        /// one string parameter, which the handler writes to Trace.
        /// </summary>
        private static string Agent(string text)
        {
            return "{\"handlerName\":\"Tests.Director.RecordHandler\",\"parameters\":[{\"type\":3,\"stringValue\":\"" + text + "\"}]}";
        }

        [Fact]
        public void BatchActionFiresItsChildrenAtOnceAndReversesThemLastFirst()
        {
            EffectPlayer player = Timeline.Player(1f);
            // The batch sits at 0.3. Its child action and its half-second child clip both start at
            // offset 0, and all of them fire together at the batch's time.
            DirectorBatchAction batch = Timeline.Graph<DirectorBatchAction>(Timeline.GlobalTrack(player), 0.3f);
            Timeline.Graph<TraceAction>(batch, 0f).name = "BA";
            Timeline.Graph<TraceClip>(batch, 0f, 0.5f).name = "BC";
            Timeline.Play(player, 5);
            // The child clip jumps straight to the end of its length (Stay0.5) and exits in the
            // same step.
            Assert.Equal(new[] { "BA:Trigger@0.3", "BC:Enter", "BC:Stay0.5", "BC:Exit" }, Timeline.Trace);

            Timeline.Trace.Clear();
            player.Goto(0f);
            EngineLoop.Frame(0.1f);
            // Backward, the clip added last is reversed before the action.
            Assert.Equal(new[] { "BC:ReverseEnter", "BC:Stay0.0", "BC:Restore", "BC:ReverseExit", "BA:Restore", "BA:Reverse@0.0" }, Timeline.Trace);
        }

        [Fact]
        public void ActionAndClipCacheTheStateFromBeforeTheirTriggerForTheRestore()
        {
            EffectPlayer player = Timeline.Player(1f);
            Transform a = new GameObject("A").transform, c = new GameObject("C").transform;
            // Both graphs lift their actor by 1 at 0.2, and going back to 0 must put each at y 0
            // from the pose cached before the lift.
            Timeline.Graph<NudgeAction>(Timeline.ActorTrack(player, a), 0.2f);
            Timeline.Graph<NudgeClip>(Timeline.ActorTrack(player, c), 0.2f, 0.2f);
            Timeline.Play(player, 4);
            Assert.Equal(new[] { 1f, 1f }, new[] { a.position.y, c.position.y });

            player.Goto(0f);
            EngineLoop.Frame(0.1f);
            Assert.Equal(new[] { 0f, 0f }, new[] { a.position.y, c.position.y });
        }

        [Fact]
        public void BlendClipWeighsItsBlendInAndOut()
        {
            EffectPlayer player = Timeline.Player(1f);
            // The clip runs from 0.2 for 0.4 with blend-in 0.25 and blend-out 0.75. The trace
            // holds the weight on each stay to two decimals: rising, held at 1, then falling to 0
            // at the end.
            Timeline.Graph<BlendProbe>(Timeline.GlobalTrack(player), 0.2f, 0.4f, "{\"blendInTime\":0.25,\"blendOutTime\":0.75}");
            Timeline.Run(player);

            Assert.Equal(new[] { "0.17", "1.00", "1.00", "0.83", "0.00" }, Timeline.Trace);
        }

        [Fact]
        public void ScaleableClipLoopsOverAFractionOfItsDuration()
        {
            EffectPlayer player = Timeline.Player(6f);
            DirectorGlobalTrack track = Timeline.GlobalTrack(player);
            Timeline.Graph<ScaleProbe>(track, 0f, 5f).name = "Once";
            // Loop duration 0.4 of a 5 s clip gives 2 s loops, so 3 loops cover the 5 s.
            // PingPong's default gives 2.5 s and 2 loops, and Once gives 5 s and 1 loop.
            Timeline.Graph<ScaleProbe>(track, 0f, 5f, "{\"loopDuration\":{\"value\":0.4}}").name = "Loop";
            Timeline.Graph<ScaleProbe>(track, 0f, 5f).name = "PingPong";
            // Children are looked up in the order the graphs were added: 1 is "Loop", 2 is
            // "PingPong".
            track.transform.GetChild(1).GetComponent<ScaleProbe>().LoopType = DirectorLoopType.Loop;
            track.transform.GetChild(2).GetComponent<ScaleProbe>().LoopType = DirectorLoopType.PingPong;
            Timeline.Play(player, 1);

            Assert.Equal(new[] { "Once:Once 5 1", "Loop:Loop 2 3", "PingPong:PingPong 2.5 2" }, Timeline.Trace);
        }

        [Fact]
        public void KeyframeClipEntersAndLeavesItsKeyframesInOrder()
        {
            EffectPlayer player = Timeline.Player(1f);
            // Keys are given out of time order (0.3, then 0.1), and forward play must still visit
            // 0.1 first.
            Timeline.Graph<KeyProbe>(Timeline.GlobalTrack(player), 0.2f, 0.5f, "{\"keys\":[{\"fireTime\":0.3},{\"fireTime\":0.1}]}");
            Timeline.Play(player, 9);
            Assert.Equal(new[] { "Enter0.1", "Exit0.1", "Enter0.3", "Exit0.3" }, Timeline.Trace);

            Timeline.Trace.Clear();
            // Moving the play head backward visits the keys latest first.
            player.Goto(0.3f);
            EngineLoop.Frame(0.1f);
            player.Goto(0f);
            EngineLoop.Frame(0.1f);
            Assert.Equal(new[] { "Enter0.3", "Exit0.3", "Enter0.1", "Exit0.1" }, Timeline.Trace);
        }

        [Fact]
        public void PlayerKeepsNamedVariablesByIdAndName()
        {
            // Two variables as scene data holds them, and the playback speed linked to the first by id.
            EffectPlayer player = Timeline.Player(1f, "{\"playbackSpeed\":{\"id\":1},\"dataSource\":{\"lastId\":2,\"entries\":["
                + "{\"id\":1,\"name\":\"boost\",\"type\":1,\"value\":{\"type\":1,\"floatValue\":1.5}},"
                + "{\"id\":2,\"name\":\"label\",\"type\":3,\"value\":{\"type\":3,\"stringValue\":\"fast\"}}]}}");
            Timeline.Play(player, 1);
            INamedDatabase database = player;
            NFloat boost = (NFloat)database.GetVariable("boost");
            Assert.Same(boost, database.GetVariable(1));
            Assert.Equal("fast", ((NString)database.GetVariable(2)).Value);
            Assert.Same(database.GetVariable("label"), database.GetVariable(2));
            Assert.Equal(1.5f, player.PlaybackSpeed);
            // Setting PlaybackSpeed writes through to the linked "boost" entry.
            player.PlaybackSpeed = 2f;
            Assert.Equal(2f, boost.Value);

            NamedVariable hp = database.AddVariable(NamedVariableType.Int, "hp");
            NamedVariable speed = database.AddVariable(NamedVariableType.Float, "speed");
            Assert.IsType<NInt>(hp);
            Assert.Same(hp, database.GetVariable(3));
            Assert.Same(speed, database.GetVariable("speed"));

            // Renaming frees the old name, so "hp" no longer finds anything.
            database.SetVariableName(3, "health");
            Assert.Equal("health", database.GetVariableName(3));
            Assert.Null(database.GetVariable("hp"));
            List<NamedVariable> all = new List<NamedVariable>();
            database.GetVariableList(all);
            List<NamedVariable> floats = new List<NamedVariable>();
            database.GetVariableList(NamedVariableType.Float, floats);
            // Both lists come back in id order, and the type filter keeps only the floats.
            Assert.Equal(new[] { boost, database.GetVariable(2), hp, speed }, all);
            Assert.Equal(new[] { boost, speed }, floats);

            // Removing succeeds once and then returns false.
            Assert.True(database.RemoveVariable(3));
            Assert.False(database.RemoveVariable(3));
            Assert.Null(database.GetVariable(3));
            // Ids are not reused: after 3 and 4, the new variable gets 5 and id 3 stays empty.
            database.AddVariable(NamedVariableType.Bool, "again");
            Assert.Null(database.GetVariableName(3));
            Assert.Equal("again", database.GetVariableName(5));
        }
    }

    public class RecordHandler : IUEventAgentHandler
    {
        public void Execute(NValue[] parameters)
        {
            // Writes the agent's first string parameter, set by Agent, to the trace.
            Timeline.Trace.Add(parameters[0].StringValue);
        }
    }

    public class TargetAction : DirectorAction
    {
        /// <summary>
        /// Records the graph name and its target's name, or "none" when there is no target.
        /// </summary>
        protected override void OnTrigger() { Timeline.Trace.Add(name + ":" + (Target != null ? Target.name : "none")); }
    }

    /// <summary>Graphs that lift their actor in their hook and keep the pose from before for the restore.</summary>
    public class NudgeAction : DirectorAction
    {
        private Vector3 cache;
        protected override void OnCaching() { cache = Target.position; }
        protected override void OnTrigger() { Target.position += Vector3.up; }
        protected override void OnRestoring() { Target.position = cache; }
    }

    /// <summary>
    /// The clip counterpart of NudgeAction: lifts its actor on enter and restores the cached pose.
    /// </summary>
    public class NudgeClip : DirectorClip
    {
        private Vector3 cache;
        protected override void OnCaching() { cache = Target.position; }
        protected override void OnEnter() { Target.position += Vector3.up; }
        protected override void OnRestoring() { Target.position = cache; }
    }

    public class BlendProbe : DirectorBlendClip
    {
        /// <summary>
        /// Records the blend weight for the current self time on each stay.
        /// </summary>
        protected override void OnStay(float selfTime) { Timeline.Trace.Add(GetWeight(selfTime).ToString("0.00")); }
    }

    public class ScaleProbe : DirectorScaleableClip
    {
        /// <summary>
        /// Records the loop type, loop duration and loop count the clip resolves on enter.
        /// </summary>
        protected override void OnEnter() { Timeline.Trace.Add(name + ":" + LoopType + " " + LoopDuration + " " + LoopCount); }
    }

    /// <summary>
    /// The keys list is serialized so the JSON "keys" fills it, and Keyframes hands it to the base
    /// clip.
    /// </summary>
    public class KeyProbe : DirectorKeyframeClip<DirectorKeyframe>
    {
        [SerializeField]
        private List<DirectorKeyframe> keys = new List<DirectorKeyframe>();

        public override List<DirectorKeyframe> Keyframes { get { return keys; } }

        protected override void EnterKeyframe(DirectorKeyframe keyframe) { Timeline.Trace.Add("Enter" + keyframe.FireTime); }

        protected override void ExitKeyframe(DirectorKeyframe keyframe) { Timeline.Trace.Add("Exit" + keyframe.FireTime); }
    }
}

/*
 * Runs a timeline as a MonoBehaviour. It owns the playback clock, ticks the DirectorGroup
 * components on its direct children, and gathers the graph events they queue into one list that it
 * sorts and dispatches on every tick. Awake initializes the tree and, in play mode, optimizes it;
 * Start plays when AutoPlay is set. Update or LateUpdate, chosen by updateMethod, then ticks while
 * playing. When playback reaches either end of the duration, the loop mode decides whether to
 * stop, wrap, turn around or pause. The player also serves as a named variable database backed by
 * dataSource and links the variables in its serialized fields to itself.
 */
namespace Director
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using CoreFoundation;
    using CoreFoundation.Variables;
    using CoreFoundation.Helpers;
    using UnityEngine;

    public abstract class DirectorPlayer : MonoBehaviour, IInitializable, IPlayable, INamedDatabase
    {
        [SerializeField]
        private bool autoPlay = true;
        [SerializeField]
        private LoopMode loopMode = LoopMode.None;
        [SerializeField]
        private DirectorUpdateMethod updateMethod = DirectorUpdateMethod.Update;
        [SerializeField]
        private DirectorStopMethod stopMethod = DirectorStopMethod.Destroy;
        [SerializeField]
        private DirectorDeactiveMethod deactiveMethod = DirectorDeactiveMethod.Nothing;
        [SerializeField]
        private bool scaleTime = true;
        [SerializeField]
        private bool restore = true;
        [SerializeField] 
        private float duration = 3f;
        [SerializeField]
        private NFloat playbackSpeed = new NFloat(1);
        [SerializeField, HideInInspector]
        private NamedDataSource dataSource = new NamedDataSource();
        [SerializeField, HideInInspector]
        private bool showDirector = false;

        /// <summary>
        /// Either 1 or -1, and used only in PingPong mode to flip the step direction at the ends.
        /// </summary>
        private float playbackDirection = 1;
        private float playbackTime = 0;
        /// <summary>
        /// The time the next Tick will process. Tick sets it to -1 while the groups and callbacks
        /// run. Any other value afterwards means Goto was called during the tick, and it then takes
        /// the place of the normal step.
        /// </summary>
        private float nextFrameTime = 0;
        private float lastPlaybackTime = 0;
        /// <summary>
        /// Frame of the last Tick, so that Update and LateUpdate skip a frame that Play has already
        /// ticked.
        /// </summary>
        private int frameCount = -1;

        private DirectorState state = DirectorState.Inactive;
        /// <summary>
        /// The state saved on entering preview mode and brought back on leaving it.
        /// </summary>
        private DirectorState lastState = DirectorState.Inactive;

        private bool isInitialized = false;
        private bool previewMode = false;

        private bool hasOptimized = false;
        /// <summary>
        /// Set by DoPlay. Until it is true, Tick does nothing and Stop only resets state.
        /// </summary>
        private bool hasBeenPlayed = false;
        private DirectorGroup[] groupsCache = null;
        /// <summary>
        /// Both lists hold every graph collected from the groups: positiveGraphList is sorted by
        /// rising fire time for Play, negativeGraphList by falling fire time for Stop.
        /// </summary>
        private List<DirectorGraph> positiveGraphList = new List<DirectorGraph>();
        private List<DirectorGraph> negativeGraphList = new List<DirectorGraph>();

        /// <summary>
        /// Fixed step used for the first tick after Play and for the tick after a forward loop
        /// wrap.
        /// </summary>
        private const float frameDeltaTime = 1f / 60f;

        /// <summary>
        /// One queued event. Each PushGraphEvent overload sets only one of callback and
        /// selfTimeCallback.
        /// </summary>
        struct GraphEventData
        {
            public int instanceId;
            public bool forward;
            public float eventTime;
            public uint priority;
            public int eventId;
            public float firetime;
            public Action callback;
            public Action<float> selfTimeCallback;
        }

        private List<GraphEventData> graphEventList = new List<GraphEventData>();
        private Comparison<GraphEventData> forwardComparison = new Comparison<GraphEventData>(SortByForward);
        private Comparison<GraphEventData> backwardComparison = new Comparison<GraphEventData>(SortByBackward);

        public virtual string Name
        {
            get { return base.name; }
            set { base.name = value; }
        }

        public string DatabaseName
        {
            get { return "Director"; }
        }

        public virtual int Id
        {
            get { return base.GetInstanceID(); }
        }

        /// <summary>
        /// The play effect will be automatically played.
        /// </summary>
        public bool AutoPlay
        {
            get { return autoPlay; }
            set { autoPlay = value; }
        }

        public DirectorStopMethod StopMethod
        {
            get { return stopMethod; }
            set { stopMethod = value; }
        }

        public float Duration
        {
            get { return duration; }
            // Never below 0.01 seconds, so the end of the timeline is always after 0.
            set { duration = Mathf.Max(value, 0.01f); }
        }

        public float PlaybackTime
        {
            get { return playbackTime; }
        }

        public float LastPlaybackTime
        {
            get { return lastPlaybackTime; }
        }

        public float PlaybackSpeed
        {
            get { return playbackSpeed; }
            set { playbackSpeed.Value = value; }
        }

        public LoopMode LoopMode
        {
            get { return loopMode; }
            set { loopMode = value; }
        }

        public DirectorGroup[] Groups
        {
            get
            {
                if(hasOptimized)
                {
                    return groupsCache;
                }
                return GetGroups();
            }
        }

        /// <summary>
        /// Whether the player has been initialized.
        /// </summary>
        public bool IsInitialized
        {
            get { return isInitialized; }
            private set { isInitialized = value; }
        }

        public bool IsRestore
        {
            get { return restore; }
            set { restore = value; }
        }

        public bool IsPlaying
        {
            get { return state == DirectorState.Playing; }
        }

        public bool IsPaused
        {
            get { return state == DirectorState.Paused; }
        }

        public bool IsScaleTime
        {
            get { return scaleTime; }
        }

        public bool PreviewMode
        {
            get { return previewMode; }
            // Entering preview saves the state. Leaving it calls Play, Pause, Resume or Stop to
            // move toward the saved state. previewMode is assigned only after this, so a Stop
            // issued here still sees preview mode and raises neither Finished nor OnFinished.
            set
            {
                if(value == previewMode)
                {
                    return;
                }

                if (value)
                {
                    lastState = state;
                }
                else
                {
                    if(lastState != state)
                    {
                        if(lastState == DirectorState.Paused)
                        {
                            if(state == DirectorState.Inactive)
                            {
                                Play();
                            }
                            else if(state == DirectorState.Playing)
                            {
                                Pause();
                            }
                        }
                        else if(lastState == DirectorState.Playing)
                        {
                            if (state == DirectorState.Paused)
                            {
                                Resume();
                            }
                            else if(state == DirectorState.Inactive)
                            {
                                Play();
                            }
                        }
                        else if(lastState == DirectorState.Inactive)
                        {
                            Stop();
                        }
                    }
                }

                previewMode = value;
            }
        }

        public event Action<IPlayable> Finished;

        /// <summary>
        /// The variable methods below all pass straight through to dataSource.
        /// </summary>
        public string GetVariableName(int id)
        {
            return dataSource.GetVariableName(id);
        }

        public void SetVariableName(int id, string name)
        {
            dataSource.SetVariableName(id, name);
        }

        public NamedVariable GetVariable(int id)
        {
            return dataSource.GetVariable(id);
        }

        public NamedVariable GetVariable(string name)
        {
            return dataSource.GetVariable(name);
        }

        public NamedVariable AddVariable(NamedVariableType type, string name)
        {
            return dataSource.AddVariable(type, name);
        }

        public bool RemoveVariable(int id)
        {
            return dataSource.RemoveVariable(id);
        }

        public void GetVariableList(List<NamedVariable> variableList)
        {
            dataSource.GetVariableList(variableList);
        }

        public void GetVariableList(NamedVariableType type, List<NamedVariable> variableList)
        {
            dataSource.GetVariableList(type, variableList);
        }

        /// <summary>
        /// Makes this player the database of every named variable that the owner holds in its
        /// serialized fields (also in arrays, lists and serializable classes), so that a variable
        /// linked by id reads and writes this player's variables.
        /// </summary>
        internal void LinkVariables(object owner)
        {
            // Walks from the concrete type up to, but not including, MonoBehaviour. DeclaredOnly
            // takes each level's own fields, which also reaches private fields declared in base
            // classes.
            for (Type type = owner.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only public fields and fields marked SerializeField are followed.
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                    {
                        LinkValue(field.GetValue(owner));
                    }
                }
            }
        }

        private void LinkValue(object value)
        {
            if (value is NamedVariable)
            {
                ((NamedVariable)value).Database = this;
            }
            else if (value is IList)
            {
                foreach (object item in (IList)value)
                {
                    LinkValue(item);
                }
            }
            else if (value != null && !(value is string) && !(value is UnityEngine.Object) && value.GetType().IsClass && value.GetType().IsSerializable)
            {
                // Strings and Unity objects are never entered, and a null value ends the walk.
                // Other values are followed only when they are serializable classes.
                LinkVariables(value);
            }
        }

        /// <summary>
        /// Always returns true. Groups receive a null parent. Optimization, which caches the group
        /// and graph lists, runs only in play mode, so in the editor those lists are rebuilt
        /// whenever they are read.
        /// </summary>
        public virtual bool Initialize()
        {
            LinkVariables(this);
            var groups = Groups;
            for (int i = 0; i < groups.Length; ++i)
            {
                groups[i].Initialize(this, null);
            }

            if(Application.isPlaying)
            {
                Optimize();
            }

            IsInitialized = true;

            return true;
        }

        public virtual bool Shutdown()
        {
            if (state != DirectorState.Inactive)
            {
                Stop();
            }

            var groups = Groups;
            for (int i = 0; i < groups.Length; ++i)
            {
                groups[i].Shutdown();
            }

            IsInitialized = false;

            return true;
        }

        /// <summary>
        /// Starts only from Inactive; a paused or playing player is left as it is. The immediate
        /// Tick processes time 0 and computes the first step, so events at time 0 fire during this
        /// call.
        /// </summary>
        public virtual void Play()
        {
            if (!IsInitialized)
            {
                Log.Warning("The play effects have not been initialized.");
                return;
            }

            if (state == DirectorState.Inactive)
            {
                DoPlay();

                state = DirectorState.Playing;

                Tick(frameDeltaTime);
            }
        }

        public virtual void Stop()
        {
            // With no run to undo, only the flags are reset and no event is raised.
            if(!hasBeenPlayed || state == DirectorState.Inactive)
            {
                hasBeenPlayed = false;
                state = DirectorState.Inactive;
            }
            else
            {
                var groups = Groups;
                // Graphs are stopped in falling fire time order, the latest first, and before the
                // groups.
                for (int i = 0; i < negativeGraphList.Count; ++i)
                {
                    negativeGraphList[i].Stop();
                }

                for (int i = 0; i < groups.Length; ++i)
                {
                    groups[i].Stop();
                }

                playbackTime = 0;
                nextFrameTime = 0;
                lastPlaybackTime = 0;
                playbackDirection = 1f;

                hasBeenPlayed = false;
                state = DirectorState.Inactive;

                // Finished and OnFinished are skipped in preview mode, so previewing never
                // destroys or disables the object.
                if (!previewMode)
                {
                    if (Finished != null)
                    {
                        Finished(this);
                    }

                    OnFinished();
                }
            }
        }

        public virtual void Refresh()
        {
            if (!IsInitialized)
            {
                Log.Warning("The refresh effects have not been initialized.");
                return;
            }

            if (!hasOptimized)
            {
                Log.Warning("Only after optimization can be executed.");
                return;
            }
            
            var groups = Groups;
            for (int i = 0; i < groups.Length; ++i)
            {
                groups[i].Refresh();
            }
        }

        public virtual void Tick(float deltaTime)
        {
            // Nothing happens before Play, and playback is frozen while the speed is 0. Each call
            // processes the time stored by the previous call and then computes the next one. For
            // example, with duration 3, speed 1, time 2.8 and delta 0.5, the next time is clamped
            // to 3, and the following tick, landing exactly on 3, applies the loop mode.
            if (!hasBeenPlayed || playbackSpeed == 0)
            {
                return;
            }

            lastPlaybackTime = playbackTime;
            playbackTime = nextFrameTime;
            nextFrameTime = -1;
            frameCount = Time.frameCount;

            var groups = Groups;
            for (int i = 0; i < groups.Length; ++i)
            {
                groups[i].Tick(playbackTime);
            }

            // A wrap from the end back to 0 counts as a backward step here.
            var playbackForward = lastPlaybackTime <= playbackTime; //Checking time direction.
            DispatchEvents(playbackForward);

            // A Goto from a callback has already set the next time, so the end handling and the
            // normal step are skipped on this tick.
            if (nextFrameTime != -1)
            {
                return;
            }
            
            if (playbackTime == duration)
            {
                if (loopMode == LoopMode.None)
                {
                    Stop();
                    return;
                }
                else if (loopMode == LoopMode.Loop)
                {
                    // Loop with positive speed ticks time 0 at once. Because the last time is the
                    // duration, that tick dispatches in backward order.
                    if (playbackSpeed > 0)
                    {
                        nextFrameTime = 0;
                        Tick(frameDeltaTime);
                        return;
                    }
                }
                else if (loopMode == LoopMode.PingPong)
                {
                    playbackDirection = -1f;
                }
            }
            else if (playbackTime == 0)
            {
                if (loopMode == LoopMode.PingPong)
                {
                    playbackDirection = 1f;
                }
                else if (playbackSpeed < 0)
                {
                    // Running backward into 0: Loop jumps to the end on the next tick without
                    // stepping now, and the other modes pause.
                    if (loopMode == LoopMode.Loop)
                    {
                        nextFrameTime = duration;
                        return;
                    }
                    else
                    {
                        Pause();
                        return;
                    }
                }
            }
            
            if (nextFrameTime == -1)
            {
                // Speed scales the step, and in PingPong the direction flips its sign on the way
                // back. For example, speed 2, delta 0.1 and direction -1 give -0.2.
                deltaTime *= playbackSpeed;

                if (loopMode == LoopMode.PingPong)
                {
                    deltaTime *= playbackDirection;
                }

                nextFrameTime = playbackTime + deltaTime;
                // Clamping lands the play head exactly on 0 or on the duration, which is what the
                // end checks above compare against.
                nextFrameTime = Mathf.Clamp(nextFrameTime, 0f, duration);
            }
        }

        /// <summary>
        /// Only a playing player pauses. Update and LateUpdate do not tick while paused.
        /// </summary>
        public virtual void Pause()
        {
            if (!IsInitialized)
            {
                Log.Warning("The pause effects have not been initialized.");
                return;
            }

            if (state != DirectorState.Playing)
            {
                return;
            }
            
            var groups = Groups;
            for (int i = 0; i < groups.Length; ++i)
            {
                groups[i].Pause();
            }

            state = DirectorState.Paused;
        }

        public virtual void Resume()
        {
            if (!IsInitialized)
            {
                Log.Warning("The resume effects have not been initialized.");
                return;
            }

            if (state != DirectorState.Paused)
            {
                return;
            }

            var groups = Groups;
            for (int i = 0; i < groups.Length; ++i)
            {
                groups[i].Resume();
            }

            state = DirectorState.Playing;
        }

        public virtual void Skip()
        {
            if (!IsInitialized)
            {
                Log.Warning("The skip effects have not been initialized.");
                return;
            }

            // Goto stores the end and Tick(0) processes it; with LoopMode None, Tick stops the
            // player itself and the following Stop only resets flags. In the other modes, the
            // following Stop ends the run.
            Goto(Duration);
            Tick(0);
            Stop();
        }

        public virtual void Goto(float playbackTime)
        {
            // Only stores the time for the next Tick, and nothing is dispatched until then.
            // Out-of-range values are clamped, so -1 becomes 0.
            nextFrameTime = Mathf.Clamp(playbackTime, 0f, duration);
        }

        public void DispatchEvents(bool forward)
        {
            if (!IsInitialized)
            {
                Log.Warning("The event effects have not been initialized.");
                return;
            }

            // Forward sorting puts earlier times first and backward sorting puts later times
            // first. At equal times, higher priority goes first in both.
            graphEventList.Sort(forward ? forwardComparison : backwardComparison);

            for (int i = 0; i < graphEventList.Count; ++i)
            {
                if (state == DirectorState.Inactive)
                {
                    //If currently is inactive then cancel the remaining events.
                    break;
                }

                var e = graphEventList[i];
                
                if(e.callback != null)
                {
                    e.callback();
                }
                else if(e.selfTimeCallback != null)
                {
                    // Self-timed callbacks receive the time since their graph's fire time.
                    e.selfTimeCallback(e.eventTime - e.firetime);
                }
            }

            // Clearing also drops any events left after a break, so every tick starts with an
            // empty list.
            graphEventList.Clear();
        }

        /// <summary>
        /// Events are only appended here; their order is decided when they are dispatched.
        /// </summary>
        internal void PushGraphEvent(int instanceId, float firetime, int eventId, float eventTime, Action callback, bool forward, uint priority)
        {
            var e = new GraphEventData();
            e.instanceId = instanceId;
            e.firetime = firetime;
            e.eventId = eventId;
            e.eventTime = eventTime;
            e.callback = callback;
            e.forward = forward;
            e.priority = priority;

            graphEventList.Add(e);
        }

        internal void PushGraphEvent(int instanceId, float firetime, int eventId, float eventTime, Action<float> callback, bool forward, uint priority)
        {
            var e = new GraphEventData();
            e.instanceId = instanceId;
            e.eventId = eventId;
            e.eventTime = eventTime;
            e.firetime = firetime;
            e.selfTimeCallback = callback;
            e.forward = forward;
            e.priority = priority;

            graphEventList.Add(e);
        }

        internal bool ContainsGraphEvent(int instanceId, float eventTime, int eventId)
        {
            for (int i = 0, count = graphEventList.Count; i < count; ++i)
            {
                var e = graphEventList[i];
                // Compares the event time by exact float equality.
                if (e.instanceId == instanceId && e.eventId == eventId && e.eventTime == eventTime)
                {
                    return true;
                }
            }
            return false;
        }

        protected virtual void Optimize()
        {
            if (hasOptimized)
            {
                return;
            }

            // The cache and the flag are set before the groups optimize, so Groups already returns
            // the cache inside the loop.
            groupsCache = GetGroups();
            hasOptimized = true;

            var groups = Groups;
            for (int i = 0; i < groups.Length; ++i)
            {
                groups[i].Optimize();
            }

            CollectGraphList();
        }

        protected virtual void Bake()
        {
            var groups = Groups;
            for (int i = 0; i < groups.Length; ++i)
            {
                groups[i].Bake();
            }
        }

        private void DoPlay()
        {
            playbackTime = 0;
            nextFrameTime = 0;

            // Without optimization, as outside play mode, graphs are collected again on every
            // play, and the tree is baked after the groups and graphs have played.
            if(!hasOptimized)
            {
                CollectGraphList();
            }

            var groups = Groups;
            for (int i = 0; i < groups.Length; ++i)
            {
                groups[i].Play();
            }

            // Graphs are played in rising fire time order, after their groups.
            for (int i = 0; i < positiveGraphList.Count; ++i)
            {
                positiveGraphList[i].Play();
            }

            if (!hasOptimized)
            {
                Bake();
            }
            hasBeenPlayed = true;
        }

        protected virtual void OnFinished()
        {
            // Destroy removes the game object and Disable deactivates it; any other stop method
            // leaves the object alone.
            if(stopMethod == DirectorStopMethod.Destroy)
            {
                UObjectHelper.Destroy(this.gameObject);
            }
            else if (stopMethod == DirectorStopMethod.Disable)
            {
                UObjectHelper.SetActive(this.gameObject, false);
            }
        }

        private void CollectGraphList()
        {
            var groups = Groups;
            positiveGraphList.Clear();
            negativeGraphList.Clear();
            for (int i = 0; i < groups.Length; ++i)
            {
                groups[i].GetGraphList(positiveGraphList);
            }

            // Both lists start with the same graphs and differ only in their sort order.
            negativeGraphList.AddRange(positiveGraphList);

            positiveGraphList.Sort(delegate (DirectorGraph g1, DirectorGraph g2)
            {
                return CoreUtility.CompareTo(g1.Firetime, g2.Firetime, Mathf.Epsilon);
            });

            negativeGraphList.Sort(delegate (DirectorGraph g1, DirectorGraph g2)
            {
                return CoreUtility.CompareTo(g2.Firetime, g1.Firetime, Mathf.Epsilon, 1);
            });
        }

        private float GetDeltaTime(float newTime)
        {
            // The clamped target minus the current time. For example, with duration 3, time 1 and
            // newTime 5, the result is 2.
            return Mathf.Clamp(newTime, 0f, Duration) - PlaybackTime;
        }

        private DirectorGroup[] GetGroups()
        {
            var list = new List<DirectorGroup>();
            for (int i = 0; i < transform.childCount; ++i)
            {
                var t = transform.GetChild(i);
                // Only direct children are scanned, in hierarchy order, and children without a
                // DirectorGroup are skipped.
                var dg = t.GetComponent<DirectorGroup>();
                if (dg == null)
                {
                    continue;
                }
                list.Add(dg);
            }
            return list.ToArray();
        }

        private static int SortByForward(GraphEventData e1, GraphEventData e2)
        {
            if (e1.eventTime == e2.eventTime)
            {
                return e2.priority.CompareTo(e1.priority);
            }
            return e1.eventTime.CompareTo(e2.eventTime);
        }

        private static int SortByBackward(GraphEventData e1, GraphEventData e2)
        {
            if (e1.eventTime == e2.eventTime)
            {
                return e2.priority.CompareTo(e1.priority);
            }
            // Same tie rule as the forward order; only the time order is reversed.
            return e2.eventTime.CompareTo(e1.eventTime);
        }

        private void Awake()
        {
            Initialize();
        }

        private void Start()
        {
            if (autoPlay)
            {
                Play();
            }
        }

        private void Update()
        {
            if (updateMethod == DirectorUpdateMethod.Update && state == DirectorState.Playing)
            {
                // Skips a frame that has already been ticked, such as the frame in which Start
                // called Play.
                if (Time.frameCount == frameCount)
                {
                    return;
                }
                // scaleTime chooses between scaled and unscaled frame time, so the timescale can
                // be ignored.
                Tick((scaleTime ? Time.deltaTime : Time.unscaledDeltaTime));
            }
        }

        private void LateUpdate()
        {
            if (updateMethod == DirectorUpdateMethod.LateUpdate && state == DirectorState.Playing)
            {
                if (Time.frameCount == frameCount)
                {
                    return;
                }
                Tick((scaleTime ? Time.deltaTime : Time.unscaledDeltaTime));
            }
        }

        private void OnEnable()
        {
            // Unity calls Awake, OnEnable and then Start, so on the first enable this can start
            // playback before Start does. Start's Play then finds the player not Inactive and does
            // nothing, and a paused player stays paused.
            if (deactiveMethod != DirectorDeactiveMethod.Nothing)
            {
                if (!IsPlaying)
                {
                    Play();
                }
            }

            // Restart also rewinds to 0 for the next tick, which matters when the player was
            // already playing.
            if(deactiveMethod == DirectorDeactiveMethod.Restart)
            {
                Goto(0);
            }
        }

        private void OnDisable()
        {
            if (deactiveMethod == DirectorDeactiveMethod.Stop)
            {
                // Stopping here raises Finished and runs OnFinished, as any stop outside preview
                // does.
                Stop();
            }
        }

        private void OnDestroy()
        {
            // Shutdown stops a run that is still active before shutting down the groups.
            Shutdown();
        }
    }
}

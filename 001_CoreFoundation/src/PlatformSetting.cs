/*
 * Holds per-platform startup settings and applies them. Initialize pushes log level, shader LOD
 * and the default UI texture to the engine, creates the asset loader from a class name, builds the
 * argument dictionary, and maps and initializes the app setup objects. Update reapplies log level,
 * load concurrency and frame rate on each call, and it uses the lockFrame that Initialize creates,
 * so Initialize must get past loader creation before Update runs. The nested LockFrame waits out
 * the rest of each frame to hold a target rate. An agent setting, when set, supplies the platform
 * name in place of this one.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using CoreFoundation.Helpers;
using CoreFoundation.Assets;

namespace CoreFoundation
{
    [System.Serializable]
    public class PlatformSetting
    {
        /// <summary>
        /// 平台名称
        /// </summary>
        public string PlatformName
        {
            // Reads the agent's stored field directly, so the agent's own agent is not followed
            // and its name is only defaulted if the agent's own Initialize ran.
            get { return agent != null ? agent.platformName : platformName; }
        }

        /// <summary>
        /// 是否已重写默认设置
        /// </summary>
        public bool Overridden { get { return overridden; } }

        /// <summary>
        /// App 实例列表
        /// </summary>
        public List<IAppSetup> AppSetupList { get { return setupList; } }

        /// <summary>
        /// The debug level
        /// </summary>
        public Log.LogType DebugLevel { get { return debugLevel; } set { debugLevel = value; } }

        /// <summary>
        /// 通过参数名字获取应用程序参数
        /// </summary>
        public string GetAppArg(string key)
        {
            // appArgsMap stays null until Initialize gets past loader creation, so reading
            // arguments earlier logs an exception and returns an empty string.
            if (appArgsMap == null)
            {
                Log.Exception(new System.NullReferenceException("Please initialize, and then use the application arguments."));
                return string.Empty;
            }

            string val = string.Empty;
            // A missing key leaves val as null, because TryGetValue assigns the default on
            // failure.
            appArgsMap.TryGetValue(key, out val);
            return val;
        }

        /// <summary>
        /// 设置APP启动参数
        /// </summary>
        internal void SetAppArg(string key, string val)
        {
            if (!appArgsMap.ContainsKey(key))
            {
                appArgsMap.Add(key, val);
            }
            else
            {
                appArgsMap[key] = val;
            }
        }

        [SerializeField][HideInInspector]
        private bool overridden = false;

        [SerializeField]
        private string platformName = string.Empty;

        [SerializeField]
        private int globalMaximumLOD = 300;

        [Tooltip("The number of concurrent for load asset")]
        [Range(-1, 50)][SerializeField]
        private int loadConcurrency = 25;

        [SerializeField]
        private Texture uIDefaulteTexture = null;
        
        [SerializeField]
        private string loaderClass = string.Empty;

        [SerializeField]
        private Log.LogType debugLevel = Log.LogType.Error;
        
        /// <summary>
        /// Zero or less leaves the frame rate uncapped and skips frame locking.
        /// </summary>
        [SerializeField]
        internal int frameRate = 0;
        
        [SerializeField]
        private List<string> argsKey = new List<string>();
        
        [SerializeField]
        private List<string> argsVal = new List<string>();
        
        [SerializeField][HideInInspector]
        [MapType(true, typeof(IAppSetup))]
        private List<ObjectMapper> appSetupList = new List<ObjectMapper>();

        private PlatformSetting agent = null;

        private Dictionary<string, string> appArgsMap = null;

        private List<IAppSetup> setupList = null;

        /// <summary>
        /// 初始化
        /// </summary>
        internal AssetLoader Initialize()
        {
            Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.High;

            // 日志初始化
            Log.LogLevel = (int)debugLevel;

            // 全局Shader LOD
            Shader.globalMaximumLOD = globalMaximumLOD;

            // UI默认材质
            if (uIDefaulteTexture != null)
            {
                Canvas.GetDefaultCanvasMaterial().mainTexture = uIDefaulteTexture;
            }

            // Loader反射创建
            var type = ReflectHelper.GetType(loaderClass);
            // If the type is missing or is not an AssetLoader, the method stops here, before the
            // frame lock, the argument map and the setup list exist.
            var loaderInst = ReflectHelper.Create(type) as AssetLoader;
            if (loaderInst == null)
            {
                Log.Exception(new System.Exception("Loader class is not exist or incorrect."));
                return null;
            }

            // 锁帧初始化
            lockFrame = new LockFrame();
            lockFrame.Initialize();

            // 启动APP参数转字典
            appArgsMap = CoreUtility.MakeDictionary(argsKey, argsVal);

            // 平台处理
            if (agent == null && string.IsNullOrEmpty(platformName))
            {
                // With no agent and no configured name, the name comes from the running platform;
                // e.g. RuntimePlatform.Android becomes android.
                platformName = Application.platform.ToString().ToLower();
            }

            // 安装App程序实例
            setupList = new List<IAppSetup>();
            for (int i = 0; i < appSetupList.Count; i++)
            {
                ObjectMapper mapper = appSetupList[i];
                
                // Setups are mapped with no GameObject, so component classes fail here and are
                // skipped; each successful setup runs init before it joins the list.
                if (!mapper.Map())
                    continue;
                
                if (mapper.Instance == null)
                {
                    Log.Warning("App setup mapper instance failed: " + mapper.ClassName);
                    continue;
                }

                var setup = mapper.Instance as IAppSetup;
                if (setup != null)
                {
                    setup.init();
                    setupList.Add(setup);
                }
            }

            return loaderInst;
        }

        private LockFrame lockFrame = null;

        /// <summary>
        /// Update
        /// </summary>
        internal void Update()
        {
            Log.LogLevel = (int)debugLevel;

            AssetManager.LoadConcurrency = int.MaxValue;
            if (loadConcurrency > 0)
            {
                AssetManager.LoadConcurrency = loadConcurrency;
            }

            if (frameRate > 0)
            {
                Application.targetFrameRate = frameRate;
                // Besides setting the engine's target rate, the frame is held here by waiting out
                // the remaining time.
                lockFrame.Update((float)frameRate);
            }
            else
            {
                Application.targetFrameRate = -1;
            }
        }

        internal void SetAgent(PlatformSetting agent)
        {
            this.agent = agent;
        }

        /// <summary>
        /// 锁帧实现
        /// </summary>
        private class LockFrame
        {
            /// <summary>
            /// Fraction of the average frame delay to wait when frames already run slower than the
            /// target.
            /// </summary>
            public float reduceCpuPercentage = 0.1f;
            public int queueMaxCount = 20;
            public bool usingSleep = true;

            public void Initialize()
            {
                lastFrameTime = Time.realtimeSinceStartup;
            }

            public void Update(float lockFrameRate)
            {
                float sum = 0.0f;

                for (int i = 0; i < frameDelays.Count; i++)
                {
                    sum += frameDelays[i];
                }

                float frameAverage = 0.0f;
                if (frameDelays.Count != 0)
                {
                    frameAverage = sum / (float)frameDelays.Count;
                }

                // An average above 0.1 s clears the history and is treated as 0.1 s.
                if (frameAverage > 0.1F)
                {
                    frameDelays.Clear();
                    frameAverage = 0.1F;
                }
                else if (frameAverage < 0.0f)
                {
                    frameAverage = 0.0f;
                }

                // Rates under 10 are treated as 10; e.g. at 30 fps the target is 0.0333 s, so an
                // average of 0.02 s gives a wait of 0.0133 s, and an average of 0.05 s, being over
                // target, gives 0.05 × 0.1 = 0.005 s.
                float calcFrameDelaySec = 1.0f / Mathf.Max(lockFrameRate, 10);

                float sleepSec = calcFrameDelaySec - frameAverage;
                if (sleepSec < 0.0f)
                {
                    sleepSec = frameAverage * reduceCpuPercentage;
                }

                // Measured before waiting, so it is the time from the end of the previous Update
                // to now and excludes this frame's wait.
                float lastFrameDelay = Time.realtimeSinceStartup - lastFrameTime;

                float start = Time.realtimeSinceStartup;
                // Busy-waits on real time; Thread.Sleep(0) only yields the rest of the time slice
                // to other ready threads.
                while (true)
                {
                    float cur = Time.realtimeSinceStartup - start;
                    if (cur >= sleepSec)
                    {
                        break;
                    }

                    if (usingSleep)
                    {
                        Thread.Sleep(0);
                    }
                }

                // Trims to queueMaxCount - 1 entries before adding, so the list never exceeds
                // queueMaxCount entries.
                while (frameDelays.Count >= queueMaxCount)
                {
                    frameDelays.RemoveAt(0);
                }

                frameDelays.Add(lastFrameDelay);
                // Taken after the wait so the next measured delay excludes it.
                lastFrameTime = Time.realtimeSinceStartup;
            }

            private float lastFrameTime = 0.0f;

            private List<float> frameDelays = new List<float>();
        }
    }
}

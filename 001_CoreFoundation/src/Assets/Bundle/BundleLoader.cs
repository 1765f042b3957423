/*
 * Loads Unity AssetBundles and their assets, mapping each asset path through a BundleDatabase to
 * its bundle and keeping one BundleProxy per bundle id. Prepare reads the in-package list and the
 * local version. Initialize then builds the database, loads the basic and preload bundles and
 * starts the background downloader. Asynchronous requests wait in standbyList until Update starts
 * them as LoadBundleAsyncImpl coroutines, within AssetManager.LoadConcurrency; these can fall back
 * to a resumable remote download guarded by static failure state. Synchronous loads interrupt any
 * pending request for the same bundle and load it at once, and every loaded bundle and asset is
 * reported to a shared unload strategy.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using CoreFoundation.Helpers;
using AsyncOperation = UnityEngine.AsyncOperation;

namespace CoreFoundation.Assets.Bundle
{
    /// <summary>
    /// Implements the AssetLoader hooks for bundle-based assets. All per-bundle state lives in
    /// BundleProxy objects, and the nested BundleHandle tracks a bundle load in flight until
    /// OnBundleLoaded completes it and drops it.
    /// </summary>
    [DisplayName("Bundle Loader")]
    public class BundleLoader : AssetLoader
    {
        #region Fields

        /// <summary>
        /// 当前加载的bundle名称哈希
        /// </summary>
        public static event System.Action<int> LoadBundleEvent;
        /// <summary>
        /// 当前加载的bundle
        /// </summary>
        public static event System.Action<string> LoadBundleProEvent;
        /// <summary>
        /// 加载Bundle失败
        /// </summary>
        public static event System.Action<string, BundleDownLoadError> DownLoadBundleFailEvent;

        /// <summary>
        /// Created and initialized at the end of Initialize. Elsewhere this class reaches the
        /// background downloader only through BundleBGDownLoad's static members, such as IsOpen,
        /// isLoad, RemoteUrl and LoadBundleByMain.
        /// </summary>
        private BundleBGDownLoad bundleBGDownLoad;

        /// <summary>
        /// Root of the update cache folder, set by Initialize to the Updater folder under
        /// Application.temporaryCachePath. It is static, so TempPath builds paths under the folder
        /// of the most recently initialized loader, and it has no real root before Initialize runs.
        /// </summary>
        private static string tempPath = string.Empty;
        /// <summary>
        /// One limit shared by two counters. bundleLoadFailCount in LoadBundleAsyncImpl gives up on
        /// a bundle after three attempts without an AssetBundle. The static failCount makes remote
        /// downloads stop and raise DownLoadBundleFailEvent once it reaches three.
        /// </summary>
        private const int maxFail = 3;                  //最大失败下载数
        /// <summary>
        /// Remote download failures, counted across all bundles and all loader instances because
        /// the field is static. Each failed request adds one and an exception adds maxFail at once.
        /// It returns to zero when a download loop ends with a complete file, or when
        /// RetryDownLoadAssets is called.
        /// </summary>
        private static int failCount = 0;               //下载失败次数
        /// <summary>
        /// Set when DownLoadBundleFailEvent has been raised. While it stays true, every
        /// LoadBundleAsyncImpl waits at the start of each attempt and no second event is raised.
        /// Only RetryDownLoadAssets clears it.
        /// </summary>
        private static bool sendFailEvent = false;       //是否发送过下载失败事件

        /// <summary>
        /// Created in Initialize and passed to every BundleProxy. It is told about each loaded
        /// bundle and asset, and it decides what UnloadImpl, RefreshAsyncImpl and Shutdown release.
        /// </summary>
        private BundleUnloadStrategy strategy = null;
        private string builtinUrl = string.Empty;
        private string builtinPath = string.Empty;
        /// <summary>
        /// Set once by InitDatabase, either to the builtin database or to the external one whose
        /// entries point at builtin or external files. Every asset-to-bundle lookup in this class
        /// reads it.
        /// </summary>
        private BundleDatabase database = null;
        /// <summary>
        /// Created and loaded by Prepare. InitDatabase reads External from it and
        /// GetBundleInfoAndCheck reads PackageMask.
        /// </summary>
        private BundleVersion version = null;

        /// <summary>
        /// Ids of bundles that have a proxy but whose load has not started, in request order.
        /// RequestLoadBundle appends to it, and Update removes an entry once that bundle's
        /// dependencies are complete and a loading slot is free.
        /// </summary>
        private List<int> standbyList = new List<int>();
        /// <summary>
        /// Ids of bundles with a running LoadBundleAsyncImpl; Update compares its size with
        /// AssetManager.LoadConcurrency. An entry leaves when its coroutine finishes, or earlier
        /// when a synchronous load or RequestUnloadBundle interrupts the bundle.
        /// </summary>
        private List<int> loadingList = new List<int>();
        /// <summary>
        /// One proxy per bundle id. An entry is added as soon as a bundle is requested, before it
        /// has loaded. It is removed by RequestUnloadBundle or by a failed synchronous load, but
        /// not by a failed asynchronous one.
        /// </summary>
        private Dictionary<int, BundleProxy> bundleProxyDict = new Dictionary<int, BundleProxy>();

        /// <summary>
        /// Lets only one coroutine of this loader run the remote download fallback at a time. Other
        /// coroutines that need a download wait one frame at a time until the flag is cleared after
        /// the download loop exits.
        /// </summary>
        private bool downLoading = false;
        /// <summary>
        /// 包内bundle文件列表
        /// </summary>
        private static List<int> hasBundleList = new List<int>();
        private bool hasBundle = false;
        #endregion

        #region Public Methods

        public BundleVersion Version
        {
            get { return this.version; }
        }

        public BundleDatabase Database
        {
            get { return this.database; }
        }

        /// <summary>
        /// Must finish before Initialize, because InitDatabase reads version.External and
        /// GetBundleInfoAndCheck reads version.PackageMask. The iterator from BundleVersion.Load is
        /// drained here and each of its values is yielded unchanged, so the caller's coroutine
        /// runner sees the same waits it would see if it ran that iterator itself.
        /// </summary>
        public override IEnumerator Prepare()
        {
            ReadHasBundleList();
            this.version = new BundleVersion();
            var iter = this.version.Load("version.txt");
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }
            Log.InfoFormat("<color=#7FFFD4>[Bundle]</color> Local Version: {0} / {1} / {2}", this.version.Version, this.version.PackageMask, this.version.External ? "External" : "Builtin");
        }

        public void ReadHasBundleList()
        {
            var hasBundleListText = Resources.Load<TextAsset>("hasBundleList");
            // A missing resource leaves the list as it was. If no earlier call filled it,
            // HasBundleInPackage then answers false for every bundle.
            if (hasBundleListText)
            {
                var bundles = hasBundleListText.text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < bundles.Length; i++)
                {
                    var hashStr = bundles[i];
                    hasBundleList.Add(int.Parse(hashStr));
                }
            }
        }

        /// <summary>
        /// Runs the startup steps in a fixed order. The unload strategy must exist before any proxy
        /// is made, the database must exist before InitBasics reads database.Basics, and the basic
        /// bundles load before the preloads. A failure to create the cache folder is only logged,
        /// and startup continues without it.
        /// </summary>
        public override IEnumerator Initialize()
        {
            Log.Error("PWTest:BundleLoader:Initialize");
            tempPath = IOHelper.Combine(Application.temporaryCachePath, "Updater");
            try
            {
                IOHelper.CreateDirectory(tempPath);
            }
            catch (System.Exception e)
            {
                Log.Error(e.Message);
            }

            // Loader is set right after the strategy is created, before the first bundle is
            // requested.
            this.strategy = new AutoUnloadStrategy();
            this.strategy.Loader = this;
            Log.Error("PWTest:BundleLoader:Initialize:InitDatabase");
            // Each step is drained in place, and its values, including any CoroutineState.Failed,
            // are yielded upward unchanged. Initialize does not inspect them, so stopping on
            // failure is left to whatever runs this coroutine.
            var iter = this.InitDatabase();
            while (iter.MoveNext()) yield return iter.Current;
            Log.Error("PWTest:BundleLoader:Initialize:InitBasics");
            iter = this.InitBasics();
            while (iter.MoveNext()) yield return iter.Current;
            Log.Error("PWTest:BundleLoader:Initialize:InitPreloads");
            iter = this.InitPreloads();
            while (iter.MoveNext()) yield return iter.Current;
            Log.Error("PWTest:BundleLoader:Initialize:BundleBGDownLoad");
            // The background downloader is set up only after the basic and preload bundles have
            // loaded.
            bundleBGDownLoad = new BundleBGDownLoad();
            iter = bundleBGDownLoad.Initialize();
            while (iter.MoveNext()) yield return iter.Current;

        }

        /// <summary>
        /// Starts queued bundle loads each frame. A bundle stays queued while its handle reports
        /// unfinished dependencies. The scan stops as soon as loadingList reaches
        /// AssetManager.LoadConcurrency, so later entries wait for a free slot.
        /// </summary>
        public override void Update()
        {
            base.Update();

            for (int i = 0; i < this.standbyList.Count; ++i)
            {
                if (this.loadingList.Count >= AssetManager.LoadConcurrency)
                {
                    break;
                }

                int bundleId = this.standbyList[i];
                BundleProxy bundle = this.bundleProxyDict[bundleId];
                BundleHandle handle = bundle.Handle;
                // Every queued id has a handle here, because RequestLoadBundle queues an id only
                // when it creates a proxy with a new handle.
                if (!handle.DependencyHasCompleted)
                {
                    continue;
                }

                // RemoveAt(i--) steps the index back, so the element that shifts into slot i is
                // still visited. Example: standbyList [A, B, C], a limit of 2, and only B blocked.
                // A is removed at i=0, B is skipped at i=0, and C is removed at i=1, leaving
                // loadingList [A, C] and standbyList [B].
                this.standbyList.RemoveAt(i--);
                this.loadingList.Add(bundleId);

                // The coroutine is attached to the bundle's handle, so the handle does not count
                // as finished while the load is still running.
                var asyncBundleLoading = this.StartCoroutine(this.LoadBundleAsyncImpl, bundle);
                handle.Depend(asyncBundleLoading);
            }
            // Recomputed every frame. It tells the background downloader whether this loader has
            // any bundle load in flight.
            if (loadingList.Count > 0)
            {
                BundleBGDownLoad.LoadBundleByMain = true;
            }
            else
            {
                BundleBGDownLoad.LoadBundleByMain = false;
            }
        }

        /// <summary>
        /// Builds a debug string with the number of loads in flight, the downLoading flag, and the
        /// name of each loading bundle from bundleProxyDict, each name followed by a newline.
        /// </summary>
        public string getLoadingInfo()
        {
            string str = "LoadingInfo : count:" + loadingList.Count + "\ndownLoading:" + downLoading;
            if (loadingList.Count > 0)
            {
                for (int i = 0; i < loadingList.Count; i++)
                {
                    str = str + bundleProxyDict[loadingList[i]].Info.Name + "\n";
                }
            }
            return str;
        }

        /// <summary>
        /// The strategy unloads everything before the queues and the proxy table are cleared. The
        /// static state (hasBundleList, failCount, sendFailEvent and tempPath) is kept across
        /// shutdowns.
        /// </summary>
        public override void Shutdown()
        {
            this.strategy.UnloadAll();
            this.loadingList.Clear();
            this.standbyList.Clear();
            this.bundleProxyDict.Clear();
            base.Shutdown();
        }

        /// <summary>
        /// Only the standby queue is cleared, and loads already in loadingList keep running.
        /// Proxies of the dropped requests stay in bundleProxyDict, so a later RequestLoadBundle
        /// for one of those ids returns the existing proxy instead of queuing it again.
        /// </summary>
        public override void ReStart()
        {
            this.standbyList.Clear();
            base.ReStart();
        }

        /// <summary>
        /// 同步方法加载场景
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override bool LoadScene(string name)
        {
            // Base Load goes through LoadImpl, which loads the scene bundle and its dependency
            // bundles synchronously. LoadAsset returns null for a streamed-scene bundle, and no
            // error is logged because IsScene is true. The scene is then loaded additively under
            // the name from IOHelper.GetFileNameWithoutExt. The result says whether SceneManager
            // reports a valid scene by that name right after the call.
            Load(name);
            string sceneName = IOHelper.GetFileNameWithoutExt(name);
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            return UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName).IsValid();
        }

        /// <summary>
        /// 卸载场景
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override bool UnloadScene(string name)
        {
            // The scene is unloaded only if SceneManager has a valid scene of that name, and that
            // unload is started but not awaited. The asset reference is released through Unload
            // either way, and the result says whether the scene was found.
            string sceneName = IOHelper.GetFileNameWithoutExt(name);
            UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName);
            bool result = scene.IsValid();
            if (result)
            {
                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(sceneName);
            }

            this.Unload(name);
            return result;
        }

        /// <summary>
        /// True as soon as a proxy exists. That includes bundles that are still queued or loading
        /// and bundles whose asynchronous load ended without an AssetBundle, not only loaded ones.
        /// </summary>
        public bool isLoad(int id)
        {
            BundleProxy proxy = null;
            if (this.bundleProxyDict.TryGetValue(id, out proxy))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the shared failure state. A coroutine held at the failure limit in a download
        /// loop then sends a new request on its next step, and any LoadBundleAsyncImpl waiting on
        /// sendFailEvent goes on with its attempt.
        /// </summary>
        public static void RetryDownLoadAssets()
        {
            BundleLoader.sendFailEvent = false;
            BundleLoader.failCount = 0;
        }

        /// <summary>
        /// Normalizes the path with IOHelper.AdjustPath and places it under the static tempPath, so
        /// it relies on Initialize having run.
        /// </summary>
        public static string TempPath(string assetPath)
        {
            assetPath = IOHelper.AdjustPath(assetPath);
            return IOHelper.Combine(tempPath, assetPath);
        }

        /// <summary>
        /// Keys are IOHelper.PathHashCode of BundleInfo.Name before .bundle is appended, which is
        /// how LoadBundleAsyncImpl builds them. The lookup is a linear scan of the list.
        /// </summary>
        public static bool HasBundleInPackage(int bundleNameHash)
        {
            if (hasBundleList.Contains(bundleNameHash))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Synchronous asset load. It resolves the bundle and checks the package mask, then loads
        /// that bundle and all dependency bundles at once through LoadDependencies, then reads the
        /// asset from the proxy. A streamed-scene bundle gives null without an error log. When a
        /// bundle processor is set, its return value replaces the asset.
        /// </summary>
        protected override UnityEngine.Object LoadImpl(string name, Type type)
        {
            BundleInfo bundleInfo = this.GetBundleInfoAndCheck(name);
            if (bundleInfo == null)
            {
                return null;
            }

            AssetInfo assetInfo = this.database.GetAssetInfoByAssetPath(name);
            if (assetInfo == null)
            {
                Log.ErrorFormat("Failed to find asset information: {0}", name);
                return null;
            }

            if (!this.LoadDependencies(assetInfo))
            {
                return null;
            }

            // The proxy normally exists here because LoadDependencies has just created or found
            // it, so a miss is logged as an error.
            BundleProxy proxy = null;
            if (!this.bundleProxyDict.TryGetValue(bundleInfo.Id, out proxy))
            {
                Log.ErrorFormat("Failed to find bundle proxy: {0}", bundleInfo.Name);
                return null;
            }

            UnityEngine.Object asset = proxy.LoadAsset(assetInfo, type);
            if (asset == null)
            {
                if (!proxy.IsScene)
                {
                    Log.Error("Failed to load asset from bundle: " + assetInfo.AssetPathInBundle);
                }
            }
            else
            {
                // The processor runs only on a non-null asset, and the object it returns is what
                // the caller gets.
                if (bundleInfo.Processor != null)
                {
                    asset = bundleInfo.Processor.ProcessAsset(assetInfo.AssetPath, asset);
                }
            }

            return asset;
        }

        /// <summary>
        /// Asynchronous asset load. Each early failure first yields null, so the handle is not
        /// completed in the same step the coroutine starts. It then completes the handle with no
        /// asset and yields CoroutineState.Failed. The main bundle and the dependency bundles are
        /// requested and awaited through LoadDependenciesAsync before the asset is read from the
        /// proxy.
        /// </summary>
        protected override IEnumerator LoadAsyncImpl(AssetHandle context)
        {
            BundleInfo bundleInfo = this.GetBundleInfoAndCheck(context.Name);
            if (bundleInfo == null)
            {
                yield return null;
                context.Complete();
                yield return CoroutineState.Failed;
            }

            AssetInfo assetInfo = this.database.GetAssetInfoByAssetPath(context.Name);
            if (assetInfo == null)
            {
                yield return null;
                Log.ErrorFormat("Failed to find asset information: {0}", context.Name);
                context.Complete();
                yield return CoroutineState.Failed;
            }

            // Counts the values passed up from nested iterators. If it stays zero, for example
            // when every bundle is already loaded and the proxy holds a scene bundle, one null is
            // yielded before completion, so callers still see at least one step.
            int yieldCount = 0;
            var iter = this.LoadDependenciesAsync(context, assetInfo);
            while (iter.MoveNext())
            {
                yieldCount++;
                yield return iter.Current;
            }

            BundleProxy bundleProxy = null;
            if (!this.bundleProxyDict.TryGetValue(bundleInfo.Id, out bundleProxy))
            {
                yield return null;
                Log.ErrorFormat("Failed to find bundle proxy: {0}", bundleInfo.Name);
                context.Complete();
                yield return CoroutineState.Failed;
            }

            UnityEngine.Object asset = null;
            // context.Type is a Type, so this selects the overload that yields the
            // AssetBundleRequest first and the loaded asset last.
            iter = bundleProxy.LoadAssetAsync(assetInfo, context.Type);
            while (iter.MoveNext())
            {
                // An AssetBundleRequest is not a UnityEngine.Object, so the cast gives null and
                // the request is yielded on as a wait. The final value is the asset itself, which
                // is kept rather than passed up. A null final value is yielded like any wait and
                // leaves asset null.
                asset = iter.Current as UnityEngine.Object;
                if (asset != null)
                {
                    break;
                }
                yieldCount++;
                yield return iter.Current;
            }
            if (asset == null)
            {
                if (!bundleProxy.IsScene)
                {
                    Log.Error("Failed to load asset from bundle: " + assetInfo.AssetPathInBundle);
                }
            }
            else
            {
                if (bundleInfo.Processor != null)
                {
                    asset = bundleInfo.Processor.ProcessAsset(assetInfo.AssetPath, asset);
                }
            }

            if (yieldCount == 0)
            {
                yield return null;
            }
            // Completes the handle with the processed asset, or with null when the read failed or
            // the bundle holds scenes.
            context.Complete(asset);
        }

        /// <summary>
        /// Maps the name to its asset id and owning bundle, and lets the strategy decide when the
        /// bundle itself goes. Names missing from the database are ignored without a log.
        /// </summary>
        protected override void UnloadImpl(string name)
        {
            int assetId = AssetManager.AssetId(name);
            BundleInfo bundleInfo = this.database.GetBundleInfoByAssetId(assetId);
            if (bundleInfo == null)
            {
                return;
            }

            this.strategy.UnloadAsset(bundleInfo.Id, assetId);
        }

        /// <summary>
        /// If the scene's bundle has no proxy yet, the scene path is first loaded as an asset, so
        /// LoadAsyncImpl requests the bundle, and the table is read again afterwards. An existing
        /// proxy is used as found, whether or not its bundle has finished loading. A name unknown
        /// to the database ends in failure because bundle stays null.
        /// </summary>
        protected override IEnumerator LoadSceneAsyncImpl(AssetSceneHandle context)
        {
            BundleProxy bundle = null;
            int id = AssetManager.AssetId(context.Name);
            var bundleInfo = this.database.GetBundleInfoByAssetId(id);
            if (bundleInfo != null && !this.bundleProxyDict.TryGetValue(bundleInfo.Id, out bundle))
            {
                yield return LoadAsync(context.Name, null);
                this.bundleProxyDict.TryGetValue(bundleInfo.Id, out bundle);
            }

            if (bundle == null)
            {
                Log.ErrorFormat("Failed to load scene bundle: {0}", context.Name);
                context.Complete();
                yield return CoroutineState.Failed;
            }

            string sceneName = IOHelper.GetFileNameWithoutExt(context.Name);
            AsyncOperation operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            // Attaching the operation lets the handle follow the scene load until it finishes.
            context.Depend(new AsyncOperationHandle(operation));
            yield return operation;
            context.Complete();
        }

        /// <summary>
        /// The scene unload is awaited before Unload releases the asset reference, so any bundle
        /// release the strategy makes comes after the scene is gone. A missing scene costs one
        /// frame, and Unload runs in both cases.
        /// </summary>
        protected override IEnumerator UnloadSceneAsyncImpl(AssetSceneHandle context)
        {
            string sceneName = IOHelper.GetFileNameWithoutExt(context.Name);
            UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName);
            if (scene.IsValid())
            {
                AsyncOperation operation = UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(sceneName);
                context.Depend(new AsyncOperationHandle(operation));
                yield return operation;
            }
            else
            {
                yield return null;
            }

            this.Unload(context.Name);
            context.Complete();
        }

        /// <summary>
        /// Runs the base refresh and then UnloadUnused. In deep mode the pair repeats while a pass
        /// still changes the proxy count: counts going from 10 to 7 to 5 and then staying at 5 stop
        /// after the third pass. The log shows the elapsed milliseconds with the format "#.##", so
        /// 12.345 prints as 12.35, followed by the proxy count after and before the refresh.
        /// </summary>
        protected override IEnumerator RefreshAsyncImpl(YieldHandle handle, bool deepMode)
        {
            float beginTime = Time.realtimeSinceStartup;
            int lastCount = this.bundleProxyDict.Count;

            if (deepMode)
            {
                while (true)
                {
                    // The count is taken before each pass and compared after it.
                    int current = this.bundleProxyDict.Count;
                    var iter = base.RefreshAsyncImpl(handle, deepMode);
                    while (iter.MoveNext()) yield return iter.Current;
                    this.strategy.UnloadUnused();
                    if (current == this.bundleProxyDict.Count)
                    {
                        break;
                    }
                }
            }
            else
            {
                var iter = base.RefreshAsyncImpl(handle, deepMode);
                while (iter.MoveNext()) yield return iter.Current;
                this.strategy.UnloadUnused();
            }

            float usedTime = Time.realtimeSinceStartup - beginTime;
            string valueFormatStr = "<color=#FFA500>{0}</color>";
            Log.InfoFormat("<color=#7FFFD4>[GCAsset]:</color> Mode={0} Time={1}ms Count={2}/{3}",
                string.Format(valueFormatStr, (deepMode ? "Deep" : "Normal")),
                string.Format(valueFormatStr, (usedTime * 1000f).ToString("#.##")),
                string.Format(valueFormatStr, this.bundleProxyDict.Count),
                string.Format(valueFormatStr, lastCount)
                );
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads the builtin database from database.bundle by URL, prepares and initializes it, and
        /// releases the bundle file. Without an external version, every entry points at builtin
        /// files. With one, the external database is loaded the same way and becomes the active
        /// database. Each of its entries points at external files when the builtin copy is missing
        /// or has a different version, and at builtin files otherwise.
        /// </summary>
        private IEnumerator InitDatabase()
        {
            string builtinDatabaseUrl = IOHelper.BuiltinUrl("database.bundle");
            {
                WWW www = new WWW(builtinDatabaseUrl);
                yield return www;
                Log.Error("PWTest:BundleLoader:InitDatabase builtinDatabaseUrl : " + builtinDatabaseUrl);
                AssetBundle builtinDBBundle = www.assetBundle;
                // The WWW is disposed right after its AssetBundle is taken; the bundle itself
                // stays usable until Unload below.
                www.Dispose();
                if (builtinDBBundle == null)
                {
                    Log.ErrorFormat("Failed to load database file: {0}", builtinDatabaseUrl);
                    yield return CoroutineState.Failed;
                }

                AssetBundleRequest builtinDBRequest = builtinDBBundle.LoadAssetAsync<BundleDatabase>("database");
                yield return builtinDBRequest;
                BundleDatabase builtinDatabase = builtinDBRequest.asset as BundleDatabase;
                if (builtinDatabase != null)
                {
                    builtinDatabase.Prepare();
                    builtinDatabase.Initialize();
                }
                // Unload(false) releases the bundle but keeps objects already loaded from it, so
                // the BundleDatabase asset stays usable after this line.
                builtinDBBundle.Unload(false);

                if (builtinDatabase == null)
                {
                    Log.ErrorFormat("Failed to load database: {0}", builtinDatabaseUrl);
                    yield return CoroutineState.Failed;
                }

                Log.Error("PWTest:BundleLoader:InitDatabase version.External : " + this.version.External);
                // With an external version, the builtin database is used only to compare bundle
                // versions against the external one.
                if (this.version.External)
                {
                    string externalDatabaseUrl = IOHelper.ExternalUrl("database.bundle");
                    www = new WWW(externalDatabaseUrl);
                    yield return www;
                    Log.Error("PWTest:BundleLoader:InitDatabase externalDatabaseUrl : " + externalDatabaseUrl);
                    AssetBundle externalDBBundle = www.assetBundle;
                    www.Dispose();
                    if (externalDBBundle == null)
                    {
                        Log.ErrorFormat("Failed to load database file: {0}", externalDatabaseUrl);
                        yield return CoroutineState.Failed;
                    }

                    AssetBundleRequest externalDBRequest = externalDBBundle.LoadAssetAsync<BundleDatabase>("database");
                    yield return externalDBRequest;
                    BundleDatabase externalDatabase = externalDBRequest.asset as BundleDatabase;
                    if (externalDatabase != null)
                    {
                        externalDatabase.Prepare();
                        externalDatabase.Initialize();
                    }
                    externalDBBundle.Unload(false);

                    if (externalDatabase == null)
                    {
                        Log.ErrorFormat("Failed to load database: {0}", externalDatabaseUrl);
                        yield return CoroutineState.Failed;
                    }

                    BundleInfo[] bundleInfos = externalDatabase.BundleInfos;

                    for (int i = 0; i < bundleInfos.Length; ++i)
                    {
                        BundleInfo bundleInfo = bundleInfos[i];
                        BundleInfo builtinBundleInfo = builtinDatabase.GetBundleInfoByBundleId(bundleInfo.Id);
                        // A bundle that has not changed since the build is read from the package.
                        // With external version 3 and builtin version 3 the builtin file is used;
                        // with builtin version 2, or no builtin entry at all, the external file is
                        // used. The external BundleInfo is updated in place in both cases.
                        if (builtinBundleInfo == null || builtinBundleInfo.Version != bundleInfo.Version)
                        {
                            string bundleName = bundleInfo.Name + ".bundle";
                            bundleInfo.AbsoluteUrl = IOHelper.ExternalUrl(bundleName);
                            bundleInfo.AbsolutePath = IOHelper.ExternalPath(bundleName);
                        }
                        else
                        {
                            // In this case the file name comes from the builtin entry.
                            string bundleName = builtinBundleInfo.Name + ".bundle";
                            bundleInfo.AbsoluteUrl = IOHelper.BuiltinUrl(bundleName);
                            bundleInfo.AbsolutePath = IOHelper.BuiltinPath(bundleName);
                        }
                    }

                    this.database = externalDatabase;
                }
                else
                {
                    // Builtin only: every entry is pointed at its file in the package.
                    BundleInfo[] bundleInfos = builtinDatabase.BundleInfos;
                    for (int i = 0; i < bundleInfos.Length; ++i)
                    {
                        BundleInfo bundleInfo = bundleInfos[i];
                        string bundleName = bundleInfo.Name + ".bundle";
                        bundleInfo.AbsoluteUrl = IOHelper.BuiltinUrl(bundleName);
                        bundleInfo.AbsolutePath = IOHelper.BuiltinPath(bundleName);
                    }

                    this.database = builtinDatabase;
                }
            }

            Log.InfoFormat("PWTest <color=#7FFFD4>[Bundle]</color> Total Count: {0}", this.database.BundleInfos.Length);
        }
        /// <summary>
        /// Static, synchronous counterpart of the builtin part of InitDatabase. It reads
        /// database.bundle from the builtin file path, prepares and initializes the asset, and
        /// releases the bundle while keeping the asset. It returns null when the file cannot be
        /// opened or holds no BundleDatabase. It ignores the external database, sets no entry
        /// locations and changes no loader state.
        /// </summary>
        public static BundleDatabase getBundleDatabase()
        {
            string builtinDatabasePath = IOHelper.BuiltinPath("database.bundle");
            AssetBundle builtinDBBundle = AssetBundle.LoadFromFile(builtinDatabasePath);
            if (builtinDBBundle == null)
            {
                Log.ErrorFormat("Failed to load database file: {0}", builtinDatabasePath);
                return null;
            }

            BundleDatabase builtinDatabase = builtinDBBundle.LoadAsset<BundleDatabase>("database");
            if (builtinDatabase != null)
            {
                builtinDatabase.Prepare();
                builtinDatabase.Initialize();
            }
            builtinDBBundle.Unload(false);
            return builtinDatabase;
        }
        /// <summary>
        /// 初始化基础依赖包
        /// </summary>
        /// <returns></returns>
        private IEnumerator InitBasics()
        {
            // Requests every basic bundle through RequestLoadBundle, which only queues it, so each
            // one makes progress only as Update moves it to loadingList. A proxy that already has
            // no handle is not waited on. Each distinct handle is collected once.
            List<BundleHandle> basicHandleList = new List<BundleHandle>();

            int[] basicIds = this.database.Basics;
            for (int i = 0; i < basicIds.Length; ++i)
            {
                // A basic id with no database entry is reported by yielding CoroutineState.Failed.
                BundleInfo bundleInfo = this.database.GetBundleInfoByBundleId(basicIds[i]);
                if (bundleInfo == null)
                {
                    Log.ErrorFormat("Cannot find this basic asset from the database: {0}", basicIds[i]);
                    yield return CoroutineState.Failed;
                }

                BundleProxy bundleProxy = this.RequestLoadBundle(bundleInfo);
                BundleHandle bundleHandle = bundleProxy.Handle;
                if (bundleHandle != null)
                {
                    if (!basicHandleList.Contains(bundleHandle))
                    {
                        basicHandleList.Add(bundleHandle);
                    }
                }
            }

            // Yielding each handle makes startup wait for it. Handles are waited on in request
            // order, while the loads themselves run concurrently as far as Update allows.
            for (int i = 0; i < basicHandleList.Count; ++i)
            {
                yield return basicHandleList[i];
            }

            // Result is false when the handle was completed without an AssetBundle, including when
            // the retry loop in LoadBundleAsyncImpl gave up; such a bundle is reported with
            // Failed.
            for (int i = 0; i < basicHandleList.Count; ++i)
            {
                BundleHandle bundleHandle = basicHandleList[i];
                if (!bundleHandle.Result)
                {
                    Log.ErrorFormat("Failed to load basic bundle: {0}", bundleHandle.Info.Name);
                    yield return CoroutineState.Failed;
                }
            }
            Log.InfoFormat("<color=#7FFFD4>[Bundle]</color> Basis Count: {0}", basicHandleList.Count);
        }

        /// <summary>
        /// 初始化预加载资源
        /// </summary>
        /// <returns></returns>
        private IEnumerator InitPreloads()
        {
            // Same scheme as InitBasics, applied to database.Preloads once the basic bundles have
            // finished. A handle shared by several entries is waited on only once.
            List<BundleHandle> preloadHandleList = new List<BundleHandle>();

            int[] preloadIds = this.database.Preloads;
            for (int i = 0; i < preloadIds.Length; ++i)
            {
                BundleInfo bundleInfo = this.database.GetBundleInfoByBundleId(preloadIds[i]);
                if (bundleInfo == null)
                {
                    Log.ErrorFormat("Cannot find this preload asset from the database: {0}", preloadIds[i]);
                    yield return CoroutineState.Failed;
                }

                BundleProxy bundleProxy = this.RequestLoadBundle(bundleInfo);
                BundleHandle bundleHandle = bundleProxy.Handle;
                if (bundleHandle != null)
                {
                    if (!preloadHandleList.Contains(bundleHandle))
                    {
                        preloadHandleList.Add(bundleHandle);
                    }
                }
            }

            for (int i = 0; i < preloadHandleList.Count; ++i)
            {
                yield return preloadHandleList[i];
            }

            for (int i = 0; i < preloadHandleList.Count; ++i)
            {
                BundleHandle bundleHandle = preloadHandleList[i];
                if (!bundleHandle.Result)
                {
                    Log.ErrorFormat("Failed to load preload bundle: {0}", bundleHandle.Info.Name);
                    yield return CoroutineState.Failed;
                }
            }
            Log.InfoFormat("<color=#7FFFD4>[Bundle]</color> Preload Count: {0}", preloadHandleList.Count);
        }

        /// <summary>
        /// Coroutine started by Update for one queued bundle. It picks the file location, then
        /// makes up to maxFail attempts with the bundle's load method until one gives an
        /// AssetBundle. At the end it removes the id from loadingList, runs the processor, and
        /// passes the result, possibly null, to OnBundleLoaded, which completes the handle.
        /// </summary>
        private IEnumerator LoadBundleAsyncImpl(BundleProxy bundle)
        {

            BundleHandle handle = bundle.Handle;
            AssetBundle assetBundle = null;
            BundleInfo bundleInfo = bundle.Info;

            // In the Windows editor, with the downloader's copy option on, each bundle file is
            // copied under the project's Temp/first folder before it loads, overwriting any
            // earlier copy. Load methods other than FromCache are logged, and a missing source
            // file is logged instead of copied.
            if (BundleBGDownLoad.IsCopyUsedBundle && Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (bundleInfo.LoadMethod != BundleLoadMethod.FromCache)
                {
                    Log.Error("LoadBundleAsyncImpl ==> bundleInfo.LoadMethod : " + bundleInfo.LoadMethod + " ==> " + bundleInfo.AbsoluteUrl);
                }
                string bundleFilename = bundleInfo.Name + ".bundle";
                string copyPath = IOHelper.Combine(Application.dataPath, "../Temp/first/" + bundleFilename);
                IOHelper.CreateDirectory(copyPath);
                if (System.IO.File.Exists(bundleInfo.AbsolutePath))
                {
                    System.IO.File.Copy(bundleInfo.AbsolutePath, copyPath, true);
                }
                else
                {
                    Log.Error("LoadBundleAsyncImpl ==> not found : " + bundleInfo.AbsolutePath);
                }
            }

            if (LoadBundleEvent != null)
            {
                // Raised once per load with the original name hash, before the first attempt and
                // whatever its outcome.
                LoadBundleEvent(bundleInfo.OriginalNameHash);
            }

            string bundleName = bundleInfo.Name + ".bundle";
            // Location override before loading. With the downloader open, a bundle listed as
            // shipped in the package keeps the location set by InitDatabase. Otherwise the
            // external copy is used when the downloader reports the bundle and the method is not
            // FromFile, or when an external file already exists. The shared BundleInfo is changed
            // in place, so later loads of the same bundle start from that location.
            if (BundleBGDownLoad.IsOpen && HasBundleInPackage(IOHelper.PathHashCode(bundleInfo.Name)))
            {
            }
            else if ((BundleBGDownLoad.IsOpen && BundleBGDownLoad.isLoad(IOHelper.PathHashCode(bundleInfo.Name)) && bundleInfo.LoadMethod != BundleLoadMethod.FromFile) || System.IO.File.Exists(IOHelper.ExternalPath(bundleName)))
            {
                bundleInfo.AbsoluteUrl = IOHelper.ExternalUrl(bundleName);
                bundleInfo.AbsolutePath = IOHelper.ExternalPath(bundleName);
            }
            // Holds the last WWW error for the logs. It is set only when the downloader is closed,
            // because with it open a failed WWW goes on to a remote download instead.
            string error = "";
            int bundleLoadFailCount = 0;
            // Retry loop for this bundle. Each attempt that ends without an AssetBundle adds one
            // to bundleLoadFailCount, so three misses end the loop with a null bundle, and the
            // first success breaks out at once.
            while (true)
            {
                if (bundleLoadFailCount >= maxFail)
                {
                    break;
                }
                // Once the download failure event has been raised, every new attempt waits here
                // until RetryDownLoadAssets clears the flag.
                while (sendFailEvent)
                {
                    yield return null;
                }
                while (!Caching.ready)
                {
                    yield return null;
                }
                switch (bundleInfo.LoadMethod)
                {
                    case BundleLoadMethod.Default:
                        {
                            // Default method: a plain WWW from AbsoluteUrl. With the downloader
                            // open, a WWW error switches to a remote download of the same file
                            // name.
                            WWW www = new WWW(bundleInfo.AbsoluteUrl);
                            WWWHandle wwwHandle = new WWWHandle(www);
                            // Attaching the WWW lets the bundle handle follow its progress. It is
                            // detached again once the request has ended, whether it succeeded or
                            // not.
                            handle.Depend(wwwHandle);
                            yield return www;
                            if (string.IsNullOrEmpty(www.error))
                            {
                                assetBundle = www.assetBundle;
                                handle.Undepend(wwwHandle);
                                www.Dispose();
                                www = null;
                            }
                            else
                            {
                                if (!BundleBGDownLoad.IsOpen)
                                    error = www.error;
                                handle.Undepend(wwwHandle);
                                www.Dispose();
                                www = null;
                                if (BundleBGDownLoad.IsOpen)
                                {
                                    // Waits until no other coroutine of this loader is downloading
                                    // and the cache is ready, then claims the download slot.
                                    // downLoading is cleared only after the download loop below
                                    // exits.
                                    while (downLoading)
                                    {
                                        yield return null;
                                    }
                                    while (!Caching.ready)
                                    {
                                        yield return null;
                                    }
                                    downLoading = true;
                                    BundleDownLoadError errCode = BundleDownLoadError.def;
                                    // The remote path puts the file name of AbsoluteUrl under
                                    // bundles/, so a URL ending in ui_main.bundle becomes
                                    // RemoteUrl("bundles/ui_main.bundle"). totalLength and
                                    // fileLength track the expected size and the bytes received so
                                    // far across resumed requests.
                                    string url = BundleBGDownLoad.RemoteUrl("bundles/" + IOHelper.GetFileName(bundleInfo.AbsoluteUrl));
                                    long totalLength = 0;
                                    long fileLength = 0;
                                    byte[] bytes = null;
                                    string destPath = IOHelper.ExternalPath(bundleName);
                                    IOHelper.CreateDirectory(destPath);
                                    // Any existing external file is deleted first, so the file
                                    // written below holds only data from this download.
                                    if (System.IO.File.Exists(destPath))
                                    {
                                        Log.Error("PWTest DownloadBundleFile delect destPath ==> \nurl : " + url + "\n ==> " + bundleInfo.AbsoluteUrl + "\n" + bundleName);
                                        System.IO.File.Delete(destPath);
                                    }
                                    // Download loop, which it leaves only by break after a
                                    // complete 200 or 206 response. Once failCount reaches
                                    // maxFail, it raises DownLoadBundleFailEvent once with the
                                    // last error code. After that it idles a frame at a time,
                                    // sending nothing, until RetryDownLoadAssets resets the count.
                                    while (true)
                                    {
                                        if (failCount >= maxFail)
                                        {
                                            if (DownLoadBundleFailEvent != null && !sendFailEvent)
                                            {
                                                sendFailEvent = true;
                                                DownLoadBundleFailEvent(bundleInfo.Name, errCode);
                                            }
                                            yield return null;
                                            continue;
                                        }
                                        UnityWebRequest request = UnityWebRequest.Get(url);
                                        // Each request gives up after 60 seconds. A timeout that
                                        // has received part of the body is resumed below rather
                                        // than restarted.
                                        request.timeout = 60;
                                        // If a timeout kept 40000 bytes, the next request asks for
                                        // "bytes=40000-", so only the remainder is sent.
                                        if (fileLength != 0)
                                        {
                                            request.SetRequestHeader("Range", "bytes=" + fileLength + "-");
                                        }
                                        AsyncOperation req = request.Send();
                                        AsyncOperationHandle reqHandle = new AsyncOperationHandle(req);
                                        handle.Depend(reqHandle);
                                        yield return req;
                                        if (request.isDone)
                                        {
                                            try
                                            {
                                                // 200 means a full body. Content-Length is read only
                                                // on the first request, and the body must match it
                                                // and be non-empty. With a 1000-byte header, a
                                                // 1000-byte body is accepted, while a 998-byte body
                                                // counts one failure and the request is retried. An
                                                // accepted body is loaded as a bundle from memory
                                                // and written to the external path.
                                                if (string.IsNullOrEmpty(request.error) && request.responseCode == 200)
                                                {
                                                    if (fileLength == 0)
                                                    {
                                                        // long.Parse throws when the header is missing or
                                                        // not a number, and the catch block below records
                                                        // that as a save failure.
                                                        totalLength = long.Parse(request.GetResponseHeader("Content-Length"));
                                                    }
                                                    long tempFileLenth = request.downloadHandler.data.Length;
                                                    if (totalLength != tempFileLenth || tempFileLenth == 0)
                                                    {
                                                        Log.Error("PWTest:UnityWebRequest error totalLength != fileLength || fileLength == 0 \n==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName + "\n" + totalLength + "/" + tempFileLenth);
                                                        failCount++;
                                                        errCode = BundleDownLoadError.download;
                                                        handle.Undepend(reqHandle);
                                                        request.Dispose();
                                                        request = null;
                                                        continue;
                                                    }
                                                    // The bundle is created from the received bytes
                                                    // before those bytes are written to the external
                                                    // path.
                                                    assetBundle = AssetBundle.LoadFromMemory(request.downloadHandler.data);
                                                    using (System.IO.FileStream fs = new System.IO.FileStream(destPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                                                    {
                                                        fs.Write(request.downloadHandler.data, 0, request.downloadHandler.data.Length);
                                                        fs.Dispose();
                                                        fs.Close();
                                                    }
                                                    fileLength = tempFileLenth;
                                                    handle.Undepend(reqHandle);
                                                    request.Dispose();
                                                    request = null;
                                                    if (BundleBGDownLoad.IsOpen)
                                                    {
                                                        // Records the bundle with the background downloader
                                                        // under the same PathHashCode value that the
                                                        // location check above passes to
                                                        // BundleBGDownLoad.isLoad.
                                                        BundleBGDownLoad.WriteLoaderBundleID(IOHelper.PathHashCode(bundleInfo.Name));
                                                    }
                                                    break;
                                                }
                                                else if (string.IsNullOrEmpty(request.error) && request.responseCode == 206)
                                                {
                                                    // 206 carries the rest of a resumed body. The buffer
                                                    // of totalLength bytes was allocated by the first
                                                    // response. The new part is copied at offset
                                                    // fileLength, and the sum must equal totalLength:
                                                    // with 1000 expected and 400 kept, a 600-byte reply
                                                    // completes the file, while 500 bytes counts one
                                                    // failure. The assembled buffer is loaded as the
                                                    // bundle and written out whole.
                                                    if (fileLength == 0)
                                                    {
                                                        totalLength = long.Parse(request.GetResponseHeader("Content-Length"));
                                                        bytes = new byte[totalLength];
                                                    }
                                                    long tempFileLenth = fileLength + request.downloadHandler.data.Length;
                                                    if (totalLength != tempFileLenth || tempFileLenth == 0)
                                                    {
                                                        Log.Error("PWTest:UnityWebRequest error totalLength != fileLength || fileLength == 0 \n==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName + "\n" + totalLength + "/" + tempFileLenth);
                                                        failCount++;
                                                        errCode = BundleDownLoadError.download;
                                                        handle.Undepend(reqHandle);
                                                        request.Dispose();
                                                        request = null;
                                                        continue;
                                                    }
                                                    request.downloadHandler.data.CopyTo(bytes, fileLength);
                                                    assetBundle = AssetBundle.LoadFromMemory(bytes);
                                                    using (System.IO.FileStream fs = new System.IO.FileStream(destPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                                                    {
                                                        fs.Write(bytes, 0, bytes.Length);
                                                        fs.Dispose();
                                                        fs.Close();
                                                    }
                                                    fileLength = tempFileLenth;
                                                    handle.Undepend(reqHandle);
                                                    request.Dispose();
                                                    request = null;
                                                    if (BundleBGDownLoad.IsOpen)
                                                    {
                                                        BundleBGDownLoad.WriteLoaderBundleID(IOHelper.PathHashCode(bundleInfo.Name));
                                                    }
                                                    break;
                                                }
                                                else if (request.error == "Request timeout")
                                                {
                                                    // On a timeout, whatever arrived is kept. On the
                                                    // first request, Content-Length sets totalLength and
                                                    // the buffer size. The partial body is copied at
                                                    // fileLength, which then grows, so the next request
                                                    // resumes from there. Only a timeout with nothing
                                                    // received counts as a failure. A timeout without a
                                                    // Content-Length header reaches the catch block
                                                    // through long.Parse.
                                                    if (fileLength == 0)
                                                    {
                                                        totalLength = long.Parse(request.GetResponseHeader("Content-Length"));
                                                        bytes = new byte[totalLength];
                                                    }
                                                    long tempFileLenth = fileLength + request.downloadHandler.data.Length;
                                                    if (tempFileLenth == 0)
                                                    {
                                                        Log.Error("PWTest:UnityWebRequest error totalLength != fileLength || fileLength == 0 \n==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName + "\n" + totalLength + "/" + tempFileLenth);
                                                        failCount++;
                                                        errCode = BundleDownLoadError.download;
                                                        handle.Undepend(reqHandle);
                                                        request.Dispose();
                                                        request = null;
                                                        continue;
                                                    }
                                                    request.downloadHandler.data.CopyTo(bytes, fileLength);
                                                    fileLength = tempFileLenth;
                                                    handle.Undepend(reqHandle);
                                                    request.Dispose();
                                                    request = null;
                                                    continue;
                                                }
                                                // Any other status or error counts one failure and
                                                // resets fileLength, so the next request starts
                                                // again without a Range header.
                                                Log.Error("PWTest:UnityWebRequest error unknow error or code \n" +
                                                          " url : " + url + "\n ==>  request.error : " + request.error
                                                          + " ==> failCount : " + failCount + " ==> request.responseCode + " +
                                                          request.responseCode + "\n" + bundleName);
                                                failCount++;
                                                errCode = BundleDownLoadError.download;
                                                fileLength = 0;
                                                handle.Undepend(reqHandle);
                                                request.Dispose();
                                                request = null;
                                            }
                                            catch (System.Exception e)
                                            {
                                                // Any exception, such as a bad Content-Length or a
                                                // failed write, drops the partial data, deletes the
                                                // file and adds maxFail to failCount, so the limit
                                                // is reached at once. From 1 the count jumps to 4,
                                                // and the next pass raises the event with saveBundle
                                                // unless it was already raised.
                                                Log.Error("PWTest:UnityWebRequest error write ==> url : " + url +
                                                          "\n ==>  request.error : " + request.error
                                                          + " ==> failCount : " + failCount + " ==> request.responseCode + " +
                                                          request.responseCode + "\n" + bundleName + "\nex:" + e);
                                                if (request != null)
                                                {
                                                    handle.Undepend(reqHandle);
                                                    request.Dispose();
                                                }
                                                bytes = null;
                                                fileLength = 0;
                                                if (System.IO.File.Exists(destPath))
                                                {
                                                    System.IO.File.Delete(destPath);
                                                }
                                                failCount += maxFail;
                                                errCode = BundleDownLoadError.saveBundle;
                                            }
                                        }
                                        else
                                        {
                                            // A request that is not done after its operation
                                            // returned counts one failure, deletes the partial
                                            // file and restarts from byte zero.
                                            Log.Error("PWTest:UnityWebRequest error is not done ==> url : " + url +
                                                      "\n ==>  request.error : " + request.error
                                                      + " ==> failCount : " + failCount + " ==> request.responseCode + " +
                                                      request.responseCode + "\n" + bundleName);
                                            failCount++;
                                            errCode = BundleDownLoadError.download;
                                            if (System.IO.File.Exists(destPath))
                                            {
                                                System.IO.File.Delete(destPath);
                                            }
                                            bytes = null;
                                            fileLength = 0;
                                            handle.Undepend(reqHandle);
                                            request.Dispose();
                                        }                                        
                                    }
                                    // After a complete download, the shared failCount goes back to
                                    // zero, which also clears failures left by other bundles, and
                                    // the download slot is released.
                                    bytes = null;
                                    failCount = 0;
                                    downLoading = false;
                                }
                            }

                        }
                        break;
                    // FromCache uses Unity's cache lookup keyed by URL and version and checked
                    // against the CRC. The remote fallback that follows works like the Default
                    // case.
                    case BundleLoadMethod.FromCache:
                        {
                            WWW www = WWW.LoadFromCacheOrDownload(bundleInfo.AbsoluteUrl, bundleInfo.Version, bundleInfo.CRC);
                            WWWHandle wwwHandle = new WWWHandle(www);
                            handle.Depend(wwwHandle);
                            yield return www;
                            if (string.IsNullOrEmpty(www.error))
                            {
                                assetBundle = www.assetBundle;
                                handle.Undepend(wwwHandle);
                                www.Dispose();
                                www = null;
                            }
                            else
                            {
                                if (!BundleBGDownLoad.IsOpen)
                                    error = www.error;
                                handle.Undepend(wwwHandle);
                                www.Dispose();
                                www = null;
                                if (BundleBGDownLoad.IsOpen)
                                {
                                    while (downLoading)
                                    {
                                        yield return null;
                                    }
                                    while (!Caching.ready)
                                    {
                                        yield return null;
                                    }
                                    downLoading = true;
                                    BundleDownLoadError errCode = BundleDownLoadError.def;
                                    string url = BundleBGDownLoad.RemoteUrl("bundles/" + IOHelper.GetFileName(bundleInfo.AbsoluteUrl));
                                    long totalLength = 0;
                                    long fileLength = 0;
                                    byte[] bytes = null;
                                    string destPath = IOHelper.ExternalPath(bundleName);
                                    IOHelper.CreateDirectory(destPath);
                                    if (System.IO.File.Exists(destPath))
                                    {
                                        Log.Error("PWTest DownloadBundleFile delect destPath ==> \nurl : " + url + "\n ==> " + bundleInfo.AbsoluteUrl + "\n" + bundleName);
                                        System.IO.File.Delete(destPath);
                                    }

                                    while (true)
                                    {
                                        if (failCount >= maxFail)
                                        {
                                            if (DownLoadBundleFailEvent != null && !sendFailEvent)
                                            {
                                                sendFailEvent = true;
                                                DownLoadBundleFailEvent(bundleInfo.Name, errCode);
                                            }
                                            yield return null;
                                            continue;
                                        }
                                        UnityWebRequest request = UnityWebRequest.Get(url);
                                        request.timeout = 60;
                                        if (fileLength != 0)
                                        {
                                            request.SetRequestHeader("Range", "bytes=" + fileLength + "-");
                                        }
                                        AsyncOperation req = request.Send();
                                        AsyncOperationHandle reqHandle = new AsyncOperationHandle(req);
                                        handle.Depend(reqHandle);
                                        yield return req;
                                        // Unlike the Default case, a folder for IOHelper.TempPath
                                        // of the bundle name is prepared after each request;
                                        // nothing is written to that path here.
                                        string tempBundlePath = IOHelper.TempPath(bundleName);
                                        IOHelper.CreateDirectory(tempBundlePath);
                                        if (request.isDone)
                                        {
                                            try
                                            {
                                                if (string.IsNullOrEmpty(request.error) && request.responseCode == 200)
                                                {
                                                    if (fileLength == 0)
                                                    {
                                                        totalLength = long.Parse(request.GetResponseHeader("Content-Length"));
                                                    }
                                                    long tempFileLenth = request.downloadHandler.data.Length;
                                                    if (totalLength != tempFileLenth || tempFileLenth == 0)
                                                    {
                                                        Log.Error("PWTest:UnityWebRequest error totalLength != fileLength || fileLength == 0 \n==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName + "\n" + totalLength + "/" + tempFileLenth);
                                                        failCount++;
                                                        errCode = BundleDownLoadError.download;
                                                        handle.Undepend(reqHandle);
                                                        request.Dispose();
                                                        request = null;
                                                        continue;
                                                    }
                                                    assetBundle = AssetBundle.LoadFromMemory(request.downloadHandler.data);
                                                    using (System.IO.FileStream fs = new System.IO.FileStream(destPath,
                                                        System.IO.FileMode.Create, System.IO.FileAccess.Write))
                                                    {
                                                        fs.Write(request.downloadHandler.data, 0, request.downloadHandler.data.Length);
                                                        fs.Dispose();
                                                        fs.Close();
                                                    }
                                                    fileLength = tempFileLenth;
                                                    handle.Undepend(reqHandle);
                                                    request.Dispose();
                                                    request = null;
                                                    if (BundleBGDownLoad.IsOpen)
                                                    {
                                                        BundleBGDownLoad.WriteLoaderBundleID(IOHelper.PathHashCode(bundleInfo.Name));
                                                    }
                                                    break;
                                                }
                                                else if (string.IsNullOrEmpty(request.error) && request.responseCode == 206)
                                                {

                                                    if (fileLength == 0)
                                                    {
                                                        totalLength = long.Parse(request.GetResponseHeader("Content-Length"));
                                                        bytes = new byte[totalLength];
                                                    }
                                                    long tempFileLenth = fileLength + request.downloadHandler.data.Length;
                                                    if (totalLength != tempFileLenth || tempFileLenth == 0)
                                                    {
                                                        Log.Error("PWTest:UnityWebRequest error totalLength != fileLength || fileLength == 0 \n==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName + "\n" + totalLength + "/" + tempFileLenth);
                                                        failCount++;
                                                        errCode = BundleDownLoadError.download;
                                                        handle.Undepend(reqHandle);
                                                        request.Dispose();
                                                        request = null;
                                                        continue;
                                                    }
                                                    request.downloadHandler.data.CopyTo(bytes, fileLength);
                                                    assetBundle = AssetBundle.LoadFromMemory(bytes);
                                                    using (System.IO.FileStream fs = new System.IO.FileStream(destPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                                                    {
                                                        fs.Write(bytes, 0, bytes.Length);
                                                        fs.Dispose();
                                                        fs.Close();
                                                    }
                                                    fileLength = tempFileLenth;
                                                    handle.Undepend(reqHandle);
                                                    request.Dispose();
                                                    request = null;
                                                    if (BundleBGDownLoad.IsOpen)
                                                    {
                                                        BundleBGDownLoad.WriteLoaderBundleID(IOHelper.PathHashCode(bundleInfo.Name));
                                                    }
                                                    break;
                                                }
                                                else if (request.error == "Request timeout")
                                                {
                                                    if (fileLength == 0)
                                                    {
                                                        totalLength = long.Parse(request.GetResponseHeader("Content-Length"));
                                                        bytes = new byte[totalLength];
                                                    }
                                                    long tempFileLenth = fileLength + request.downloadHandler.data.Length;
                                                    if (tempFileLenth == 0)
                                                    {
                                                        Log.Error("PWTest:UnityWebRequest error totalLength != fileLength || fileLength == 0 \n==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName + "\n" + totalLength + "/" + tempFileLenth);
                                                        failCount++;
                                                        errCode = BundleDownLoadError.download;
                                                        handle.Undepend(reqHandle);
                                                        request.Dispose();
                                                        request = null;
                                                        continue;
                                                    }
                                                    request.downloadHandler.data.CopyTo(bytes, fileLength);
                                                    fileLength = tempFileLenth;
                                                    handle.Undepend(reqHandle);
                                                    request.Dispose();
                                                    request = null;
                                                    continue;
                                                }
                                                Log.Error("PWTest:UnityWebRequest error unknow error or code \n" + " url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName);
                                                failCount++;
                                                errCode = BundleDownLoadError.download;
                                                fileLength = 0;
                                                handle.Undepend(reqHandle);
                                                request.Dispose();
                                                request = null;
                                            }
                                            catch (System.Exception e)
                                            {
                                                Log.Error("PWTest:UnityWebRequest error write ==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName + "\nex:" + e);
                                                if (request != null)
                                                {
                                                    handle.Undepend(reqHandle);
                                                    request.Dispose();
                                                }
                                                bytes = null;
                                                fileLength = 0;
                                                if (System.IO.File.Exists(destPath))
                                                {
                                                    System.IO.File.Delete(destPath);
                                                }
                                                failCount += maxFail;
                                                errCode = BundleDownLoadError.saveBundle;
                                            }
                                        }
                                        else
                                        {
                                            Log.Error("PWTest:UnityWebRequest error is not done ==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName);
                                            failCount++;
                                            errCode = BundleDownLoadError.download;
                                            if (System.IO.File.Exists(destPath))
                                            {
                                                System.IO.File.Delete(destPath);
                                            }
                                            bytes = null;
                                            fileLength = 0;
                                            handle.Undepend(reqHandle);
                                            request.Dispose();
                                        }                                        
                                    }
                                    bytes = null;
                                    failCount = 0;
                                    downLoading = false;
                                }
                            }

                        }
                        break;
                    // FromFile reads AbsolutePath asynchronously and checks it against the CRC.
                    // There is no remote fallback, so a null result only counts toward the retry
                    // loop.
                    case BundleLoadMethod.FromFile:
                        {
                            AssetBundleCreateRequest req = AssetBundle.LoadFromFileAsync(bundleInfo.AbsolutePath,
                                bundleInfo.CRC);
                            handle.Depend(new AsyncOperationHandle(req));
                            yield return req;
                            assetBundle = req.assetBundle;
                        }
                        break;
                    // FromMemory fetches the bytes with WWW or, when that fails with the
                    // downloader open, downloads them remotely into the same array. The bytes are
                    // then decrypted when an Encryptor is set and loaded with the CRC, so
                    // downloaded data goes through the same decrypt step as local data.
                    case BundleLoadMethod.FromMemory:
                        {
                            WWW www = new WWW(bundleInfo.AbsoluteUrl);
                            WWWHandle wwwHandle = new WWWHandle(www);
                            handle.Depend(wwwHandle);
                            yield return www;
                            byte[] bytes = null;
                            if (string.IsNullOrEmpty(www.error))
                            {
                                bytes = www.bytes;
                            }
                            else
                            {
                                if (!BundleBGDownLoad.IsOpen)
                                    error = www.error;
                                handle.Undepend(wwwHandle);
                                www.Dispose();
                                www = null;
                                if (BundleBGDownLoad.IsOpen)
                                {
                                    while (downLoading)
                                    {
                                        yield return null;
                                    }
                                    while (!Caching.ready)
                                    {
                                        yield return null;
                                    }
                                    downLoading = true;
                                    BundleDownLoadError errCode = BundleDownLoadError.def;
                                    string url = BundleBGDownLoad.RemoteUrl("bundles/" + IOHelper.GetFileName(bundleInfo.AbsoluteUrl));
                                    long totalLength = 0;
                                    long fileLength = 0;
                                    string destPath = IOHelper.ExternalPath(bundleName);
                                    IOHelper.CreateDirectory(destPath);
                                    if (System.IO.File.Exists(destPath))
                                    {
                                        Log.Error("PWTest DownloadBundleFile delect destPath ==> \nurl : " + url + "\n ==> " + bundleInfo.AbsoluteUrl + "\n" + bundleName);
                                        System.IO.File.Delete(destPath);
                                    }

                                    while (true)
                                    {
                                        if (failCount >= maxFail)
                                        {
                                            if (DownLoadBundleFailEvent != null && !sendFailEvent)
                                            {
                                                sendFailEvent = true;
                                                DownLoadBundleFailEvent(bundleInfo.Name, errCode);
                                            }
                                            yield return null;
                                            continue;
                                        }
                                        UnityWebRequest request = UnityWebRequest.Get(url);
                                        request.timeout = 60;
                                        if (fileLength != 0)
                                        {
                                            request.SetRequestHeader("Range", "bytes=" + fileLength + "-");
                                        }
                                        AsyncOperation req = request.Send();
                                        AsyncOperationHandle reqHandle = new AsyncOperationHandle(req);
                                        handle.Depend(reqHandle);
                                        yield return req;
                                        string tempBundlePath = IOHelper.TempPath(bundleName);
                                        IOHelper.CreateDirectory(tempBundlePath);
                                        if (request.isDone)
                                        {
                                            try
                                            {
                                                if (string.IsNullOrEmpty(request.error) && request.responseCode == 200)
                                                {
                                                    if (fileLength == 0)
                                                    {
                                                        // In this case a 200 body is also copied into a
                                                        // buffer allocated on the first response, because
                                                        // the bundle is created from bytes after the loop
                                                        // rather than inside it.
                                                        totalLength = long.Parse(request.GetResponseHeader("Content-Length"));
                                                        bytes = new byte[totalLength];
                                                    }
                                                    long tempFileLenth = request.downloadHandler.data.Length;
                                                    if (totalLength != tempFileLenth || tempFileLenth == 0)
                                                    {
                                                        Log.Error("PWTest:UnityWebRequest error totalLength != fileLength || fileLength == 0 \n==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName + "\n" + totalLength + "/" + tempFileLenth);
                                                        failCount++;
                                                        errCode = BundleDownLoadError.download;
                                                        handle.Undepend(reqHandle);
                                                        request.Dispose();
                                                        request = null;
                                                        continue;
                                                    }
                                                    request.downloadHandler.data.CopyTo(bytes, fileLength);
                                                    using (System.IO.FileStream fs = new System.IO.FileStream(destPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                                                    {
                                                        fs.Write(request.downloadHandler.data, 0, request.downloadHandler.data.Length);
                                                        fs.Dispose();
                                                        fs.Close();
                                                    }
                                                    fileLength = tempFileLenth;
                                                    handle.Undepend(reqHandle);
                                                    request.Dispose();
                                                    request = null;
                                                    if (BundleBGDownLoad.IsOpen)
                                                    {
                                                        BundleBGDownLoad.WriteLoaderBundleID(IOHelper.PathHashCode(bundleInfo.Name));
                                                    }
                                                    break;
                                                }
                                                else if (string.IsNullOrEmpty(request.error) && request.responseCode == 206)
                                                {
                                                    if (fileLength == 0)
                                                    {
                                                        totalLength = long.Parse(request.GetResponseHeader("Content-Length"));
                                                        bytes = new byte[totalLength];
                                                    }
                                                    long tempFileLenth = fileLength + request.downloadHandler.data.Length;
                                                    if (totalLength != tempFileLenth || tempFileLenth == 0)
                                                    {
                                                        Log.Error("PWTest:UnityWebRequest error totalLength != fileLength || fileLength == 0 \n==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName + "\n" + totalLength + "/" + tempFileLenth);
                                                        failCount++;
                                                        errCode = BundleDownLoadError.download;
                                                        handle.Undepend(reqHandle);
                                                        request.Dispose();
                                                        request = null;
                                                        continue;
                                                    }
                                                    request.downloadHandler.data.CopyTo(bytes, fileLength);
                                                    using (System.IO.FileStream fs = new System.IO.FileStream(destPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                                                    {
                                                        fs.Write(bytes, 0, bytes.Length);
                                                        fs.Dispose();
                                                        fs.Close();
                                                    }
                                                    fileLength = tempFileLenth;
                                                    handle.Undepend(reqHandle);
                                                    request.Dispose();
                                                    request = null;
                                                    if (BundleBGDownLoad.IsOpen)
                                                    {
                                                        BundleBGDownLoad.WriteLoaderBundleID(IOHelper.PathHashCode(bundleInfo.Name));
                                                    }
                                                    break;
                                                }
                                                else if (request.error == "Request timeout")
                                                {
                                                    if (fileLength == 0)
                                                    {
                                                        totalLength = long.Parse(request.GetResponseHeader("Content-Length"));
                                                        bytes = new byte[totalLength];
                                                    }
                                                    long tempFileLenth = fileLength + request.downloadHandler.data.Length;
                                                    if (tempFileLenth == 0)
                                                    {
                                                        Log.Error("PWTest:UnityWebRequest error totalLength != fileLength || fileLength == 0 \n==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName + "\n" + totalLength + "/" + tempFileLenth);
                                                        failCount++;
                                                        errCode = BundleDownLoadError.download;
                                                        handle.Undepend(reqHandle);
                                                        request.Dispose();
                                                        request = null;
                                                        continue;
                                                    }
                                                    request.downloadHandler.data.CopyTo(bytes, fileLength);
                                                    fileLength = tempFileLenth;
                                                    handle.Undepend(reqHandle);
                                                    request.Dispose();
                                                    request = null;
                                                    continue;
                                                }
                                                Log.Error("PWTest:UnityWebRequest error unknow error or code \n" + " url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName);
                                                failCount++;
                                                errCode = BundleDownLoadError.download;
                                                fileLength = 0;
                                                handle.Undepend(reqHandle);
                                                request.Dispose();
                                                request = null;
                                            }
                                            catch (System.Exception e)
                                            {
                                                Log.Error("PWTest:UnityWebRequest error write ==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName + "\nex:" + e);
                                                if (request != null)
                                                {
                                                    handle.Undepend(reqHandle);
                                                    request.Dispose();
                                                }
                                                bytes = null;
                                                fileLength = 0;
                                                if (System.IO.File.Exists(destPath))
                                                {
                                                    System.IO.File.Delete(destPath);
                                                }
                                                failCount += maxFail;
                                                errCode = BundleDownLoadError.saveBundle;
                                            }
                                        }
                                        else
                                        {
                                            Log.Error("PWTest:UnityWebRequest error is not done ==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName);
                                            failCount++;
                                            errCode = BundleDownLoadError.download;
                                            if (System.IO.File.Exists(destPath))
                                            {
                                                System.IO.File.Delete(destPath);
                                            }
                                            bytes = null;
                                            fileLength = 0;
                                            handle.Undepend(reqHandle);
                                            request.Dispose();
                                        }                                        
                                    }
                                    failCount = 0;
                                    downLoading = false;
                                }
                            }

                            // Getting no bytes from either source leaves assetBundle null, which
                            // counts as one failed attempt in the retry loop.
                            if (bytes == null || bytes.Length == 0)
                            {
                                assetBundle = null;
                                bytes = null;
                            }
                            else
                            {
                                if (bundleInfo.Encryptor != null)
                                {
                                    bytes = bundleInfo.Encryptor.Decrypt(bytes);
                                }

                                // The decrypted array goes to LoadFromMemoryAsync, and the
                                // reference to it is dropped once the request finishes.
                                AssetBundleCreateRequest req = AssetBundle.LoadFromMemoryAsync(bytes, bundleInfo.CRC);
                                handle.Depend(new AsyncOperationHandle(req));
                                yield return req;
                                bytes = null;
                                assetBundle = req.assetBundle;
                            }
                        }
                        break;
                }
                // Counts a failed attempt. The loop ends after maxFail of these, or on the first
                // bundle it gets.
                if (assetBundle == null)
                {
                    Log.Error("PWTestassetBundle == null " + bundleInfo.AbsoluteUrl + "\n ==> bundleInfo.LoadMethod : " + bundleInfo.LoadMethod + "\n ==> error : " + error + "\n ==> bundleLoadFailCount :" + bundleLoadFailCount);
                    bundleLoadFailCount++;
                }
                else
                {
                    break;
                }
            }
            // The id leaves loadingList before OnBundleLoaded, so Update can start another queued
            // bundle on its next pass.
            this.loadingList.Remove(bundleInfo.Id);

            if (assetBundle == null)
            {
                Log.Error("Failed to load asset file: " + bundleInfo.AbsoluteUrl + "\n ==> bundleInfo.LoadMethod : " + bundleInfo.LoadMethod + "\n ==> error : " + error);
            }
            else
            {
                // The processor sees only non-null bundles.
                if (bundleInfo.Processor != null)
                {
                    bundleInfo.Processor.ProcessBundle(assetBundle);
                }
            }

            // Completes the handle with the bundle or with null, so BundleHandle.Result is false
            // once all attempts have failed.
            bundle.OnBundleLoaded(assetBundle);
        }

        /// <summary>
        /// Requests the bundle of the asset and of each of its dependencies, then waits for each
        /// distinct unfinished bundle handle. It then starts one coroutine per dependency asset to
        /// load it with its sub-assets, and waits for those too. The asset itself is not loaded
        /// here; LoadAsyncImpl reads it from its proxy afterwards.
        /// </summary>
        private IEnumerator LoadDependenciesAsync(AssetHandle context, AssetInfo parentAssetInfo)
        {
            List<BundleHandle> bundleHandleList = new List<BundleHandle>();
            Dictionary<AssetInfo, BundleProxy> assetProxyDict = new Dictionary<AssetInfo, BundleProxy>();

            List<AssetInfo> assetInfoList = new List<AssetInfo>(); //记录引用bundle的资源List,包含本体
            assetInfoList.Add(parentAssetInfo);
            assetInfoList.AddRange(parentAssetInfo.Dependencies);

            for (int i = 0; i < assetInfoList.Count; ++i)
            {
                AssetInfo assetInfo = assetInfoList[i];
                BundleProxy bundleProxy = this.RequestLoadBundle(assetInfo);
                // A missing database entry completes the caller's handle here and yields Failed,
                // in the same order as LoadAsyncImpl's own failures.
                if (bundleProxy == null)
                {
                    yield return null;
                    context.Complete();
                    yield return CoroutineState.Failed;
                }

                if (assetInfo != parentAssetInfo)
                {
                    // Only dependencies get an asset load below. Add throws if the same dependency
                    // appears twice in the list.
                    assetProxyDict.Add(assetInfo, bundleProxy);
                }

                BundleHandle bundleHandle = bundleProxy.Handle;
                // A null handle means OnBundleLoaded has already run for this proxy, so there is
                // nothing to wait for. A handle shared by several assets in one bundle is kept
                // only once.
                if (bundleHandle != null)
                {
                    if (!bundleHandleList.Contains(bundleHandle))//中间依赖的bundle没加载,加入列表
                    {
                        bundleHandleList.Add(bundleHandle);
                    }
                }
            }
            for (int i = 0; i < bundleHandleList.Count; ++i)
            {
                BundleHandle bundleHandle = bundleHandleList[i];
                // BundleHandle.IsCompleted also requires its dependency handles to be complete, so
                // a handle whose own load has finished can still be waited on here.
                if (!bundleHandle.IsCompleted)
                {
                    yield return bundleHandle;
                }
            }
            List<AssetHandle> assetHandleList = new List<AssetHandle>();
            var iter = assetProxyDict.GetEnumerator();
            while (iter.MoveNext())
            {
                AssetInfo assetInfo = iter.Current.Key;
                BundleProxy bundleProxy = iter.Current.Value;
                AssetHandle assetHandle = new AssetHandle(assetInfo.AssetPathInBundle);

                // Each dependency load runs as its own coroutine through App.StartCoroutine. It is
                // attached both to its AssetHandle and to the caller's handle, so the caller's
                // handle reflects these loads as well.
                Coroutine coroutine = App.StartCoroutine(bundleProxy.LoadAssetAsync(assetInfo, assetHandle));

                if (coroutine != null)
                {
                    assetHandle.Depend(coroutine);
                }
                context.Depend(assetHandle);

                assetHandleList.Add(assetHandle);
            }
            for (int i = 0; i < assetHandleList.Count; ++i)
            {
                AssetHandle assetHandle = assetHandleList[i];
                if (!assetHandle.IsCompleted)
                {
                    yield return assetHandle;
                }
            }
        }

        /// <summary>
        /// 通过资源的info进行加载bundle
        /// </summary>
        /// <param name="assetInfo"></param>
        /// <returns></returns>
        private BundleProxy RequestLoadBundle(AssetInfo assetInfo)
        {
            // Maps an asset to its bundle. A missing entry is logged with the asset path and gives
            // null, which LoadDependenciesAsync treats as a failure.
            BundleInfo bundleInfo = this.database.GetBundleInfoByAssetId(assetInfo.Id);
            if (bundleInfo == null)
            {
                Log.ErrorFormat("Failed to find bundle info: {0}", assetInfo.AssetPath);
                return null;
            }

            return this.RequestLoadBundle(bundleInfo);
        }

        /// <summary>
        /// 通过bundle的info进行加载bundle
        /// </summary>
        /// <param name="bundleInfo"></param>
        /// <returns></returns>
        private BundleProxy RequestLoadBundle(BundleInfo bundleInfo)
        {
            // Returns the existing proxy for the id whenever there is one, whatever its state.
            // Otherwise it creates a proxy with a new handle and queues the id, so repeated
            // requests neither duplicate work nor reset a load.
            BundleProxy bundleProxy = null;
            if (!this.bundleProxyDict.TryGetValue(bundleInfo.Id, out bundleProxy))
            {
                BundleHandle bundleHandle = new BundleHandle(bundleInfo);
                bundleProxy = new BundleProxy(this.strategy, bundleInfo, bundleHandle);
                this.bundleProxyDict.Add(bundleInfo.Id, bundleProxy);
                this.standbyList.Add(bundleInfo.Id);
            }
            return bundleProxy;
        }

        /// <summary>
        /// Synchronous bundle load used by LoadDependencies. FromFile opens AbsolutePath with the
        /// CRC; FromMemory reads AbsolutePath, decrypts it and loads it from memory with the CRC.
        /// Both pass the result, null included, to OnBundleLoaded. Default and FromCache have no
        /// synchronous form here, so they return null without touching the proxy.
        /// </summary>
        private AssetBundle LoadBundleImpl(BundleProxy bundle)
        {
            BundleInfo bundleInfo = bundle.Info;
            if (bundleInfo.LoadMethod == BundleLoadMethod.FromFile)
            {
                AssetBundle assetBundle = AssetBundle.LoadFromFile(bundleInfo.AbsolutePath, bundleInfo.CRC);
                if (assetBundle != null)
                {
                    if (bundleInfo.Processor != null)
                    {
                        bundleInfo.Processor.ProcessBundle(assetBundle);
                    }
                }
                bundle.OnBundleLoaded(assetBundle);
                return assetBundle;
            }
            else if (bundleInfo.LoadMethod == BundleLoadMethod.FromMemory)
            {
                byte[] bytes = IOHelper.ReadAllBytes(bundleInfo.AbsolutePath);
                if (bytes == null || bytes.Length == 0)
                {
                    bundle.OnBundleLoaded(null);
                    return null;
                }

                if (bundleInfo.Encryptor != null)
                {
                    bytes = bundleInfo.Encryptor.Decrypt(bytes);
                }
                AssetBundle assetBundle = AssetBundle.LoadFromMemory(bytes, bundleInfo.CRC);
                if (assetBundle != null)
                {
                    if (bundleInfo.Processor != null)
                    {
                        bundleInfo.Processor.ProcessBundle(assetBundle);
                    }
                }
                bundle.OnBundleLoaded(assetBundle);
                return assetBundle;
            }
            else
            {
                Log.ErrorFormat("The asset does not support synchronous loading method: {0}", bundleInfo.Name);
                return null;
            }
        }

        /// <summary>
        /// 加载依赖项
        /// </summary>
        /// <param name="parentAssetInfo">主资源的AssetInfo, 在这个资源里获取了依赖的资源关系,其他逻辑中所有的info都是从这个解析来的</param>
        /// <returns></returns>
        private bool LoadDependencies(AssetInfo parentAssetInfo)
        {
            //因为parentAssetInfo.Dependencies不包含依赖bundle的本身,要加上parentAssetInfo
            Dictionary<AssetInfo, BundleProxy> assetProxyDict = new Dictionary<AssetInfo, BundleProxy>();
            // The list holds the asset itself followed by its dependencies, and the bundle behind
            // every entry must end up loaded for the call to succeed.
            List<AssetInfo> assetInfoList = new List<AssetInfo>();
            assetInfoList.Add(parentAssetInfo);
            assetInfoList.AddRange(parentAssetInfo.Dependencies);

            //获取每一个需要依赖的AssetInfo
            for (int i = 0; i < assetInfoList.Count; ++i)
            {
                AssetInfo assetInfo = assetInfoList[i];
                // An asset without a bundle entry fails the whole call, and bundles already loaded
                // for earlier entries stay loaded.
                BundleInfo bundleInfo = this.database.GetBundleInfoByAssetId(assetInfo.Id);
                if (bundleInfo == null)
                {
                    Log.ErrorFormat("Failed to find dependency bundle info: {0}", assetInfo.AssetPath);
                    return false;
                }

                //接下来获取每一份资源依赖的bundle的代理
                BundleProxy bundleProxy = null;
                if (!this.bundleProxyDict.TryGetValue(bundleInfo.Id, out bundleProxy))
                {
                    //创建一份新的bundleProxy
                    bundleProxy = new BundleProxy(this.strategy, bundleInfo, null);
                    // A proxy created on this path has no handle, because its bundle is loaded
                    // right here instead of being queued.
                    this.bundleProxyDict.Add(bundleInfo.Id, bundleProxy);
                }
                else if (bundleProxy.Handle == null)
                {
                    // An existing proxy with a null handle has already had OnBundleLoaded called,
                    // with or without a bundle, so its bundle is not loaded again and only its
                    // dependency asset is recorded.
                    if (assetInfo != parentAssetInfo)
                    {
                        assetProxyDict.Add(assetInfo, bundleProxy);
                    }
                    continue;
                }

                if (assetInfo != parentAssetInfo)
                {
                    assetProxyDict.Add(assetInfo, bundleProxy);
                }

                //打断Bundle的加载Handle
                if (bundleProxy.Handle != null)
                {
                    // A pending asynchronous request for this bundle is taken out of both queues
                    // and its handle is interrupted before the synchronous load. The same proxy is
                    // then loaded directly, and OnBundleLoaded calls Complete on that handle and
                    // drops it.
                    this.standbyList.Remove(bundleInfo.Id);
                    this.loadingList.Remove(bundleInfo.Id);
                    bundleProxy.Handle.Interrupt(false);
                }
                //开始真实加载主体bundle
                AssetBundle assetBundle = LoadBundleImpl(bundleProxy);
                // A failed load removes the proxy, so a later request for the bundle starts from
                // scratch, and the whole call fails.
                if (assetBundle == null)
                {
                    Log.ErrorFormat("Failed to load dependency bundle: {0}", bundleInfo.Name);
                    this.bundleProxyDict.Remove(bundleInfo.Id);
                    return false;
                }
            }
            //开始加载依赖bundle内的资源
            var iter = assetProxyDict.GetEnumerator();
            // Dependency assets are loaded synchronously with no type, which LoadAsset turns into
            // UnityEngine.Object. A missing asset is only logged and does not fail the call.
            while (iter.MoveNext())
            {
                AssetInfo assetInfo = iter.Current.Key;
                BundleProxy bundleProxy = iter.Current.Value;
                UnityEngine.Object asset = bundleProxy.LoadAsset(assetInfo, null);
                if (asset == null)
                {
                    Log.ErrorFormat("Failed to load dependency asset: {0}", assetInfo.AssetPath);
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves an asset path to its bundle and refuses bundles from packages this client
        /// lacks. PackageIndex 0 is always allowed, and index n needs bit n-1 of PackageMask. So
        /// index 3 tests bit value 4: a mask of 5 allows it and a mask of 3 refuses it.
        /// </summary>
        private BundleInfo GetBundleInfoAndCheck(string name)
        {
            int assetId = AssetManager.AssetId(name);
            BundleInfo bundleInfo = this.database.GetBundleInfoByAssetId(assetId);
            if (bundleInfo == null)
            {
                Log.ErrorFormat("Failed to find asset: {0}", name);
                return null;
            }

            if (bundleInfo.PackageIndex != 0 && (this.version.PackageMask & (1 << (bundleInfo.PackageIndex - 1))) == 0)
            {
                Log.ErrorFormat("{0} the client there is no index for the package: {1}", "Failed to load asset file,", bundleInfo.PackageIndex);
                return null;
            }
            return bundleInfo;
        }

        /// <summary>
        /// 请求销毁bundle
        /// </summary>
        /// <param name="bundleId"></param>
        internal bool RequestUnloadBundle(int bundleId)
        {
            // An unknown id counts as already unloaded and gives true, and a persistent bundle is
            // refused with false. Otherwise a load still in progress is dequeued and its handle
            // interrupted, and the proxy leaves the table; the AssetBundle itself is not unloaded
            // here.
            BundleProxy bundleProxy = null;
            if (!this.bundleProxyDict.TryGetValue(bundleId, out bundleProxy))
            {
                return true;
            }

            if (bundleProxy.Info.Persistent)
            {
                return false;
            }

            var bundleHandle = bundleProxy.Handle;
            if (bundleHandle != null && !bundleHandle.IsCompleted)
            {
                this.standbyList.Remove(bundleProxy.Info.Id);
                this.loadingList.Remove(bundleProxy.Info.Id);
                bundleHandle.Interrupt(true);
            }
            this.bundleProxyDict.Remove(bundleId);
            return true;
        }
        #endregion

        /// <summary>
        /// Yield handle for one bundle load. It counts as complete only when it has been completed
        /// itself and every handle in dependencyList is complete. Result records whether it was
        /// completed with a non-null first argument.
        /// </summary>
        private class BundleHandle : YieldHandle
        {
            #region Fields

            private bool result = false;
            private BundleInfo bundleInfo = null;
            /// <summary>
            /// Handles this bundle waits on, filled only through AddDependency.
            /// </summary>
            private List<BundleHandle> dependencyList = new List<BundleHandle>();

            #endregion

            #region Public Methods

            public BundleHandle(BundleInfo bundleInfo)
            {
                this.bundleInfo = bundleInfo;
            }

            public BundleInfo Info
            {
                get { return this.bundleInfo; }
            }

            public bool Result
            {
                get { return this.result; }
            }

            public override bool IsCompleted
            {
                get { return base.IsCompleted && this.DependencyHasCompleted; }
            }

            /// <summary>
            /// Walks the dependency handles recursively, and an empty list counts as complete.
            /// Update does not start a bundle until this is true.
            /// </summary>
            public bool DependencyHasCompleted
            {
                get
                {
                    for (int i = 0; i < this.dependencyList.Count; ++i)
                    {
                        BundleHandle dependency = this.dependencyList[i];
                        if (!dependency.IsCompleted || !dependency.DependencyHasCompleted)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }

            /// <summary>
            /// Registers the dependency both with the base handle through Depend and in
            /// dependencyList, which DependencyHasCompleted and IsCompleted read.
            /// </summary>
            public void AddDependency(BundleHandle dependency)
            {
                this.Depend(dependency);
                this.dependencyList.Add(dependency);
            }

            /// <summary>
            /// Result is true only when the first completion argument is non-null. Complete() with
            /// no arguments or Complete(null) both leave it false; OnBundleLoaded passes the
            /// AssetBundle.
            /// </summary>
            protected override void OnCompleted(params object[] args)
            {
                base.OnCompleted(args);
                this.result = args.Length > 0 && args[0] != null;
            }

            #endregion
        }

        /// <summary>
        /// Per-bundle state kept in bundleProxyDict: the database entry, the pending load handle,
        /// the loaded AssetBundle and the shared unload strategy. A null handle marks a bundle
        /// whose load has already ended. A null bundle means no AssetBundle is held, because the
        /// load is pending or has failed.
        /// </summary>
        private class BundleProxy
        {
            #region Fields

            private BundleInfo info;
            private BundleHandle handle;
            private AssetBundle bundle;

            private BundleUnloadStrategy strategy;

            #endregion

            #region Public Methods

            public BundleInfo Info
            {
                get { return this.info; }
            }

            public BundleHandle Handle
            {
                get { return this.handle; }
            }

            /// <summary>
            /// False while no AssetBundle is held, so a pending or failed scene bundle is treated
            /// like an asset bundle by callers that log missing assets.
            /// </summary>
            public bool IsScene
            {
                get
                {
                    if (this.bundle == null)
                    {
                        return false;
                    }
                    return this.bundle.isStreamedSceneAssetBundle;
                }
            }

            public BundleProxy(BundleUnloadStrategy strategy, BundleInfo info, BundleHandle handle)
            {
                this.strategy = strategy;
                this.info = info;
                this.handle = handle;
                this.bundle = null;
            }

            /// <summary>
            /// Stores the result, then reports a non-null bundle to the strategy or logs a null
            /// one. It then completes the pending handle with the bundle and drops it, even when
            /// the bundle is null, so the load is not retried through this proxy.
            /// </summary>
            public void OnBundleLoaded(AssetBundle bundle)
            {
                Profiler.BeginSample("BundleProxy.OnBundleLoaded");
                this.bundle = bundle;

                if (bundle != null)
                {
                    this.strategy.OnBundleLoaded(this.info.Id, bundle);
                }
                else
                {
                    Log.ErrorFormat("Failed to load asset bundle: {0}", this.info.Name);
                }

                if (this.handle != null)
                {
                    this.handle.Complete(bundle);
                    this.handle = null;
                }
                Profiler.EndSample();
            }

            /// <summary>
            /// Reads one asset synchronously. It gives null without an error for a streamed-scene
            /// bundle, and null with an error when no bundle is held. A null type loads as
            /// UnityEngine.Object, and each loaded asset is reported to the strategy under this
            /// bundle's id.
            /// </summary>
            public UnityEngine.Object LoadAsset(AssetInfo assetInfo, Type type)
            {
                if (this.bundle == null)
                {
                    Log.ErrorFormat("Invalid asset bundle: {0}", this.info.Name);
                    return null;
                }
                if (this.bundle.isStreamedSceneAssetBundle)
                {
                    return null;
                }
                type = type ?? typeof(UnityEngine.Object);

                UnityEngine.Object asset = this.bundle.LoadAsset(assetInfo.AssetPathInBundle, type);
                if (asset != null)
                {
                    this.strategy.OnAssetLoaded(this.info.Id, assetInfo.Id, asset);
                }
                return asset;
            }

            /// <summary>
            /// Asynchronous form. It yields the AssetBundleRequest, then the loaded asset or null
            /// as its last value, which LoadAsyncImpl reads. It ends without yielding anything when
            /// no bundle is held or the bundle holds scenes.
            /// </summary>
            public IEnumerator LoadAssetAsync(AssetInfo assetInfo, Type type)
            {
                if (this.bundle == null)
                {
                    Log.ErrorFormat("Invalid asset bundle: {0}", this.info.Name);
                    yield break;
                }
                if (this.bundle.isStreamedSceneAssetBundle)
                {
                    yield break;
                }

                type = type ?? typeof(UnityEngine.Object);

                AssetBundleRequest request = this.bundle.LoadAssetAsync(assetInfo.AssetPathInBundle, type);
                yield return request;

                if (request.asset != null)
                {
                    this.strategy.OnAssetLoaded(this.info.Id, assetInfo.Id, request.asset);
                }
                yield return request.asset;
            }

            /// <summary>
            /// Loads the asset with all its sub-assets and completes the given handle with the
            /// array. The handle is completed with nothing when no bundle is held or the bundle
            /// holds scenes. A request that is already done is read without waiting a frame, and
            /// the whole array is reported to the strategy.
            /// </summary>
            public IEnumerator LoadAssetAsync(AssetInfo assetInfo, YieldHandle context)
            {
                if (this.bundle == null)
                {
                    Log.ErrorFormat("Invalid asset bundle: {0}", this.info.Name);
                    context.Complete();
                    yield break;
                }
                if (this.bundle.isStreamedSceneAssetBundle)
                {
                    context.Complete();
                    yield break;
                }

                AssetBundleRequest request = this.bundle.LoadAssetWithSubAssetsAsync(assetInfo.AssetPathInBundle);
                if (!request.isDone)
                {
                    yield return request;
                }
                UnityEngine.Object[] assets = request.allAssets;
                if (assets != null)
                {
                    this.strategy.OnAssetLoaded(this.info.Id, assetInfo.Id, assets);
                }
                context.Complete(assets);
            }

            #endregion
        }
    }
}

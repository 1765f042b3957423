/*
 * Brings the external asset bundles up to date from a remote server, one package at a time,
 * through a state machine run as coroutines. Initialize sets the shared static base URL, temp
 * folder and local version, and QueueUpdate then runs queued updaters one after another. Each
 * updater reads config.json and version.txt, compares the local and remote bundle databases, waits
 * in Confirm for Download(), and fetches missing bundles concurrently into the temp folder. It
 * then copies the changed bundles, version.txt and the database into the external path. Failures
 * go through TouchFailed, which parks the updater in Initial until Retry() or Skip().
 */
using CoreFoundation;
using CoreFoundation.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace CoreFoundation.Assets.Bundle
{
    public class BundleUpdater
    {
        /// <summary>
        /// Initial doubles as the failed state set by TouchFailed. New instances start in
        /// Detecting, and Update idles in Initial and Confirm until Retry, Download or Skip moves
        /// it on.
        /// </summary>
        private enum UpdateState : int
        {
            Initial,
            Skipped,
            Detecting,
            Confirm,
            Downloading,
            Completed,
        }

        /// <summary>
        /// JsonUtility fills the private serialized fields from config.json, and Default supplies
        /// values for any field a named channel leaves empty.
        /// </summary>
        [Serializable]
        private class UpdaterConfig
        {
            [SerializeField]
            private ChannelInfo @default = null;
            [SerializeField]
            private List<ChannelInfo> channels = new List<ChannelInfo>();

            public ChannelInfo Default
            {
                get { return @default; }
            }

            public List<ChannelInfo> Channels
            {
                get { return channels; }
            }

            /// <summary>
            /// Linear search by exact, case-sensitive name that returns the first match or null; on
            /// null, DownloadConfigFile keeps Default.
            /// </summary>
            public ChannelInfo GetChannel(string name)
            {
                for (int i = 0; i < channels.Count; i++)
                {
                    ChannelInfo channel = channels[i];
                    if (channel.Name == name)
                    {
                        return channel;
                    }
                }

                return null;
            }
        }

        [Serializable]
        private class ChannelInfo
        {
            [SerializeField]
            private string name = string.Empty;
            /// <summary>
            /// Kept as text so an empty value can be told apart from false, which lets Completion
            /// inherit it from Default.
            /// </summary>
            [SerializeField]
            private string enabled = string.Empty;
            [SerializeField]
            private string appVersion = string.Empty;
            [SerializeField]
            private string assetLocation = string.Empty;
            [SerializeField]
            private string appDownloadUrl = string.Empty;
            [SerializeField]
            private string serverAddress = string.Empty;
            /// <summary>
            /// Cache of the parsed enabled text, filled on the first read of Enabled or by
            /// Completion.
            /// </summary>
            private bool? enabledValue = null;

            public string Name
            {
                get { return name; }
            }

            public bool Enabled
            {
                get
                {
                    if (!enabledValue.HasValue)
                    {
                        bool value;
                        // Text that bool.TryParse rejects counts as enabled: "False" gives false,
                        // while missing text or "no" gives true.
                        enabledValue = bool.TryParse(enabled, out value) ? value : true;
                    }

                    return enabledValue.Value;
                }
            }

            public string AppVersion
            {
                get { return appVersion; }
            }

            public string AssetLocation
            {
                get { return assetLocation; }
            }

            public string AppDownloadUrl
            {
                get { return appDownloadUrl; }
            }

            public string ServerAddress
            {
                get { return serverAddress; }
            }

            /// <summary>
            /// Fills from info only the fields that are null or empty here, so a channel entry
            /// overrides just what it sets. Name is never inherited.
            /// </summary>
            public void Completion(ChannelInfo info)
            {
                if (string.IsNullOrEmpty(enabled))
                {
                    enabled = info.enabled;
                    enabledValue = info.Enabled;
                }
                if (string.IsNullOrEmpty(appVersion))
                {
                    appVersion = info.appVersion;
                }
                if (string.IsNullOrEmpty(assetLocation))
                {
                    assetLocation = info.assetLocation;
                }
                if (string.IsNullOrEmpty(appDownloadUrl))
                {
                    appDownloadUrl = info.appDownloadUrl;
                }
                if (string.IsNullOrEmpty(serverAddress))
                {
                    serverAddress = info.serverAddress;
                }
            }
        }

        /// <summary>
        /// Pauses every updater: Update idles, and DownloadBundleFiles stops starting new
        /// downloads, although downloads already running continue.
        /// </summary>
        public static bool PauseAll { get; set; } = false;
        /// <summary>
        /// When set, CollectBundleList skips the database comparison and downloads.
        /// CopyBundlesToProject then copies no bundles, because the change list was just cleared,
        /// and only records the remote version and database.
        /// </summary>
        public static bool SkipDownLoadBundle { get; set; } = false;


        private const string configFilename = "config.json";
        /// <summary>
        /// Overwritten by Initialize and read by the one-argument constructor.
        /// </summary>
        private static int defaultConcurrency = 5;
        /// <summary>
        /// Local version data from the loader, null until Initialize runs. QueueUpdate and Update
        /// refuse to work without it, and CopyBundlesToProject updates it through Change.
        /// </summary>
        private static BundleVersion version = null;
        private static string tempPath = string.Empty;
        private static string baseRemoteUrl = string.Empty;
        /// <summary>
        /// Non-null while QueueUpdateProcessor runs; QueueUpdate checks it to decide whether to
        /// start a processor.
        /// </summary>
        private static Coroutine queueCoroutine = null;
        private static Queue<BundleUpdater> updateQueue = new Queue<BundleUpdater>();

        public bool Pause { get; set; } = false;

        /// <summary>
        /// Raised with the total byte size still to download when the updater enters Confirm.
        /// </summary>
        public event Action<int> Detected;
        /// <summary>
        /// The first argument is 0 during the database stage and 1 during bundle downloads; the
        /// second is a 0..1 fraction.
        /// </summary>
        public event Action<int, float> Progressing;
        /// <summary>
        /// Passes the total missing bytes and the bytes downloaded so far.
        /// </summary>
        public event Action<float, float> UpdateInfoProgressing;
        public event Action<BundleUpdateError, string> Failed;
        public event Action Completed;
        public event Action BeginDownLoadEvent;

        private string realRemoteUrl = string.Empty;
        private string remoteVersion = string.Empty;
        /// <summary>
        /// Raw bytes of the remote database bundle, kept so CopyBundlesToProject can write them out
        /// after the bundles are in place.
        /// </summary>
        private byte[] remoteDBBytes = null;

        /// <summary>
        /// 0 is the base content, and an index n above 0 maps to bit n-1 of the package mask; for
        /// example, index 3 uses bit value 4 (1 &lt;&lt; 2).
        /// </summary>
        private int packageIndex = 0;
        /// <summary>
        /// Sum of the sizes of the bundles to download; UpdateProgress divides by it.
        /// </summary>
        private int missingSize = 0;
        private int concurrency = 5;

        private UpdateState state = UpdateState.Detecting;

        /// <summary>
        /// Bundles whose temp file is absent or has the wrong size; they are queued for download.
        /// </summary>
        private List<BundleInfo> missingList = new List<BundleInfo>();
        /// <summary>
        /// Every remote bundle that differs from the local data; all of these are copied into place
        /// at the end, downloaded now or not.
        /// </summary>
        private List<BundleInfo> changedList = new List<BundleInfo>();

        private Queue<BundleDownloadInfo> downloadQueue = new Queue<BundleDownloadInfo>();
        /// <summary>
        /// DownloadBundleFile moves entries from downloadingList to downloadedList, and
        /// OnDownloadBundleFailed clears both lists.
        /// </summary>
        private List<BundleDownloadInfo> downloadingList = new List<BundleDownloadInfo>();
        private List<BundleDownloadInfo> downloadedList = new List<BundleDownloadInfo>();

        

        public BundleUpdater(int packageIndex = 0)
        {
            this.packageIndex = packageIndex;
            concurrency = defaultConcurrency;
        }

        /// <summary>
        /// concurrency must be at least 1. With 0, DownloadBundleFiles always takes its waiting
        /// branch and starts nothing.
        /// </summary>
        public BundleUpdater(int packageIndex, int concurrency)
        {
            this.packageIndex = packageIndex;
            this.concurrency = concurrency;
        }

        // auditUrl, the address of a store-review state, is taken and not used: no file here reads that state.
        public static void Initialize(BundleLoader loader, string url, int concurrency, string auditUrl = null)
        {
            // Downloads are staged under temporaryCachePath/Updater. A failure to create the
            // folder is only logged, because DownloadBundleFile creates missing directories before
            // writing.
            tempPath = IOHelper.Combine(Application.temporaryCachePath, "Updater");
            try
            {
                IOHelper.CreateDirectory(tempPath);
            }
            catch (Exception ex)
            {
                CoreFoundation.Log.Error(ex.Message);
            }

            version = loader.Version;
            defaultConcurrency = concurrency;

            // The remote root is url/PlatformName, so each platform reads its own config.json.
            baseRemoteUrl = IOHelper.Combine(url, Launcher.Platform.PlatformName);
            baseRemoteUrl = IOHelper.AdjustUrl(baseRemoteUrl);
        }

        public static bool QueueUpdate(BundleUpdater updater)
        {
            // Refuses to queue before Initialize has supplied the local version.
            if (version == null || updater == null)
            {
                return false;
            }

            // Only updaters still waiting are compared. The one being processed was already
            // dequeued, so a second updater for that same package is accepted.
            foreach (BundleUpdater item in updateQueue)
            {
                if (item.packageIndex == updater.packageIndex)
                {
                    return false;
                }
            }

            // With no processor running, it starts one; otherwise the running processor reaches
            // the new entry when its loop gets there.
            if (queueCoroutine == null)
            {
                updateQueue.Clear();
                updateQueue.Enqueue(updater);
                queueCoroutine = App.StartCoroutine(QueueUpdateProcessor());
            }
            else
            {
                updateQueue.Enqueue(updater);
            }

            return true;
        }

        private static IEnumerator QueueUpdateProcessor()
        {
            // Each updater's Update is stepped until it yields a CoroutineState or ends, and plain
            // values such as null or WWW are passed on to Unity. A failed updater waiting in
            // Initial yields only null, so it holds the queue until Retry or Skip is called.
            while (updateQueue.Count > 0)
            {
                BundleUpdater updater = updateQueue.Dequeue();
                var iter = updater.Update();
                while (iter.MoveNext())
                {
                    if (iter.Current.Is<CoroutineState>())
                    {
                        break;
                    }

                    yield return iter.Current;
                }
            }

            // Clearing this lets the next QueueUpdate start a fresh processor.
            queueCoroutine = null;
        }

        public IEnumerator Update()
        {
            CoreFoundation.Log.Error("PWTest:BundleUpData:Update : " + state);
            // Without Initialize there is no local version, so Completed fires and Failed is
            // yielded, which QueueUpdateProcessor takes as the end of this updater.
            if (version == null)
            {
                Completed?.Invoke();
                yield return CoroutineState.Failed;
            }
            while (state != UpdateState.Completed)
            {
                CoreFoundation.Log.Error("PWTest:BundleUpData:Update 111 : " + state);
                // These states idle one frame at a time; Retry, Download or Skip, called from
                // outside, moves the state on.
                if (PauseAll || Pause || state == UpdateState.Initial || state == UpdateState.Confirm)
                {
                    yield return null;
                }
                else if (state == UpdateState.Skipped)
                {
                    // Reached after Skip(): Completed fires and the yielded Skipped makes
                    // QueueUpdateProcessor drop this updater.
                    Completed?.Invoke();
                    yield return CoroutineState.Skipped;
                }
                else if (state == UpdateState.Detecting)
                {
                    // A child reports its result by yielding a CoroutineState. Skipped is passed
                    // upward after raising Completed, while Failed just ends this inner loop
                    // because TouchFailed already set Initial. Since the child is not advanced
                    // after Failed, and QueueUpdateProcessor stops after Skipped, code after those
                    // yields in the child does not run.
                    var iter = DownloadConfigFile();
                    while (iter.MoveNext())
                    {
                        if (!iter.Current.Is<CoroutineState>())
                        {
                            yield return iter.Current;
                            continue;
                        }
                        CoroutineState state = (CoroutineState)iter.Current;
                        if (state == CoroutineState.Skipped)
                        {
                            Completed?.Invoke();
                            yield return iter.Current;
                            continue;
                        }
                        break;
                    }
                    // The loop's local named state shadows the field. this.state is Initial only
                    // when DownloadConfigFile failed through TouchFailed, and then the database
                    // comparison is skipped.
                    if (this.state != UpdateState.Initial)
                    {
                        iter = CollectBundleList();
                        while (iter.MoveNext())
                        {
                            if (!iter.Current.Is<CoroutineState>())
                            {
                                yield return iter.Current;
                                continue;
                            }
                            CoroutineState state = (CoroutineState)iter.Current;
                            if (state == CoroutineState.Skipped)
                            {
                                Completed?.Invoke();
                                yield return iter.Current;
                                continue;
                            }
                            break;
                        }
                    }
                }
                else if (state == UpdateState.Downloading)
                {
                    // On success DownloadBundleFiles sets Completed, which ends the outer loop; on
                    // failure the state is Initial and the loop waits.
                    var iter = DownloadBundleFiles();
                    while (iter.MoveNext())
                    {
                        if (!iter.Current.Is<CoroutineState>())
                        {
                            yield return iter.Current;
                            continue;
                        }
                        CoroutineState state = (CoroutineState)iter.Current;
                        if (state == CoroutineState.Skipped)
                        {
                            Completed?.Invoke();
                            yield return iter.Current;
                            continue;
                        }
                        break;
                    }
                }
            }
            CoreFoundation.Log.Error("PWTest:BundleUpData:Update end");
        }

        /// <summary>
        /// Allowed in any state. Update acts on it only when its outer loop next checks the state,
        /// which happens after a running stage finishes.
        /// </summary>
        public void Skip()
        {
            state = UpdateState.Skipped;
        }

        /// <summary>
        /// Only valid after a failure, and it restarts from the config download.
        /// </summary>
        public bool Retry()
        {
            if (state != UpdateState.Initial)
            {
                return false;
            }

            state = UpdateState.Detecting;
            return true;
        }

        /// <summary>
        /// Only valid in Confirm, after Detected reported a non-zero size.
        /// </summary>
        public bool Download()
        {
            if (state != UpdateState.Confirm)
            {
                return false;
            }

            state = UpdateState.Downloading;
            return true;
        }

        private IEnumerator DownloadConfigFile()
        {
            // config.json sits directly under the platform root, whereas later files use the
            // channel's asset location.
            string configUrl = IOHelper.Combine(baseRemoteUrl, IOHelper.AdjustUrl(configFilename));

            while (!Caching.ready)
            {
                yield return null;
            }

            WWW www = new WWW(configUrl);
            CoreFoundation.Log.ErrorFormat("PWTest:BundleUpdata:DownloadConfigFile : configUrl :" + configUrl);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                CoreFoundation.Log.ErrorFormat("{0}\n{1}", www.error, configUrl);
                TouchFailed(BundleUpdateError.DownloadConfig, configUrl);
                www.Dispose();
                www = null;
                yield return CoroutineState.Failed;
            }

            string configContent = www.text;
            www.Dispose();

            UpdaterConfig updaterConfig = JsonUtility.FromJson<UpdaterConfig>(configContent);
            ChannelInfo channelInfo = updaterConfig.Default;
            // A ChannelName app argument selects a named channel, whose empty fields are then
            // filled from Default. An unknown name leaves Default in use as it is.
            string channelName = App.GetAppArg("ChannelName");
            if (!string.IsNullOrEmpty(channelName))
            {
                ChannelInfo channel = updaterConfig.GetChannel(channelName);
                if (channel != null)
                {
                    channelInfo = channel;
                    channelInfo.Completion(updaterConfig.Default);
                }
            }

            // A non-empty server address is passed to the launcher's app arguments when allowed,
            // even if the channel later proves disabled.
            if(!string.IsNullOrEmpty(channelInfo.ServerAddress))
            {
                if (Launcher.CanSetAppArg)
                {
                    Launcher.SetAppArg("ServerAddress", channelInfo.ServerAddress);
                }
            }

            if (!channelInfo.Enabled)
            {
                Log("Skipped, The updater is disabled!");
                yield return CoroutineState.Skipped;
            }

            // If the installed app is older than the channel's app version, the update fails with
            // AppExpired and the app download URL as its message.
            ulong localAppVersion = BundleVersion.ToNumber(Application.version);
            ulong remoteAppVersion = BundleVersion.ToNumber(channelInfo.AppVersion);
            if (localAppVersion < remoteAppVersion)
            {
                TouchFailed(BundleUpdateError.AppExpired, channelInfo.AppDownloadUrl);
                yield return CoroutineState.Failed;
            }

            string assetLocation = channelInfo.AssetLocation;
            // An absolute URL is used as is; any other location is taken as relative to the
            // platform root.
            if (StringHelper.CheckIsUrl(assetLocation))
            {
                realRemoteUrl = assetLocation;
            }
            else
            {
                realRemoteUrl = IOHelper.Combine(baseRemoteUrl, IOHelper.AdjustUrl(assetLocation));
            }
            Log("Remote Url: {0}", realRemoteUrl);

            while (!Caching.ready)
            {
                yield return null;
            }

            string versionUrl = RemoteUrl("version.txt");
            www = new WWW(versionUrl);
            CoreFoundation.Log.ErrorFormat("PWTest:BundleUpdata:DownloadConfigFile : versionUrl :" + versionUrl);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                CoreFoundation.Log.ErrorFormat("{0}\n{1}", www.error, versionUrl);
                TouchFailed(BundleUpdateError.DownloadConfig, versionUrl);
                www.Dispose();
                www = null;
                yield return CoroutineState.Failed;
            }

            // The BOM is stripped so the version text converts cleanly to a number.
            string versionContent = StringHelper.TrimBom(www.text, Encoding.UTF8);
            www.Dispose();

            Log("Remote Version: {0}", versionContent);

            ulong localAssetVersion = BundleVersion.ToNumber(version.Version);
            ulong remoteAssetVersion = BundleVersion.ToNumber(versionContent);

            // Skipping needs an up-to-date asset version and, for a package updater, the package's
            // bit already in the local mask. For example, packageIndex 2 with mask 1 still
            // proceeds when the versions match, because 1 & 2 is 0.
            if (localAssetVersion >= remoteAssetVersion
                && (packageIndex == 0 ||     (version.PackageMask & (1 << (packageIndex - 1))) != 0))
            {
                Log("Skipped, The version is up to date!");
                yield return CoroutineState.Skipped;
            }

            // Stored for CopyBundlesToProject, which writes it to version.txt.
            remoteVersion = versionContent;
        }

        private IEnumerator CollectBundleList()
        {
            missingList.Clear();
            changedList.Clear();
            BundleDatabase localDB = null;
            // The local database fills progress 0 to 0.5 and the remote one 0.5 to 1. Each child
            // yields the database object itself, which is picked out by its type.
            var iter = LoadLocalDBFile(0, 0.5f);
            while (iter.MoveNext())
            {
                if (iter.Current.Is<BundleDatabase>())
                {
                    localDB = iter.Current as BundleDatabase;
                    break;
                }

                yield return iter.Current;
            }

            BundleDatabase remoteDB = null;
            iter = DownloadRemoteDBFile(0.5f, 1.0f);
            while (iter.MoveNext())
            {
                if (iter.Current.Is<BundleDatabase>())
                {
                    remoteDB = iter.Current as BundleDatabase;
                    break;
                }

                yield return iter.Current;
            }

            if(SkipDownLoadBundle)
            {
                if (CopyBundlesToProject())
                {
                    Log("Skipped, There is no changed in bundles!");
                    yield return CoroutineState.Skipped;
                }else
                {
                    yield return CoroutineState.Failed;
                }

                yield break;
            }
            BundleInfo[] localBundles = localDB.BundleInfos;
            BundleInfo[] remoteBundles = remoteDB.BundleInfos;

            // 将本地Bundle信息以ID建立索引
            Dictionary<int, BundleInfo> localBundleDict = new Dictionary<int, BundleInfo>();
            // Dictionary.Add throws on a duplicate Id in the local database.
            for (int i = 0; i < localBundles.Length; i++)
            {
                BundleInfo localBundle = localBundles[i];
                localBundleDict.Add(localBundle.Id, localBundle);
            }

            // 先将Remote上面比Local新的Bundle丢进去Missing
            int totalFileLength = 0;
            for (int i = 0; i < remoteBundles.Length; i++)
            {
                BundleInfo remoteBundle = remoteBundles[i];
                // A bundle of a package whose bit is clear in the local mask is taken only by that
                // package's updater, and it always counts as changed without a local comparison.
                // Base bundles and bundles of installed packages are compared by Id and Version.
                if(remoteBundle.PackageIndex != 0 && (version.PackageMask & (1 << (remoteBundle.PackageIndex - 1))) == 0)
                {
                    if(remoteBundle.PackageIndex != packageIndex)
                        continue;

                    changedList.Add(remoteBundle);
                    string tempPath = TempPath(remoteBundle.Name + ".bundle");
                    // A temp file of exactly the remote size is treated as already downloaded, so
                    // an interrupted update resumes. For example, with bundles of 100 and 250
                    // bytes where the 100-byte one is in temp, missingSize becomes 250.
                    if (File.Exists(tempPath))
                    {
                        FileInfo fileInfo = new FileInfo(tempPath);
                        if (fileInfo.Length == remoteBundle.Size)
                        {
                            continue;
                        }
                    }
                    totalFileLength += remoteBundle.Size;
                    missingList.Add(remoteBundle);
                }
                else
                {
                    BundleInfo localBundle = null;
                    localBundleDict.TryGetValue(remoteBundle.Id, out localBundle);
                    if (localBundle == null || localBundle.Version != remoteBundle.Version)
                    {
                        changedList.Add(remoteBundle);
                        string tempPath = TempPath(remoteBundle.Name + ".bundle");
                        if (File.Exists(tempPath))
                        {
                            FileInfo fileInfo = new FileInfo(tempPath);
                            if (fileInfo.Length == remoteBundle.Size)
                            {
                                continue;
                            }
                        }
                        totalFileLength += remoteBundle.Size;
                        missingList.Add(remoteBundle);
                    }
                    localBundle = null;
                }
            }

            missingSize = totalFileLength;
            // Three outcomes: nothing changed gives Skipped; bytes left to fetch give Confirm plus
            // Detected(size), then a wait for Download(); everything already in temp is copied
            // straight into place.
            if (changedList.Count == 0)
            {
                Log("Skipped, There is no changed in bundles!");
                yield return CoroutineState.Skipped;
            }
            else if (totalFileLength != 0)
            {
                state = UpdateState.Confirm;
                Detected?.Invoke(totalFileLength);
            }
            else
            {
                if(CopyBundlesToProject())
                {
                    Log("Skipped, There is no changed in bundles!");
                    yield return CoroutineState.Skipped;
                }else
                {
                    yield return CoroutineState.Failed;
                }
            }
        }

        private IEnumerator LoadLocalDBFile(float beginProgress, float endProgress)
        {
            string localDBUrl = string.Empty;
            // Reads the external database when the local version is marked External, and the
            // built-in one otherwise.
            if(version.External)
                localDBUrl = IOHelper.ExternalUrl("database.bundle");
            else
                localDBUrl = IOHelper.BuiltinUrl("database.bundle");

            while (!Caching.ready)
            {
                yield return null;
            }

            WWW www = new WWW(localDBUrl);
            CoreFoundation.Log.Error("PWTest:BundleUpdata:LoadLocalDBFile : localDBUrl :" + localDBUrl);
            while (!www.isDone)
            {
                // Maps the request's 0..1 progress into the given range; for example, 0.5 + 0.4 ×
                // (1 − 0.5) = 0.7 for the remote database.
                Progressing?.Invoke(0, beginProgress + www.progress * (endProgress - beginProgress));
                yield return null;
            }
            CoreFoundation.Log.Error("PWTest:BundleUpdata:LoadLocalDBFile end");
            BundleDatabase dataBase = null;
            if (!string.IsNullOrEmpty(www.error))
            {
                CoreFoundation.Log.ErrorFormat("{0}\n{1}", www.error, localDBUrl);
                TouchFailed(BundleUpdateError.LoadConfig, localDBUrl);
                www.Dispose();
                yield return CoroutineState.Failed;
            }
            else
            {
                Progressing?.Invoke(0, endProgress);
                // Unload(false) frees the bundle but keeps the loaded database object usable.
                dataBase = www.assetBundle.LoadAsset<BundleDatabase>("database");
                www.assetBundle.Unload(false);
                www.Dispose();
            }
            if (dataBase == null)
            {
                CoreFoundation.Log.ErrorFormat("Failed to load database: {0}", localDBUrl);
                TouchFailed(BundleUpdateError.LoadConfig, localDBUrl);
                yield return CoroutineState.Failed;
            }
            dataBase.Prepare();
            yield return dataBase;
        }

        private IEnumerator DownloadRemoteDBFile(float beginProgress, float endProgress)
        {
            string remoteDBUrl = RemoteUrl("database.bundle");
            while (!Caching.ready)
            {
                yield return null;
            }

            WWW www = new WWW(remoteDBUrl);
            CoreFoundation.Log.Error("PWTest:BundleUpdata:DownloadRemoteDBFile : remoteDBUrl :" + remoteDBUrl);
            while (!www.isDone)
            {
                Progressing?.Invoke(0, beginProgress + www.progress * (endProgress - beginProgress));
                yield return null;
            }
            if (!string.IsNullOrEmpty(www.error))
            {
                CoreFoundation.Log.ErrorFormat("{0}\n{1}", www.error, remoteDBUrl);
                TouchFailed(BundleUpdateError.DownloadConfig, remoteDBUrl);
                www.Dispose();
                www = null;
                yield return CoroutineState.Failed;
            }
            Progressing?.Invoke(0, endProgress);
            // Kept before the bundle is unloaded, so the exact remote file can be written later.
            remoteDBBytes = www.bytes;
            BundleDatabase databse = www.assetBundle.LoadAsset<BundleDatabase>("database");
            www.assetBundle.Unload(false);
            www.Dispose();
            if (databse == null)
            {
                CoreFoundation.Log.ErrorFormat("Failed to load database: {0}", remoteDBUrl);
                TouchFailed(BundleUpdateError.DownloadConfig, remoteDBUrl);
                yield return CoroutineState.Failed;
            }
            databse.Prepare();
            yield return databse;
        }

        private IEnumerator DownloadBundleFiles()
        {
            BeginDownLoadEvent?.Invoke();
            // Each missing bundle becomes one queued download.
            for (int i = 0; i < missingList.Count; i++)
            {
                BundleDownloadInfo downloadInfo = new BundleDownloadInfo(missingList[i]);
                downloadQueue.Enqueue(downloadInfo);
            }

            while (true)
            {
                // At the concurrency limit, progress is refreshed each frame until a slot frees
                // up.
                if (downloadingList.Count >= concurrency)
                {
                    UpdateProgress();
                    yield return null;
                    continue;
                }

                if (downloadQueue.Count > 0)
                {
                    // Pause only holds back new downloads; those already started keep running.
                    if (PauseAll || Pause)
                    {
                        yield return null;
                        continue;
                    }

                    BundleDownloadInfo downloadInfo = downloadQueue.Dequeue();
                    downloadingList.Add(downloadInfo);

                    // Each download runs as its own coroutine. The iterator is stored so
                    // OnDownloadBundleFailed can stop it.
                    var iter = DownloadBundleFile(downloadInfo);
                    downloadInfo.iter = iter;
                    App.StartCoroutine(iter);
                }
                else if (downloadingList.Count > 0)
                {
                    UpdateProgress();
                    yield return null;
                }
                else
                {
                    // Ends when the queue and the running list are both empty, which also happens
                    // right after OnDownloadBundleFailed clears them.
                    break;
                }
            }

            // A failed download went through TouchFailed, so Initial here means the batch failed.
            // Update stops on the yielded Failed and waits for Retry.
            if (state == UpdateState.Initial)
            {
                yield return CoroutineState.Failed;
            }

            // Changed bundles are copied and the version recorded only after every download
            // succeeded. Success sets Completed, which ends Update's loop.
            if (!CopyBundlesToProject())
            {
                yield return CoroutineState.Failed;
            }else
            {
                state = UpdateState.Completed;
                Completed?.Invoke();
            }
        }

        private IEnumerator DownloadBundleFile(BundleDownloadInfo downloadInfo)
        {
            BundleInfo bundleInfo = downloadInfo.info;
            string bundleUrl = RemoteUrl(bundleInfo.Name + ".bundle");
            UnityWebRequest request = UnityWebRequest.Get(bundleUrl);
            // UnityWebRequest.timeout is in seconds.
            request.timeout = 20;
            yield return request.Send();

            // If a sibling download failed while this one was in flight, the lists were cleared,
            // so this result is dropped without raising another failure.
            if (!downloadingList.Contains(downloadInfo))
            {
                request.Dispose();
                yield return CoroutineState.Failed;
            }
            byte[] bytes = null;
            // A transport error or an HTTP status of 400 or higher counts as a failure.
            if (request.isError || request.responseCode >= 400)
            {
                TouchFailed(BundleUpdateError.DownloadBundle, bundleUrl);
                OnDownloadBundleFailed(bundleInfo);
                request.Dispose();
                yield return CoroutineState.Failed;
            }
            else
            {
                bytes = request.downloadHandler.data;
                request.Dispose();
            }

            bool hasException = false;
            try
            {
                string tempPath = TempPath(bundleInfo.Name + ".bundle");
                string tempDir = IOHelper.GetDirectory(tempPath);
                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }

                // WriteAllBytes replaces any partial temp file left by an earlier attempt.
                File.WriteAllBytes(tempPath, bytes);
            }
            catch (Exception ex)
            {
                hasException = true;
                CoreFoundation.Log.Exception(ex);
            }

            if (hasException)
            {
                TouchFailed(BundleUpdateError.SaveBundle, bundleInfo.Name + ".bundle");
                OnDownloadBundleFailed(bundleInfo);
                yield return CoroutineState.Failed;
            }

            // Moving the entry frees a concurrency slot and counts its full size in the progress.
            downloadingList.Remove(downloadInfo);
            downloadedList.Add(downloadInfo);
            UpdateProgress();
        }

        /// <summary>
        /// Stops every running sibling and empties all three collections, which ends
        /// DownloadBundleFiles' loop. The next Retry rebuilds the missing list, and files already
        /// in temp are reused when their size matches.
        /// </summary>
        private void OnDownloadBundleFailed(BundleInfo bundleInfo)
        {
            for (int i = 0; i < downloadingList.Count; i++)
            {
                BundleDownloadInfo downloadInfo = downloadingList[i];
                downloadInfo.www?.Dispose();
                if (downloadInfo.iter != null)
                {
                    App.StopCoroutine(downloadInfo.iter);
                }
            }

            downloadingList.Clear();
            downloadedList.Clear();
            downloadQueue.Clear();
        }

        private bool CopyBundlesToProject()
        {
            List<string> delete = new List<string>();
            // While BundleBGDownLoad.IsOpen is set, bundles are neither copied nor removed from
            // temp; only version.txt and the database are written.
            if (!BundleBGDownLoad.IsOpen)
            {
                // Works on a copy of changedList, copying each changed bundle from temp over the
                // external file. The first failure returns false before the version is written.
                List<BundleInfo> changed = new List<BundleInfo>(changedList);
                while (changed.Count > 0)
                {
                    BundleInfo info = changed[0];
                    changed.RemoveAt(0);

                    string assetPath = info.Name + ".bundle";
                    string tempBundlePath = TempPath(assetPath);
                    string bundlePath = IOHelper.ExternalPath(assetPath);
                    try
                    {
                        IOHelper.CreateDirectory(bundlePath);
                        File.Copy(tempBundlePath, bundlePath, true);

                        delete.Add(tempBundlePath);
                    }
                    catch (Exception ex)
                    {
                        CoreFoundation.Log.Exception(ex);
                        TouchFailed(BundleUpdateError.SaveBundle, assetPath);
                        return false;
                    }
                }
            }
            try
            {
                // The version and database are written only after all bundles, so an earlier
                // failure leaves the old version recorded and the update is detected again next
                // time.
                string versionPath = IOHelper.ExternalPath("version.txt");
                int packageMask = version.PackageMask;
                if (packageIndex != 0)
                {
                    // For example, mask 1 with packageIndex 3 becomes 1 | 4 = 5.
                    packageMask |= 1 << (packageIndex - 1);
                }

                version.Change(remoteVersion, packageMask, true);
                Debug.LogError("PWTest:BundleUpdater:CopyBundlesToProject  : " + remoteVersion + " packageMask :" + packageMask);
                // version.txt holds the version on the first line and the decimal mask on the
                // second.
                File.WriteAllText(versionPath, remoteVersion + "\n" + packageMask);

                string dbPath = IOHelper.ExternalPath("database.bundle");
                File.WriteAllBytes(dbPath, remoteDBBytes);
            }
            catch (Exception ex)
            {
                CoreFoundation.Log.Exception(ex);
                TouchFailed(BundleUpdateError.SaveBundle, ex.Message);
                return false;
            }
            if (!BundleBGDownLoad.IsOpen)
            {
                try
                {
                    // Temp files are deleted only once the version and database are saved. Errors
                    // here are only logged, because the update has already succeeded.
                    for (int i = 0; i < delete.Count; i++)
                    {
                        File.Delete(delete[i]);
                    }

                    IOHelper.DeleteEmptyDirectory(tempPath);
                }
                catch (Exception ex)
                {
                    CoreFoundation.Log.Exception(ex);
                }
            }


            return true;
        }

        /// <summary>
        /// Adds the full sizes of finished bundles to the partial progress of running ones that
        /// have www set. For example, finished bundles of 300 and 200 against a missingSize of 1000
        /// give 0.5. missingSize is non-zero here, because the download stage is reached only
        /// through Confirm.
        /// </summary>
        private void UpdateProgress()
        {
            if (Progressing == null)
            {
                return;
            }

            float downloadedSize = 0;
            for (int i = 0; i < downloadedList.Count; i++)
            {
                downloadedSize += downloadedList[i].info.Size;
            }

            for (int i = 0; i < downloadingList.Count; i++)
            {
                BundleDownloadInfo downloadInfo = downloadingList[i];
                if (downloadInfo.www != null)
                {
                    downloadedSize += downloadInfo.www.progress * downloadInfo.info.Size;
                }
            }

            Progressing(1, downloadedSize / missingSize);

            UpdateInfoProgressing?.Invoke(missingSize, downloadedSize);
        }

        /// <summary>
        /// The state becomes Initial before Failed is raised, so a handler can call Retry() from
        /// inside the event.
        /// </summary>
        internal void TouchFailed(BundleUpdateError error, string message)
        {
            state = UpdateState.Initial;
            Failed?.Invoke(error, message);
        }

        /// <summary>
        /// Relative to realRemoteUrl, which stays empty until DownloadConfigFile has read the
        /// channel's asset location.
        /// </summary>
        private string RemoteUrl(string assetPath)
        {
            assetPath = IOHelper.AdjustUrl(assetPath);
            return IOHelper.Combine(realRemoteUrl, assetPath);
        }

        /// <summary>
        /// Static, so every updater stages its files in the same shared temp folder.
        /// </summary>
        private static string TempPath(string assetPath)
        {
            assetPath = IOHelper.AdjustPath(assetPath);
            return IOHelper.Combine(tempPath, assetPath);
        }

        private static void Log(string format, params object[] args)
        {
            CoreFoundation.Log.InfoFormat("<color=#7FFFD4>[Updater]</color> " + format, args);
        }
    }

}

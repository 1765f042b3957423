/*
 * Downloads asset bundles in the background, one at a time, into external storage, and records
 * each finished bundle's name hash in a text file so that later launches skip it. Initialize loads
 * that record into loadedList and then starts DownLoadBundleFiles as a coroutine.
 * DownLoadBundleFiles first runs InitDatabase to fill the static prepareLoadList queue, then waits
 * for BeginBGDownLoad and drains the queue through DownloadBundleFile. DownloadBundleFile retries,
 * resumes after timeouts with a Range header, and either writes the file plus its record line or
 * hands the item to DownLoadBundleFail. Failed items sit in failDownloadList until
 * RetryBGDownLoadBundle puts them back on the queue; the static fields are shared by every
 * instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using UnityEngine.Networking;

using CoreFoundation.Helpers;
namespace CoreFoundation.Assets.Bundle
{
    /// <summary>
    /// Carries one queued BundleInfo through a download; DownloadBundleFile sets errCode to succeed
    /// or to an error kind, and DownLoadBundleFail and GetFailData report it.
    /// </summary>
    public class BundleDownloadInfo
    {
        public IEnumerator iter;
        public BundleInfo info;
        public WWW www;
        public BundleDownLoadError errCode;
        public BundleDownloadInfo(BundleInfo info)
        {
            this.www = null;
            this.iter = null;
            // Starts at def and stays there until a download attempt ends in success or failure.
            this.errCode = BundleDownLoadError.def;
            this.info = info;
        }
    }
    public class BundleBGDownLoad
    {
        private BundleDatabase database = null;
        private BundleVersion version = null;
        private BundleLoader loader = null;
        private Dictionary<int, BundleInfo> loadedBundleInfoList = new Dictionary<int, BundleInfo>();
        /// <summary>
        /// Holds the item currently being downloaded; entries are removed on success and in
        /// DownLoadBundleFail.
        /// </summary>
        private List<BundleDownloadInfo> downloadingList = new List<BundleDownloadInfo>();
        /// <summary>
        /// Queue size at the end of InitDatabase; it is the denominator of every "remaining/total"
        /// progress string.
        /// </summary>
        private int downLoadCount = 0;
        /// <summary>
        /// Bundles still to fetch, in order: UseABList entries first, then the rest of the
        /// database; RetryBGDownLoadBundle adds failed items back to the end.
        /// </summary>
        private static Queue<BundleInfo> prepareLoadList = new Queue<BundleInfo>();

        /// <summary>
        /// While true, DownloadBundleFile cancels any running request and waits; when it turns
        /// false, the same bundle restarts from the bytes already held.
        /// </summary>
        public static bool Abort { set; get; } = false;
        /// <summary>
        /// The download loop idles after InitDatabase until this is set, so the queue can be built
        /// early and fetching started later.
        /// </summary>
        public static bool BeginBGDownLoad { get; set; } = false;

        /// <summary>
        /// Maps a bundle name hash to true once it is recorded in the loader file, or to false
        /// while it is queued; hashes that are absent are unknown.
        /// </summary>
        private static Dictionary<int, bool> loadedList = new Dictionary<int, bool>();
        /// <summary>
        /// Failed items wait here; while the list is non-empty the main loop keeps polling instead
        /// of exiting.
        /// </summary>
        private static List<BundleDownloadInfo> failDownloadList = new List<BundleDownloadInfo>();
        /// <summary>
        /// Counts failures since the last retry; a write or exception failure adds 10 on top of the
        /// usual 1.
        /// </summary>
        private static int failCount = 0;
        /// <summary>
        /// Set once failCount passes 10; the main loop then only sleeps until RetryBGDownLoadBundle
        /// clears it.
        /// </summary>
        private static bool failMark = false;

        /// <summary>
        /// bundle的下载地址
        /// </summary>
        private static string downloadURL = "http://203.0.113.10:10083/android/default/";

        /// <summary>
        /// 实际上要使用，对应的远程地址
        /// </summary>
        private static string realRemoteUrl = string.Empty;
        
        /// <summary>
        /// 文件保存的外部路径
        /// </summary>
        private static string loadedFilePath = string.Empty;

        /// <summary>
        /// 保存已加载对象的文本文件名，不含格式
        /// </summary>
        private static string loadedFileName = "ZL_Loader";

        /// <summary>
        /// 是否加载主bundle
        /// </summary>
        private static bool loadBundleByMain = true;

        /// <summary>
        /// 是否开启
        /// </summary>
        private static bool isOpen = false;

        /// <summary>
        /// 是否3G，4G下载
        /// </summary>
        private static bool downLoadByCarrierData = true;
        
        /// <summary>
        /// 是否强制重拷bundle
        /// </summary>
        private static bool isCopyUsedBundle = false; 
        

        /// <summary>
        /// 是否使用远程加载
        /// </summary>
        public static bool LoadBundleByMain
        {
            get { return loadBundleByMain; }
            set { loadBundleByMain = value; }
        }

        /// <summary>
        /// bundle的下载地址
        /// </summary>
        public static string DownloadURL
        {
            get { return downloadURL; }
            set { downloadURL = value; }
        }

        /// <summary>
        /// 是否开始下载
        /// </summary>
        public static bool IsOpen
        {
            get { return isOpen; }
            set { isOpen = value; }
        }

        /// <summary>
        /// 是否3G，4G下载
        /// </summary>
        public static bool DownLoadByCarrierData
        {
            get { return downLoadByCarrierData; }
            set { downLoadByCarrierData = value; }
        }

        /// <summary>
        /// 是否允许强制重拷bundle
        /// </summary>
        public static bool IsCopyUsedBundle
        {
            get { return isCopyUsedBundle; }
            set { isCopyUsedBundle = value; }
        }

        /// <summary>
        /// 保存已加载对象的文本文件路径
        /// </summary>
        public static string LoadedFilePath
        {
            get
            {
                // The path is resolved lazily; on platforms GetLoaderPath does not handle it stays
                // empty, so every read tries again and returns an empty string.
                if (loadedFilePath == string.Empty)
                {
                    GetLoaderPath(loadedFileName);
                }
                return loadedFilePath;
            }
            set { loadedFilePath = value; }
        }

        /// <summary>
        /// Returns the live queue itself, so callers can see and change pending items.
        /// </summary>
        public static Queue<BundleInfo> PrepareLoadList
        {
            get
            {
                return prepareLoadList;
            }
        }
        /// <summary>
        /// Raised with "remaining/total", e.g. "120/500" when 120 of 500 queued bundles are still
        /// waiting.
        /// </summary>
        public static event Action<string> Completed;

        /// <summary>
        /// Raised with failCount followed directly by every failed name and error code, with no
        /// separators.
        /// </summary>
        public static event Action<string> Failed;

        /// <summary>
        /// Raised once per failed bundle with its name and the error kind stored on its
        /// BundleDownloadInfo.
        /// </summary>
        public static event Action<string, BundleDownLoadError> BGDownLoadBundleFailEvent;

        /// <summary>
        /// 初始化下载器
        /// </summary>
        public IEnumerator Initialize()
        {
            // Does nothing unless OpenBGDownLoadBunlde (or IsOpen) enabled downloading first;
            // AssetManager.Loader must be a BundleLoader, because its Database and Version are
            // read here.
            if (IsOpen)
            {
                loader = AssetManager.Loader as BundleLoader;
                this.database = loader.Database;
                this.version = this.loader.Version;

                realRemoteUrl = downloadURL;
                // Loads the on-disk record before any queue is built, so InitDatabase can skip
                // bundles already downloaded.
                InitLoaderData();
                // Waits one frame before the download coroutine starts.
                yield return null;
                StarUpdate();
            }
        }

        /// <summary>
        ///  打开下载器
        /// </summary>
        /// <param name="url"></param>
        /// <param name="carrierData"></param>
        public static void OpenBGDownLoadBunlde(string url, bool carrierData)
        {
            // Enables the downloader and sets its URL and mobile-data policy; it must run before
            // Initialize, which checks IsOpen.
            IsOpen = true;
            downloadURL = url;
            downLoadByCarrierData = carrierData;
            // Also sets the updater's SkipDownLoadBundle flag.
            BundleUpdater.SkipDownLoadBundle = true;
        }

        public void StarUpdate()
        {
            App.StartCoroutine(DownLoadBundleFiles);
        }

        /// <summary>
        /// Builds a remote URL from the current downloadURL; the path is adjusted first so it uses
        /// forward slashes.
        /// </summary>
        public static string RemoteUrl(string assetPath)
        {
            assetPath = IOHelper.AdjustUrl(assetPath);
            // 远程地址必然要是斜杠的
            return IOHelper.Combine(downloadURL, assetPath);
        }

        /// <summary>
        /// Returns true only for hashes recorded as downloaded; queued (false) and unknown hashes
        /// both return false.
        /// </summary>
        public static bool isLoad(int nameHash)
        {
            var loaded = false;
            if (loadedList.TryGetValue(nameHash, out loaded))
            {
                return loaded;
            }
            return false;
        }

        public static bool NeedDownLoad()
        {
            if (prepareLoadList.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns 0 while anything is queued, 1 when nothing is queued but failures are pending or
        /// failMark is set, and 2 otherwise.
        /// </summary>
        public static int BGDownLoadState()
        {
            if (prepareLoadList.Count > 0)
            {
                return 0;//正在加载中
            }
            else if (failMark || failDownloadList.Count > 0)
            {
                return 1;//下载失败
            }
            return 2; //下载完成
        }

        /// <summary>
        /// Builds a report for display, e.g. "failCount : 2\n" followed by one "name:errCode" line
        /// per failed item.
        /// </summary>
        public static string GetFailData()
        {
            string txt = "failCount : " + failCount + "\n";
            for (int i = 0; i < failDownloadList.Count; ++i)
            {
                txt = txt + failDownloadList[i].info.Name + ":" + failDownloadList[i].errCode.ToString() + "\n";
            }
            return txt;
        }

        // 更新下载列表
        IEnumerator DownLoadBundleFiles()
        {
            // Steps InitDatabase by hand so its yields pass through this coroutine; a Failed state
            // stops the stepping early.
            var iterInitDatabase = InitDatabase();
            while (iterInitDatabase.MoveNext())
            {
                if (iterInitDatabase.Current.Is(CoroutineState.Failed))
                {
                    break;
                }
                yield return iterInitDatabase.Current;
            }
            Debug.LogError("PWTest ==> BeginBGDownLoad ==> DownLoadBundleFiles ==> count : " + prepareLoadList.Count);
            //没有正式启动后台下载。 等待启动。
            while (!BeginBGDownLoad)
            {
                yield return null;
            }
            // An empty queue at start means everything is already local, so the coroutine ends
            // without polling.
            if (prepareLoadList.Count == 0)
            {
                yield break;
            }
            while (true)
            {
                // Ends only when both the queue and the failure list are empty; pending failures
                // keep the loop alive so a retry can refill the queue.
                if (prepareLoadList.Count == 0 && failDownloadList.Count == 0)
                {
                    break;
                }
                // With failMark set, or only failures left, it polls every 2 seconds until
                // RetryBGDownLoadBundle re-queues them.
                if (failMark || prepareLoadList.Count == 0)
                {
                    yield return new WaitForSeconds(2);
                    continue;
                }
                if(Application.internetReachability == NetworkReachability.NotReachable)
                {
                    yield return new WaitForSeconds(2);
                    continue;
                }
                // When mobile data is not allowed, it waits for a local-area network connection.
                if (!downLoadByCarrierData)
                {
                    if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
                    {
                        yield return new WaitForSeconds(2);
                        continue;
                    }
                }
                // While the main bundle loading is active, background fetching pauses, checking
                // every half second.
                if (loadBundleByMain)
                {
                    yield return new WaitForSeconds(0.5f);
                    continue;
                }
                var bundleInfo = prepareLoadList.Dequeue();
                var bundleFilename = bundleInfo.Name + ".bundle";
                var externalPath = IOHelper.ExternalPath(bundleFilename);
                // A bundle already in external storage or already loaded by the loader is just
                // recorded and reported as progress, with no download.
                if (File.Exists(externalPath))
                {
                    WriteLoaderBundleID(IOHelper.PathHashCode(bundleInfo.Name));
                    Completed?.Invoke(prepareLoadList.Count + "/" + downLoadCount);
                    continue;
                }
                if (loader.isLoad(bundleInfo.Id))
                {
                    WriteLoaderBundleID(IOHelper.PathHashCode(bundleInfo.Name));
                    Completed?.Invoke(prepareLoadList.Count + "/" + downLoadCount);
                    continue;
                }
                var bundleDownloadInfo = new BundleDownloadInfo(bundleInfo);
                downloadingList.Add(bundleDownloadInfo);
                // Downloads run one at a time: this coroutine is stepped inline, so the next
                // bundle is only dequeued after this one succeeds or fails.
                var iter = DownloadBundleFile(bundleDownloadInfo);
                while (iter.MoveNext())
                {
                    if (iter.Current.Is(CoroutineState.Failed))
                    {
                        break;
                    }
                    yield return iter.Current;
                }
            }
        }

        // 下载1个文件
        IEnumerator DownloadBundleFile(BundleDownloadInfo downloadInfo)
        {
            var bundleInfo = downloadInfo.info;
            var bundleName = bundleInfo.Name + ".bundle";
            // The remote file name is the last path part of the bundle's AbsoluteUrl, placed under
            // "bundles/" at the download root.
            var url = RemoteUrl("bundles/" + IOHelper.GetFileName(bundleInfo.AbsoluteUrl));
            long totalLength = 0;
            long fileLength = 0;
            int _failCount = 0;
            const int maxFail = 3;
            byte[] bytes = null;
            var destPath = IOHelper.ExternalPath(bundleName);
            IOHelper.CreateDirectory(destPath);
            // Any stale copy is deleted first, so the destination only exists after a fully
            // checked write.
            if (File.Exists(destPath))
            {
                Log.Error("PWTest BGDownloadBundleFile:DownloadBundleFile delect destPath ==> \nurl : " + url + "\n ==> " + bundleInfo.AbsoluteUrl + "\n" + bundleName);
                File.Delete(destPath);
            }

            while (true)
            {
                // After three counted failures the bundle goes to the failure list and the
                // coroutine ends.
                if (_failCount >= maxFail)
                {
                    downloadInfo.errCode = BundleDownLoadError.download;
                    this.DownLoadBundleFail(downloadInfo);
                    yield break;
                }
                while (Abort)
                {
                    yield return null;
                }
                var request = UnityWebRequest.Get(url);
                request.timeout = 60;
                // After a timeout that delivered part of the file, the next request asks only for
                // the rest; e.g. with 400 bytes held it sends "bytes=400-".
                if (fileLength != 0)
                {
                    request.SetRequestHeader("Range", "bytes=" + fileLength + "-");
                }
                request.Send();
                while (!request.isDone)
                {
                    // An abort cancels the request; the outer loop then waits for Abort to clear
                    // and restarts without counting a failure.
                    if (Abort)
                    {
                        Log.Error("PWTest:BGDownloadBundleFile Abort : " + bundleName);
                        request.Abort();
                        request.Dispose();
                        request = null;
                        break;
                    }
                    yield return null;
                }
                if (Abort)
                {
                    continue;
                }
                var tempBundlePath = IOHelper.TempPath(bundleName);
                IOHelper.CreateDirectory(tempBundlePath);
                if (request.isDone)
                {
                    try
                    {
                        // A 200 response carries the whole file; Content-Length is read only on a
                        // first attempt, when no partial data is held.
                        if (string.IsNullOrEmpty(request.error) && request.responseCode == 200)
                        {
                            if (fileLength == 0)
                            {
                                totalLength = long.Parse(request.GetResponseHeader("Content-Length"));
                            }
                            long _fileLength = request.downloadHandler.data.Length;

                            // A body that is empty or differs from the expected length counts as a
                            // failed attempt and is requested again.
                            if (totalLength != _fileLength || _fileLength == 0)
                            {
                                Log.Error("PWTest:BGDownloadBundleFile:UnityWebRequest error totalLength != fileLength || fileLength == 0 \n==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + _failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName + "\n" + totalLength + "/" + _fileLength);
                                _failCount++;
                                downloadInfo.errCode = BundleDownLoadError.download;
                                request.Dispose();
                                request = null;
                                continue;
                            }

                            // FileMode.Create truncates, so the file holds exactly this response
                            // body.
                            using (FileStream fs = new FileStream(destPath, FileMode.Create, FileAccess.Write))
                            {
                                fs.Write(request.downloadHandler.data, 0, request.downloadHandler.data.Length);
                                fs.Dispose();
                                fs.Close();
                            }
                            fileLength = _fileLength;
                            request.Dispose();
                            request = null;
                            downloadInfo.errCode = BundleDownLoadError.succeed;
                            // On success the item leaves downloadingList, progress is reported,
                            // and the bundle hash is recorded so later runs skip it.
                            downloadingList.Remove(downloadInfo);
                            Completed?.Invoke(prepareLoadList.Count + "/" + downLoadCount);
                            if (IsOpen)
                            {
                                WriteLoaderBundleID(IOHelper.PathHashCode(bundleInfo.Name));
                            }
                            yield break;
                        }
                        else if (string.IsNullOrEmpty(request.error) && request.responseCode == 206)
                        {
                            // A 206 response finishes a resumed download; the buffer sized to the
                            // full length was allocated when the first partial chunk arrived.
                            if (fileLength == 0)
                            {
                                totalLength = long.Parse(request.GetResponseHeader("Content-Length"));
                                bytes = new byte[totalLength];
                            }
                            // The chunk must finish the file exactly: e.g. total 1000 with 400
                            // held needs a 600-byte chunk, giving 1000.
                            long _fileLength = fileLength + request.downloadHandler.data.Length;

                            if (totalLength != _fileLength || _fileLength == 0)
                            {
                                Log.Error("PWTest:BGDownloadBundleFile:UnityWebRequest error totalLength != fileLength || fileLength == 0 \n==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + _failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName + "\n" + totalLength + "/" + _fileLength);
                                _failCount++;
                                downloadInfo.errCode = BundleDownLoadError.download;
                                request.Dispose();
                                request = null;
                                continue;
                            }

                            // The chunk is copied in at offset fileLength, then the whole
                            // assembled buffer is written to disk.
                            request.downloadHandler.data.CopyTo(bytes, fileLength);
                            using (FileStream fs = new FileStream(destPath, FileMode.Create, FileAccess.Write))
                            {
                                fs.Write(bytes, 0, bytes.Length);
                                fs.Dispose();
                                fs.Close();
                            }
                            fileLength = _fileLength;
                            request.Dispose();
                            request = null;
                            downloadInfo.errCode = BundleDownLoadError.succeed;
                            downloadingList.Remove(downloadInfo);
                            Completed?.Invoke(prepareLoadList.Count + "/" + downLoadCount);
                            if (IsOpen)
                            {
                                WriteLoaderBundleID(IOHelper.PathHashCode(bundleInfo.Name));
                            }
                            yield break;

                        }
                        else if (request.error == "Request timeout")
                        {
                            // A timeout that still delivered bytes keeps them: the buffer is sized
                            // from Content-Length the first time and the data is appended at the
                            // current offset.
                            if (fileLength == 0)
                            {
                                totalLength = long.Parse(request.GetResponseHeader("Content-Length"));
                                bytes = new byte[totalLength];
                            }
                            long _fileLength = fileLength + request.downloadHandler.data.Length;

                            // Only a timeout with no bytes at all counts toward maxFail; timeouts
                            // that bring data retry without counting.
                            if (_fileLength == 0)
                            {
                                Log.Error("PWTest:BGDownloadBundleFile:UnityWebRequest error totalLength != fileLength || fileLength == 0 \n==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + _failCount + " ==> request.responseCode + " + request.responseCode + "\n" + bundleName + "\n" + totalLength + "/" + _fileLength);
                                _failCount++;
                                downloadInfo.errCode = BundleDownLoadError.download;
                                request.Dispose();
                                request = null;
                                continue;
                            }

                            request.downloadHandler.data.CopyTo(bytes, fileLength);
                            fileLength = _fileLength;
                            request.Dispose();
                            request = null;
                            // Retries at once, and the next request resumes via the Range header.
                            continue;
                        }
                        else
                        {
                            Log.Error("PWTest:BGDownloadBundleFile:UnityWebRequest error unknow error or code \n url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + _failCount + " ==> request.responseCode + " + request.responseCode
                            + "\n" + bundleName);
                            _failCount++;
                            downloadInfo.errCode = BundleDownLoadError.download;
                            // Any other error or status drops the partial progress, so the next
                            // attempt starts over without a Range header.
                            fileLength = 0;
                            request.Dispose();
                            request = null;
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("PWTest:BGDownloadBundleFile:UnityWebRequest error write ==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + _failCount + " ==> request.responseCode + " + request.responseCode
                            + "\n" + bundleName + "\nex:" + ex);
                        // Write or parse exceptions discard all progress and any written file;
                        // adding maxFail ends retries on the next pass, and adding 10 to failCount
                        // means DownLoadBundleFail pushes it past 10 (0 → 10 → 11) and sets
                        // failMark.
                        if (request != null)
                        {
                            request.Dispose();
                        }
                        bytes = null;
                        fileLength = 0;
                        if (File.Exists(destPath))
                        {
                            File.Delete(destPath);
                        }
                        failCount += 10;
                        _failCount += maxFail;
                        downloadInfo.errCode = BundleDownLoadError.saveBundle;
                    }
                }
                else
                {
                    Log.Error("PWTest:BGDownloadBundleFile:UnityWebRequest error is not done ==> url : " + url + "\n ==>  request.error : " + request.error + " ==> failCount : " + _failCount + " ==> request.responseCode + " + request.responseCode
                           + "\n" + bundleName);
                    // A request that ended without being done counts as a failure, and progress is
                    // dropped the same way.
                    _failCount++;
                    downloadInfo.errCode = BundleDownLoadError.download;
                    if (File.Exists(destPath))
                    {
                        File.Delete(destPath);
                    }
                    bytes = null;
                    fileLength = 0;
                    request.Dispose();
                }
            }
        }

        IEnumerator InitDatabase()
        {
            var count = 0;
            // UseABList is an optional resource with one integer original-name hash per line;
            // those bundles are queued ahead of the rest.
            var txtData = Resources.Load<TextAsset>("UseABList");
            if (txtData)
            {
                var lines = txtData.text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < lines.Length; i++)
                {
                    // A line that is not an integer throws here and stops the whole coroutine.
                    var originalBundleNameHash = int.Parse(lines[i]);
                    var bundleInfo = database.GetBundleInfoByOriginalName(originalBundleNameHash);
                    if (bundleInfo != null)
                    {
                        var isLoad = false;
                        var bundleNameHash = IOHelper.PathHashCode(bundleInfo.Name);
                        // Skips bundles already recorded as downloaded and bundles that ship in
                        // the package; queued ones are marked false in loadedList.
                        if (!(loadedList.TryGetValue(bundleNameHash, out isLoad) && isLoad == true))
                        {
                            if (!BundleLoader.HasBundleInPackage(bundleNameHash))
                            {
                                prepareLoadList.Enqueue(bundleInfo);
                                loadedList[bundleNameHash] = false;
                                count++;
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("PWTestInitDatabase not found : " + originalBundleNameHash + " ==> " + lines.Length + "/" + count);
                    }
                }
            }
            yield return null;

            // The counter is reset; it now only paces yields in the full pass.
            count = 0;
            var itemList = database.BundleInfos;
            for (int i = 0; i < itemList.Length; ++i)
            {
                var bundleInfo = itemList[i];
                var bundleNameHash = IOHelper.PathHashCode(bundleInfo.Name);
                var originalBundleNameHash = bundleInfo.OriginalNameHash;
                var isLoad = false;
                // The full pass queues every remaining bundle that is not recorded, not packaged
                // and not already queued; the Contains check keeps UseABList entries from being
                // queued twice.
                if ((!loadedList.TryGetValue(bundleNameHash, out isLoad) || !isLoad)
                    && !BundleLoader.HasBundleInPackage(bundleNameHash) && !prepareLoadList.Contains(bundleInfo))
                {
                    prepareLoadList.Enqueue(bundleInfo);
                    loadedList[bundleNameHash] = false;
                }
                //不管bundle是否存在下载资源队列中，直接增加计数。因为pakckage 里有这份资源不能下载，或者从parepareList中拿到又丢回去，不停的在遍历，会死循环
                if (count++ % 1000 == 0)
                {
                    // Yields at items 0, 1000, 2000 and so on, e.g. three times for 2500 bundles,
                    // to spread the scan across frames.
                    yield return null;
                }
            }
            // Fixes the progress denominator once the queue is complete; later retries do not
            // change it.
            downLoadCount = prepareLoadList.Count;
        }

        private void InitLoaderData()
        {
            try
            {
                // OpenOrCreate makes sure the record file exists even on the first run.
                var txt = File.Open(LoadedFilePath, FileMode.OpenOrCreate);
                if (File.Exists(LoadedFilePath))
                {
                    UnityEngine.Debug.Log(string.Format("Create file = {0}", LoadedFilePath));
                }
                var sr = new StreamReader(txt);
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    // Each line is a bundle name hash written by WriteLoaderBundleID; a line that
                    // does not parse ends reading at the catch, but keeps the entries read before
                    // it.
                    loadedList[int.Parse(line)] = true;
                }
         
                OutputSystemInfo();
                sr.Dispose();
                sr.Close();
                txt.Dispose();
                txt.Close();
            }
            catch (Exception e)
            {
                // Any failure is only logged; loadedList then keeps whatever was read before the
                // error.
                UnityEngine.Debug.LogError(string.Format("can't Create file = {0},\n{1}", LoadedFilePath, e));
            }
        }

        /// <summary>
        /// 获得保存已加载对象的txt的路径
        /// </summary>
        /// <param name="loaderName"></param>
        /// <returns></returns>
        private static void GetLoaderPath(string loaderName)
        {
            // Sets LoadedFilePath to "<dir>/<loaderName>.txt", using the persistent data folder,
            // or the data folder on Windows players; other platforms leave it unset.
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    LoadedFilePath = string.Format("{0}/{1}{2}", Application.persistentDataPath, loaderName, ".txt");
                    break;
                case RuntimePlatform.IPhonePlayer:
                    LoadedFilePath = string.Format("{0}/{1}{2}", Application.persistentDataPath, loaderName, ".txt");
                    break;
                case RuntimePlatform.WindowsPlayer:
                    LoadedFilePath = string.Format("{0}/{1}{2}", Application.dataPath, loaderName, ".txt");
                    break;
                case RuntimePlatform.WindowsEditor:
                    LoadedFilePath = string.Format("{0}/{1}{2}", Application.persistentDataPath, loaderName, ".txt");
                    break;
                case RuntimePlatform.OSXEditor:
                    break;
            }
        }

        /// <summary>
        /// Appends a hash to the record file at most once per session: an entry already marked true
        /// returns early, and the entry is marked true only after a successful write.
        /// </summary>
        public static void WriteLoaderBundleID(int loaderBundleNameHash)
        {
            try
            {
                var loaded = false;
                if (loadedList.TryGetValue(loaderBundleNameHash,out loaded))
                {
                    if (loaded)
                    {
                        return;
                    }
                }
                if (!File.Exists(LoadedFilePath))
                {
                    var created = File.Create(LoadedFilePath);
                    created.Dispose();
                    created.Close();
                }
                // Append mode keeps earlier records, so the file grows by one line per finished
                // bundle.
                var txt = File.Open(LoadedFilePath, FileMode.Append);
                using (var sw = new StreamWriter(txt))
                {
                    sw.WriteLine(loaderBundleNameHash);
                    sw.Flush();
                    sw.Dispose();
                    sw.Close();
                }

                txt.Dispose();
                txt.Close();
                // Any exception is swallowed before this point, leaving the hash unmarked so a
                // later call can try again.
                loadedList[loaderBundleNameHash] = true;
            }
            catch (Exception)
            {
            }
        }




        /// <summary>
        /// Moves a failed item onto the retry list, notifies listeners, and once more than 10
        /// failures have built up sets failMark to pause the main loop.
        /// </summary>
        void DownLoadBundleFail(BundleDownloadInfo bundleDownloadInfo)
        {
            failDownloadList.Add(bundleDownloadInfo);
            ++failCount;
            downloadingList.Remove(bundleDownloadInfo);

            string txt = "";
            for(int i = 0; i < failDownloadList.Count; ++i)
            {
                txt = txt + failDownloadList[i].info.Name + ":" + failDownloadList[i].errCode.ToString();
            }

            Debug.LogError("PWTest : DownLoadBundleFail is " + bundleDownloadInfo.info.Name + " : " + bundleDownloadInfo.errCode.ToString() + " ==> failData is " + txt);
            // Because no separator is added, failCount 2 with one item gives "2name:download".
            Failed?.Invoke(failCount + txt);
            BGDownLoadBundleFailEvent?.Invoke(bundleDownloadInfo.info.Name, bundleDownloadInfo.errCode);
            if (failCount > 10)
            {
                failMark = true;
            }
        }
        
        /// <summary>
        /// Puts every failed bundle back on the queue and clears the failure state; the waiting
        /// main loop picks them up on its next poll.
        /// </summary>
        public static void RetryBGDownLoadBundle()
        {
            failMark = false;
            failCount = 0;
            for (int i = 0; i < failDownloadList.Count; ++i)
            {
                prepareLoadList.Enqueue(failDownloadList[i].info);
            }
            failDownloadList.Clear();
        }

        /// <summary>
        /// Logs the current time, engine version and device hardware once, while InitLoaderData
        /// runs.
        /// </summary>
        void OutputSystemInfo()
        {
            var startInfo = string.Format("日志记录开始时间: {0}, 版本: {1}.", DateTime.Now.ToString(), Application.unityVersion);
            var deviceInfo = SystemInfo.operatingSystem + " " + SystemInfo.processorType + " " 
                       + SystemInfo.processorCount + " 存储容量:" + SystemInfo.systemMemorySize + " 图形设备: " 
                       + SystemInfo.graphicsDeviceName + " 供应商: " + SystemInfo.graphicsDeviceVendor + " 存储容量: "
                       + SystemInfo.graphicsMemorySize + " " +  SystemInfo.graphicsDeviceVersion;
            UnityEngine.Debug.Log(string.Format("{0}\n{1}", startInfo, deviceInfo));
        }
    }
}

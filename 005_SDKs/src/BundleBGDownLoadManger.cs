/*
 * Keeps a persistent popup for bundle download failures and polls free device storage. Awake
 * publishes the instance through a static field and hooks the BundleLoader and BundleBGDownLoad
 * failure events into OnDownLoadBundleFailEvent. When enabled, it also logs each distinct asset or
 * bundle name loaded to text files. Update asks SDKManager for free storage on a timer, and the
 * callback may show a one-off low-space notice. showMessageBox and the storage callback share the
 * single messageBox and clear its button listeners before wiring new ones, so whichever ran last
 * owns the buttons.
 */
using System.Collections;
using System.IO;
using CoreFoundation;
using CoreFoundation.Assets;
using CoreFoundation.Assets.Bundle;
using CoreFoundation.Helpers;
using CoreFoundation.Managers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class BundleBGDownLoadManger : MonoBehaviour
{
    #region  SD卡空间判断
    /// <summary>
    /// Seconds between storage queries sent from Update.
    /// </summary>
    public float detectionTime = 10f;
    /// <summary>
    /// Threshold compared against the SDK result after GetSDReadSystemCallBack divides it by 1024.
    /// </summary>
    public long SDReadSystemSize = 300;
    public string minSDReadText = "为了您能够更加流畅的进行游戏，请保证有多于300M的空间，愿您愉快的游戏！！！";
    /// <summary>
    /// Fields in this region feed Update's poll and GetSDReadSystemCallBack; the warning shows at
    /// most once per instance because showMinSDReadWarning is never reset.
    /// </summary>
    float time = 0;
    /// <summary>
    /// Last storage value reported by the SDK, already divided by 1024.
    /// </summary>
    long SDReadSystem = 0;
    bool showMinSDReadWarning = false;

    #endregion

    #region 资源下载进度

    [SerializeField]
    private bool isShowPro = false;
    string strDownLoadCompletedPor = string.Empty;
    string strDownLoadFailedPor = string.Empty;
    #endregion

    #region 记录游戏时下载的资源情况

    /// <summary>
    /// Names already written to the asset log; copyRes checks it so each name is appended at most
    /// once per run.
    /// </summary>
    ArrayList useAssetList = new ArrayList();

    /// <summary>
    /// Same de-duplication list, for bundle hashes written to the AB log.
    /// </summary>
    ArrayList useABList = new ArrayList();

    [SerializeField]
    private bool isCopyUsedBundle = false;

    [SerializeField]
    private bool isWriteUsedAsset = false;

    [SerializeField]
    private bool isWriteUsedAB = false;

    private string m_logPath;
    private string m_logABPath;

    #endregion

    #region MessageBox

    [Header("Message Box")]
    [SerializeField]
    private GameObject messageBox;
    [SerializeField]
    private Text messageText;
    [SerializeField]
    private GameObject messageRetry;
    [SerializeField]
    private GameObject messageQuit;
    [SerializeField]
    private GameObject messageOK;
    /// <summary>
    /// Set in Awake and read by the static showMessageBox, which only logs when no instance has
    /// woken yet. A later instance's Awake overwrites it.
    /// </summary>
    private static BundleBGDownLoadManger bundleBGDownLoadManger;

    private void Awake()
    {
        bundleBGDownLoadManger = this;
        BundleLoader.DownLoadBundleFailEvent += OnDownLoadBundleFailEvent;//当游戏中下载资源失败时候
        BundleBGDownLoad.BGDownLoadBundleFailEvent += OnDownLoadBundleFailEvent;//当后台下载资源失败时候
        messageBox.SetActive(false);
        // These listeners are removed the first time showMessageBox or the storage callback runs,
        // and those methods then wire their own.
        messageRetry.GetComponent<Button>().onClick.AddListener(onClickRetry);
        messageQuit.GetComponent<Button>().onClick.AddListener(onClickQuit);
        DontDestroyOnLoad(this.gameObject);
        BundleBGDownLoad.IsCopyUsedBundle = isCopyUsedBundle;
        // Both log files are recreated empty when either flag is set, even if only one of them
        // will be written.
        if (isWriteUsedAsset || isWriteUsedAB)
        {
            m_logPath = IOHelper.ExternalPath("UsedAsset.txt");
            m_logABPath = IOHelper.ExternalPath("UsedAB.txt");
            CreateLogFile();
        }
        if (isWriteUsedAsset)
        {
            AssetDefaultLoader.LoadImplEvent += copyRes;
        }
        if (isWriteUsedAB)
        {
            // Bundle hashes are logged in their ToString form.
            BundleLoader.LoadBundleEvent += hash => copyRes(hash.ToString(), useABList, m_logABPath);
        }
    }

    private void Start()
    {
    }

    /// <summary>
    /// Asks the device SDK for the free storage every detectionTime seconds.
    /// </summary>
    private void Update()
    {
        time += Time.deltaTime;
        if (time >= detectionTime)
        {
            time = 0;
            // The timer restarts from zero instead of subtracting detectionTime, so any time past
            // the threshold is dropped.
            SDKManager.Command("Misc.GetSDReadSystem", GetSDReadSystemCallBack);
        }
    }

    void OnDownLoadBundleFailEvent(string bundelName, BundleDownLoadError errCode)
    {
        Debug.LogError("PWTest:OnDownLoadBundleFailEvent:"+bundelName+" : "+errCode);
        // The box is shown before the error is examined. The OK branch and the catch-all branch
        // hide it again, so only write, download and timeout errors leave it open.
        messageBox.SetActive(true);
        string msg = string.Empty;
        if (errCode == BundleDownLoadError.WriteFailed)
        {
            msg = "资源存储失败,请确保有足够的空间";
            // Both failure texts use onClickRetry, which retries foreground and background
            // downloads together.
            showMessageBox(msg, onClickRetry, onClickQuit);
        }
        else if (errCode == BundleDownLoadError.DownLoadFailed || errCode == BundleDownLoadError.OutOfTime)
        {
            msg = "资源下载失败,请检查网络";
            showMessageBox(msg, onClickRetry, onClickQuit);
        }
        else if (errCode == BundleDownLoadError.OK)
        {
            messageBox.SetActive(false);
        }
        else
        {
            messageBox.SetActive(false);
        }
    }

    //显示询问框
    public static void showMessageBox(string text, System.Action retryCallback, System.Action quitCallBcak)
    {
        if (bundleBGDownLoadManger)
        {
            bundleBGDownLoadManger.messageBox.SetActive(true);
            bundleBGDownLoadManger.messageText.text = text;
            bundleBGDownLoadManger.messageQuit.SetActive(true);
            bundleBGDownLoadManger.messageRetry.SetActive(true);
            bundleBGDownLoadManger.messageOK.SetActive(false);
            // Clearing all three buttons first stops earlier callbacks, including the ones added
            // in Awake, from firing alongside the new ones. A null callback leaves its button
            // visible but with no action.
            bundleBGDownLoadManger.messageRetry.GetComponent<Button>().onClick.RemoveAllListeners();
            bundleBGDownLoadManger.messageQuit.GetComponent<Button>().onClick.RemoveAllListeners();
            bundleBGDownLoadManger.messageOK.GetComponent<Button>().onClick.RemoveAllListeners();
            if (retryCallback != null)
            {
                bundleBGDownLoadManger.messageRetry.GetComponent<Button>().onClick.AddListener(() =>
                {
                    retryCallback();
                });
            }
            if (quitCallBcak != null)
            {
                bundleBGDownLoadManger.messageQuit.GetComponent<Button>().onClick.AddListener(() =>
                {
                    quitCallBcak();
                });
            }
            bundleBGDownLoadManger.messageOK.SetActive(false);
        }
        else
        {
            Debug.LogError("PWTest:BundleBGDownLoadManger:showMessageBox: bundleBGDownLoadManger not init  text ==> "+text);
        }
    }

    void onClickRetry()
    {
        messageBox.SetActive(false);
        // Both loaders are retried, whichever of them raised the failure.
        BundleLoader.RetryDownLoadAssets();
        BundleBGDownLoad.RetryBGDownLoadBundle();
    }

    void onClickQuit()
    {
        CoreUtility.Quit();
    }

    #endregion


    internal void OnFailed(string data)
    {
        // Only the latest message is kept, and OnGUI shows it only when isShowPro is set.
        strDownLoadFailedPor = "下载失败:" + data;
    }
    internal void OnCompleted(string data)
    {
        strDownLoadCompletedPor = "下载中:" + data;
    }

    /// <summary>
    /// The file is opened in append mode, so the log path must already exist or be creatable;
    /// CreateLogFile empties it by deleting and recreating.
    /// </summary>
    void copyRes(string name)
    {
        copyRes(name, useAssetList, m_logPath);
    }

    void copyRes(string name, ArrayList useList, string logPath)
    {
        // Linear ArrayList lookup, so a name already seen this run is not written again.
        if (useList.Contains(name))
        {
            return;
        }
        useList.Add(name);

        // Each new name opens the file, appends one line and closes it again, so lines already
        // written stay on disk if the app stops mid-run.
        var fw = File.Open(logPath, FileMode.Append, FileAccess.Write);
        using (var sw = new StreamWriter(fw))
        {
            sw.WriteLine(name);
            //清空缓冲区
            sw.Flush();
            //关闭管道
            sw.Close();
        }
        fw.Close();
    }

    void CreateLogFile()
    {
        // Old logs are deleted first so that each run starts from empty files.
        if (File.Exists(m_logPath))
        {
            File.Delete(m_logPath);
        }
        if (File.Exists(m_logABPath))
        {
            File.Delete(m_logABPath);
        }
        try
        {
            //创建资源使用日志
            FileStream fs = File.Create(m_logPath);
            fs.Close();
            if (File.Exists(m_logPath))
            {
                Debug.Log(string.Format("Create file = {0}", m_logPath));
            }

            //创建AB使用日志
            FileStream fsFormAB = File.Create(m_logABPath);
            fsFormAB.Close();
            if (File.Exists(m_logABPath))
            {
                Debug.Log(string.Format("Create logABFile = {0}", m_logABPath));
            }
        }
        catch (System.Exception e)
        {
            // A failure on either file is reported with the asset log path. If creating the asset
            // log throws, the AB log is not created.
            Debug.LogError(string.Format("can't Create file = {0},\n{1}", m_logPath, e));
        }
    }

    private void OnGUI()
    {
        // Turning off useGUILayout skips the layout pass, since this OnGUI draws only a GUI.Label
        // with a fixed rectangle.
        useGUILayout = false;
        if (isShowPro)
        {
            GUI.Label(new Rect(0, 0, 600, 400), this.strDownLoadCompletedPor + "\n" + this.strDownLoadFailedPor);
        }
    }

    private void GetSDReadSystemCallBack(string id, object[] arg)
    {
        // arg[0] must be a boxed long, or the unboxing cast throws. For example, 314572800 becomes
        // 307200, which is not below the default threshold of 300.
        SDReadSystem = (long)arg[0] / 1024;//原来单位为B
        if (SDReadSystem < SDReadSystemSize&& showMinSDReadWarning == false)
        {
            // An already open box, such as a download failure, takes priority. The warning is
            // tried again on the next poll because showMinSDReadWarning is still false.
            if (messageBox.active)
            {
                return;
            }
            if (bundleBGDownLoadManger)
            {
                // Set before showing, so later polls skip the warning for the rest of this
                // instance's life.
                showMinSDReadWarning = true;
                bundleBGDownLoadManger.messageBox.SetActive(true);
                bundleBGDownLoadManger.messageText.text = minSDReadText;
                bundleBGDownLoadManger.messageOK.GetComponent<Button>().onClick.RemoveAllListeners();
                bundleBGDownLoadManger.messageRetry.GetComponent<Button>().onClick.RemoveAllListeners();
                bundleBGDownLoadManger.messageQuit.GetComponent<Button>().onClick.RemoveAllListeners();
                // OK also runs onClickRetry, which hides the box and retries both loaders.
                bundleBGDownLoadManger.messageOK.GetComponent<Button>().onClick.AddListener(() =>
                {
                    onClickRetry();
                });
                bundleBGDownLoadManger.messageQuit.SetActive(false);
                bundleBGDownLoadManger.messageRetry.SetActive(false);
                bundleBGDownLoadManger.messageOK.SetActive(true);

            } else
            {
                Debug.LogError("PWTest:BundleBGDownLoadManger:GetSDReadSystemCallBack: bundleBGDownLoadManger not init : SDReadSystem ==> "+SDReadSystem);
            }
        }
    }
}

/*
 * Drives the launcher's update screen: version labels, a progress slider with tip text, a loading
 * indicator, and a message box for prompts and errors. BundleUpdater results arrive through the
 * internal methods. OnPreparing shows version info, OnDetected asks the player to confirm a
 * download size, OnFailed shows an error, UpdateInfoProgressing and OnProgressing report progress,
 * and OnCompleted finishes. OK goes to bundleUpdater.Download or to a stored okHandler, and Retry
 * goes to bundleUpdater.Retry. Separately, Update moves the slider forward every frame up to a cap
 * that OnLauncherStep raises as launcher steps are reported.
 */
using System.Collections;
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Assets.Bundle;
using CoreFoundation.Helpers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BundleUpdateViewer : MonoBehaviour
{
    #region Version

    [Header("Version")]
    [SerializeField]
    private Text appVersionText;
    [SerializeField]
    private GameObject assetVersion;
    [SerializeField]
    private Text assetVersionText;
    [SerializeField]
    private GameObject packageIndex;
    [SerializeField]
    private Text packageIndexText;

    #endregion

    #region Progress

    [Header("Progress")]
    [SerializeField]
    private Slider progressSilder;
    [SerializeField]
    private Text progressTips;
    /// <summary>
    /// Must be assigned before OK or Retry is clicked, because both handlers call it without a null
    /// check.
    /// </summary>
    internal BundleUpdater bundleUpdater;
    /// <summary>
    /// When set, OK runs this handler instead of starting a download. OnFailed sets it for poor
    /// network and OnDetected clears it.
    /// </summary>
    private System.Action okHandler;
    /// <summary>
    /// Time and byte count at the last speed refresh, which UpdateInfoProgressing uses as its
    /// baseline.
    /// </summary>
    private float lastRefreshTime;
    private float lastDownedSize;
    /// <summary>
    /// Enables the slider movement and tip cycling in Update.
    /// </summary>
    private bool updateComplate;


    /// <summary>
    /// Seconds since the last tip change.
    /// </summary>
    float runTime;
    [Header("Loading")]
    [SerializeField]
    private GameObject loadObject;
    [SerializeField]
    private Text txtLoading;
    /// <summary>
    /// Counts tip changes; taken modulo the list size to index completedTipsList.
    /// </summary>
    int completedTipsCount;

    [Header("Foreground")]
    [SerializeField]
    private RawImage foreground;
    [SerializeField]
    private RawImage foreground2;
    #endregion

    #region Message Box

    [Header("Message Box")]
    [SerializeField]
    private GameObject messageBox;
    [SerializeField]
    private Text messageText;
    [SerializeField]
    private GameObject messageOk;
    [SerializeField]
    private GameObject messageRetry;

    #endregion

    #region Message Localization

    [Header("Message Localization")]
    [SerializeField]
    private string prepareTips = string.Empty;
    [SerializeField]
    private string downloadTips = string.Empty;
    [SerializeField]
    private string downloadInfoTips = string.Empty;
    /// <summary>
    /// The speed text refreshes at most this many times per second.
    /// </summary>
    [SerializeField]
    private int refreshFrequency = 5;
    [SerializeField]
    private string completedTips = string.Empty;
    string curCompletedTip = string.Empty;
    [SerializeField]
    private List<string> completedTipsList = new List<string>();

    [SerializeField]
    private string messageNoticeFormat = string.Empty;

    #endregion

    #region Error Localization

    [Header("Error Localization")]
    [SerializeField]
    private string needDownloadApp = string.Empty;
    [SerializeField]
    private string downloadConfig = string.Empty;
    [SerializeField]
    private string downloadBundle = string.Empty;
    [SerializeField]
    private string loadConfig = string.Empty;
    [SerializeField]
    private string saveConfig = string.Empty;
    [SerializeField]
    private string saveBundle = string.Empty;
    [SerializeField]
    private string auditState = string.Empty;
    #endregion

    void Awake()
    {
        if (progressTips != null)
        {
            // Inspector strings hold a literal backslash-n, which is replaced here with a real
            // newline.
            progressTips.text = prepareTips.Replace("\\n", "\n");
            txtLoading.text = prepareTips.Replace("\\n", "\n");
        }
        if (string.IsNullOrEmpty(curCompletedTip))
        {
            curCompletedTip = completedTipsList[0];
        }
        //appVersion
        if (appVersionText != null)
        {
            appVersionText.text = Application.version;
        }
        UObjectHelper.SetActive(assetVersion, false);
        UObjectHelper.SetActive(packageIndex, false);
        UpdateProgress(0);

        // Starts the slider animation from the first frame, before any update result arrives.
        updateComplate = true;//临时开始动画

        // Launcher steps raise the slider cap through OnLauncherStep.
        Launcher.LauncherStepEvent += OnLauncherStep;
    }

    public void OnOKClick()
    {
        if (okHandler != null)
        {
            okHandler();
        }
        else
        {
            // Resets the speed baseline so that the first measurement counts only bytes downloaded
            // after OK.
            lastRefreshTime = Time.realtimeSinceStartup;
            lastDownedSize = 0;
            if (progressTips != null)
            {
                progressTips.text = downloadTips.Replace("\\n", "\n");
            }
            UpdateProgress(0);
            UObjectHelper.SetActive(messageBox, false);
            bundleUpdater.Download();
        }
    }

    public void OnRetryClick()
    {
        if (progressTips != null)
        {
            progressTips.text = prepareTips.Replace("\\n", "\n");
        }
        UpdateProgress(0);
        UObjectHelper.SetActive(messageBox, false);
        // Retry runs after a half-second delay in RetryImpl.
        StartCoroutine(RetryImpl());
    }

    public void OnQuitClick()
    {
        CoreUtility.Quit();
    }

    internal void OnPreparing(BundleVersion localVersion)
    {
        if (packageIndexText != null)
        {
            packageIndexText.text = localVersion.PackageMask.ToString();
            UObjectHelper.SetActive(packageIndexText, true);
        }
        if (assetVersionText != null)
        {
            assetVersionText.text = localVersion.Version.ToString();

        }
        UObjectHelper.SetActive(assetVersion, true);
        UObjectHelper.SetActive(packageIndex, true);
    }

    internal void OnFailed(BundleUpdateError error, string message)
    {
        UObjectHelper.SetActive(messageOk, false);
        UObjectHelper.SetActive(messageRetry, true);
        // Retry is the default button; only PoorNetwork switches to OK, which opens the URL passed
        // in as message. Errors not listed here leave the previous message text in place.
        switch (error)
        {
            case BundleUpdateError.PoorNetwork:
                messageText.text = needDownloadApp.Replace("\\n", "\n");
                UObjectHelper.SetActive(messageOk, true);
                UObjectHelper.SetActive(messageRetry, false);
                // This handler stays until OnDetected clears it, so any later OK click also opens
                // the URL.
                okHandler = () => Application.OpenURL(message);
                break;
            case BundleUpdateError.DownloadConfig:
                messageText.text = downloadConfig.Replace("\\n", "\n");
                break;
            case BundleUpdateError.DownloadBundle:
                messageText.text = downloadBundle.Replace("\\n", "\n");
                break;
            case BundleUpdateError.LoadConfig:
                messageText.text = loadConfig.Replace("\\n", "\n");
                break;
            case BundleUpdateError.SaveConfig:
                messageText.text = saveConfig.Replace("\\n", "\n");
                break;
            case BundleUpdateError.SaveBunlde:
                messageText.text = saveBundle.Replace("\\n", "\n");
                break;
            case BundleUpdateError.AuditState:
                messageText.text = auditState.Replace("\\n", "\n");
                break;
            default:
                break;
        }
        UObjectHelper.SetActive(messageBox, true);

        loadObject.SetActive(false);
        progressSilder.gameObject.SetActive(true);
    }

    internal void OnProgressing(float percentage)
    {
        UpdateProgress(percentage);
    }

    internal void UpdateInfoProgressing(float allSize, float downedSize)
    {
        var time = Time.realtimeSinceStartup - lastRefreshTime;
        // Refreshes only after more than 1/refreshFrequency seconds: at 5 that is 0.2 s. With
        // refreshFrequency 0 the float division gives infinity, and the text never refreshes.
        if (1.0f / refreshFrequency < time)
        {
            // Bytes since the last refresh divided by elapsed seconds. For example, 1048576 bytes
            // in 0.25 s gives 4194304 B/s, shown as 4MB.
            var speed = (downedSize - lastDownedSize) / time;
            lastDownedSize = downedSize;
            lastRefreshTime = Time.realtimeSinceStartup;
            progressTips.text = string.Format(downloadInfoTips, MemonyInfo(downedSize), MemonyInfo(allSize), MemonyInfo(speed));
        }
    }

    internal void BeginDownLoadEvent()
    {
        loadObject.SetActive(false);
        progressSilder.gameObject.SetActive(true);
    }

    void Update()
    {
        if (updateComplate && progressSilder != null)
        {
            runTime += Time.deltaTime;
            if (runTime > 2)
            {
                runTime -= 2;
                // Because of the pre-increment, the first change after Awake shows index 1, then
                // 2, and so on, wrapping back to 0.
                curCompletedTip = completedTipsList[++completedTipsCount % completedTipsList.Count].Replace("\\n", "\n");
            }

            // Adds 1/30 every frame while the value is not above maxValue, so it can end up one
            // step past the cap. Its speed depends on the frame rate.
            if (progressSilder.value <= maxValue && progressSilder.value <= 1)
            {
                progressSilder.value = progressSilder.value + 0.033333335f;
            }
            // Overwrites progressTips every frame while the animation runs, including any speed
            // text.
            progressTips.text = string.Format("{0} …", curCompletedTip);
        }
    }

    string MemonyInfo(float sizeB)
    {
        if (sizeB < 1024)
        {
            return (int)sizeB + "B";
        }
        else if (sizeB < 1024 * 1024)
        {
            var sizeKB = (int)(sizeB / 1024.0f);
            return sizeKB + "KB";
        }
        else
        {
            // Dividing by 10485.76, which is a megabyte over 100, and then truncating keeps two
            // decimals without rounding. For example, 5500000 B gives 524 and then 5.24MB.
            var sizeMB = ((int)(sizeB / 10485.76f)) / 100.0f;
            return sizeMB + "MB";
        }
    }

    internal void OnDetected(int totalSize)
    {
        string sizeText = string.Empty;
        // 2097152 bytes gives 2048 KB and prints 2 MB; 512000 bytes gives 500 KB. The format shows
        // at most two decimals.
        var sizeKB = totalSize / 1024.0f;
        if (sizeKB < 1024)
        {
            sizeText = sizeKB.ToString("0.##") + " KB";
        }
        else
        {
            sizeText = (sizeKB / 1024.0f).ToString("0.##") + " MB";
        }
        if (messageText != null)
        {
            messageText.text = string.Format(messageNoticeFormat.Replace("\\n", "\n"), sizeText);
        }
        // Clearing okHandler makes OK start the download through bundleUpdater.Download.
        okHandler = null;
        UObjectHelper.SetActive(messageOk, true);
        UObjectHelper.SetActive(messageRetry, false);
        UObjectHelper.SetActive(messageBox, true);

        loadObject.SetActive(false);
        progressSilder.gameObject.SetActive(true);
    }

    internal void OnCompleted()
    {
        UpdateProgress(0);

        // A missing key counts as a finished audit, so the normal start animation plays.
        var audit = PlayerPrefs.GetString("AppAudit", "AuditEnd");
        if (audit == "Auditing")
        {
            progressSilder.gameObject.SetActive(false);
            loadObject.SetActive(false);
            ShowForeground();
            ShowForeground2();
        }
        else
        {
            StartCoroutine(GameStartAnimation());
        }
    }

    void ShowForeground()
    {
        if (foreground == null)
        {
            return;
        }
        // Waits 3 s, fades to transparent over 2 s, waits 3 s, fades back over 2 s and then
        // repeats. The loop lasts 10 s and has no stop condition in this class.
        DOTween.ToAlpha(() => foreground.color, x => foreground.color = x, 0f, 2).SetDelay(3).OnComplete(() =>
        {
            DOTween.ToAlpha(() => foreground.color, x => foreground.color = x, 1f, 2).SetDelay(3).OnComplete(() => {
                ShowForeground();
            });
        });
    }

    void ShowForeground2()
    {
        if (foreground2 == null)
        {
            return;
        }
        // Runs in the opposite phase to ShowForeground, so the two images cross-fade.
        DOTween.ToAlpha(() => foreground2.color, x => foreground2.color = x, 1f, 2).SetDelay(3).OnComplete(() =>
        {
            DOTween.ToAlpha(() => foreground2.color, x => foreground2.color = x, 0f, 2).SetDelay(3).OnComplete(() => {
                ShowForeground2();
            });
        });
    }

    private IEnumerator GameStartAnimation()
    {
        yield return new WaitForSeconds(0.3f);
        loadObject.SetActive(false);
        progressSilder.gameObject.SetActive(true);
        if (progressTips != null)
        {
            progressTips.text = completedTips.Replace("\\n", "\n");
        }
        UpdateProgress(0);
        // Waits one frame after resetting the slider before the animation resumes.
        yield return null;
        updateComplate = true;
    }

    IEnumerator RetryImpl()
    {
        yield return new WaitForSeconds(0.5f);
        bundleUpdater.Retry();
    }

    void UpdateProgress(float progress)
    {
        if (progressSilder != null)
        {
            progressSilder.value = progress;
        }
    }

    internal float GetProcessValue()
    {
        if (progressSilder != null)
        {
            return progressSilder.value;
        }
        // Returns 0 when no slider is assigned.
        return 0f;
    }
    /// <summary>
    /// Cap for the per-frame slider movement; it stays at 0.1 until a launcher step raises it.
    /// </summary>
    float maxValue = 0.1f;
    private void OnLauncherStep(string step)
    {
        // Step names must match exactly; unknown names leave the cap unchanged. As startup
        // advances, the cap moves from 0.1 to 0.9, then 0.95, then 1.
        if (step == "Launcher:Awake")
        {
            maxValue = 0.1f;
        }
        else if (step == "IAppSetup:Prepare")
        {
            maxValue = 0.9f;
        }
        else if (step == "BundleLoader:InitDatabase")
        {
            maxValue = 0.9f;
        }
        else if (step == "BundleLoader:InitBasics")
        {
            maxValue = 0.9f;
        }
        else if (step == "BundleLoader:InitPreloads")
        {
            maxValue = 0.9f;
        }
        else if (step == "AssetManager.Initialize")
        {
            maxValue = 0.9f;
        }
        else if (step == "Launcher.Prepared")
        {
            maxValue = 0.9f;
        }
        else if (step == "SDKManager.Initialize")
        {
            maxValue = 0.95f;
        }
        else if (step == "app.Initialize")
        {
            maxValue = 0.95f;
        }
        else if (step == "Launcher.Initialized")
        {
            maxValue = 1f;
        }

    }

    [SerializeField]
    List<Texture> TextureForegroundList = new List<Texture>();
    int foregroundIndex = 1;
}

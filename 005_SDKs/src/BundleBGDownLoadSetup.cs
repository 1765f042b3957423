/*
 * Configures background bundle downloading at startup from serialized settings. init finds the
 * manager component under a fixed scene path and enables or disables it according to isOpen. It
 * then picks a download URL, starts BundleBGDownLoad and forwards its Completed and Failed
 * messages to the manager's on-screen text. The IAppSetup steps finish immediately without doing
 * any work.
 */
using CoreFoundation;
using System.Collections;
using System.Collections.Generic;
using CoreFoundation.Assets.Bundle;
using UnityEngine;
using UnityEngine.Networking;

//
// Summary: 后台资源动态加载器
//
public class BundleBGDownLoadSetup : IAppSetup
{
    [SerializeField]
    public bool isOpen = false;
    [SerializeField]
    private bool downLoadByCarrierData = false;
    [SerializeField]
    private string remoteUrl = "http://203.0.113.10:10083/android/default/";

    BundleBGDownLoadManger bundleBGDownLoadViewer = null;

    public void init()
    {
        GameObject bundleBGDownLoadobj = GameObject.Find("Launcher/UIRoot/BundleBGDownLoadManger");
        if (bundleBGDownLoadobj == null)
        {
            return;
        }
        bundleBGDownLoadViewer = bundleBGDownLoadobj.GetComponent<BundleBGDownLoadManger>();
        if (bundleBGDownLoadViewer == null)
        {
            return;
        }
        if (!isOpen)
        {
            // A disabled component stops its Update polling and OnGUI drawing.
            bundleBGDownLoadViewer.enabled = false;
            return;
        }
        bundleBGDownLoadViewer.enabled = true;
        //读取上次的后台下载地址
        string lastBGDownLoadURL = PlayerPrefs.GetString("BGDownLoadURL");//上次更新地址
        // With neither a stored URL nor a default, init returns after enabling the manager, so no
        // download starts.
        if (string.IsNullOrEmpty(this.remoteUrl) && string.IsNullOrEmpty(lastBGDownLoadURL))
        {
            return;
        }
        // A URL stored under the key BGDownLoadURL takes precedence over remoteUrl.
        string curBGDownLoadURL = string.IsNullOrEmpty(lastBGDownLoadURL) ? this.remoteUrl : lastBGDownLoadURL;

        //保存本次后台下载地址
        PlayerPrefs.SetString("lastBGDownLoadURL", curBGDownLoadURL);//更新地址
        PlayerPrefs.Save();
        Debug.LogError("PWTest后台资源更新地址:" + curBGDownLoadURL + "  上次更新地址: " + lastBGDownLoadURL + " 默认更新地址： " + this.remoteUrl);
        BundleBGDownLoad.OpenBGDownLoadBunlde(curBGDownLoadURL, downLoadByCarrierData);
        BundleBGDownLoad.IsOpen = isOpen;
        // Each call to init adds another subscription to both events.
        BundleBGDownLoad.Completed += OnCompleted;
        BundleBGDownLoad.Failed += OnFailed;
    }

    IEnumerator IAppSetup.Prepare()
    {
        yield return CoroutineState.Finish;
    }

    IEnumerator IAppSetup.Initialize()
    {
        yield return CoroutineState.Finish;
    }

    void IAppSetup.OnInitialized()
    {
    }

    void IAppSetup.OnShutdown()
    {
    }

    void OnCompleted(string data)
    {
        // bundleBGDownLoadViewer is already set here, because init subscribes only after finding
        // it.
        bundleBGDownLoadViewer.OnCompleted(data);
    }

    void OnFailed(string data)
    {
        bundleBGDownLoadViewer.OnFailed(data);
    }
}

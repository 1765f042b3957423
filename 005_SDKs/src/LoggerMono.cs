/*
 * Shows an in-game debug overlay that captures error and exception log messages and adds buttons
 * for asset-loading and background-download status. Awake hooks the engine log into OnLogCallBack,
 * which appends timestamped errors to the shared text buffer m_txt. OnGUI draws that buffer and
 * lets buttons replace or clear it. While the buffer holds any text, new log messages are ignored,
 * so one captured error stays on screen until "skip" empties it.
 */
using System;
using UnityEngine;
using CoreFoundation;
using CoreFoundation.Helpers;
using LuaInterface;

using CoreFoundation.Assets.Bundle;
public class LoggerMono : MonoBehaviour
{
    float m_timeNote;
    float m_timeNote2;
    public float m_duration = 2f;
    private bool m_bShow = true;
    private string m_txt = string.Empty;
    /// <summary>
    /// The component disables itself, so OnGUI does not run until something enables it again. Off
    /// Windows it captures the engine's log from the start.
    /// </summary>
    private void Awake()
    {
        CoreFoundation.ELVANORDebug.LYBDEBUG = false;
        this.enabled = false;
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
			return;
        }
        Application.logMessageReceived += OnLogCallBack;
    }
    bool showDownLoadInfo = false;
    private void OnLogCallBack(string condition, string stackTrace, LogType type)
    {
        // Because the buffer is non-empty after one error is stored, every later message is
        // dropped until the buffer is cleared.
        if (m_txt != string.Empty)
        {
            return;
        }

        var errorMessage = string.Empty;
        switch (type)
        {
            case LogType.Log:
                break;
            case LogType.Assert:
            case LogType.Warning:
                break;
            case LogType.Error:
            case LogType.Exception:
                {

                    // Falls back to the current managed stack when the engine supplies none, so
                    // the entry always carries some trace.
                    if (string.IsNullOrEmpty(stackTrace))
                    {
                        errorMessage = string.Format("{0}：{1}\n{2}", type, condition, System.Environment.StackTrace);
                    }
                    else
                    {
                        errorMessage = string.Format("{0}：{1}\n{2}", type, condition, stackTrace);
                    }

                    // Messages carrying the PWTest marker, such as the update-address log written
                    // by BundleUpdaterSetup, are kept out of the overlay.
                    if (!errorMessage.Contains("PWTest"))
                    {                        
                        // The prefix is month_day-hour_minute_second==> with no zero padding, so
                        // single-digit fields stay one character.
                        errorMessage = System.DateTime.Now.Month + "_" + System.DateTime.Now.Day + "-" + System.DateTime.Now.Hour + "_"  + System.DateTime.Now.Minute + "_" + System.DateTime.Now.Second + "==>" + errorMessage;
                        errorMessage += "\n";
                        m_txt += errorMessage;

                    }
                   
                }
                break;
        }


         
    }
    private void OnGUI()
    {
        this.useGUILayout = false;

         
        float height = 40;

        if (m_txt != string.Empty && m_bShow)
        {
          
            height = 40;
        }
       
        // The debug button toggles m_bShow, which gates every other button and the text label.
        if (GUI.Button(new Rect(0, 0, 100, height), "debug"))
        {
            m_bShow = !m_bShow;
        }


        if (m_bShow && GUI.Button(new Rect(110, 0, 100, height), "skip"))
        {
            m_txt = string.Empty;
        }
        if (m_bShow && GUI.Button(new Rect(220, 0, 100, height), "showDownLoadInfo"))
        {
            showDownLoadInfo = !showDownLoadInfo;
            // Snapshots the loader's loading info; this requires the active loader to be a
            // BundleLoader, since the cast yields null otherwise.
            m_txt = (CoreFoundation.Assets.AssetManager.Loader as CoreFoundation.Assets.Bundle.BundleLoader).getLoadingInfo();
            Debug.LogError(m_txt);
        }
        // While showDownLoadInfo is on, the buffer is overwritten with fresh loading info on every
        // GUI event, replacing any captured error.
        if (showDownLoadInfo == true)
        {
            m_txt = (CoreFoundation.Assets.AssetManager.Loader as CoreFoundation.Assets.Bundle.BundleLoader).getLoadingInfo();
        }
        if (m_bShow &&GUI.Button(new Rect(330, 0, 100, height), "showBGDownLoadInfo"))
        {
            // States 0, 1 and 2 set in-progress (with the remaining list count and failure data),
            // failed and finished texts; any other value keeps the previous buffer, to which the
            // BeginBGDownLoad and Abort values are then appended.
            switch (BundleBGDownLoad.BGDownLoadState())
            {
                case 0:
                    m_txt = "正在后台下载,剩余数量为  : " + CoreFoundation.Assets.Bundle.BundleBGDownLoad.PrepareLoadList.Count + "\n失败次数为 : " + BundleBGDownLoad.GetFailData();
                    break;
                case 1:
                    m_txt = "后台下载失败\n";
                    m_txt += BundleBGDownLoad.GetFailData();
                    break;
                case 2:
                    m_txt = "后台下载完成";
                    break;
                default:
                    break;
            } 
            m_txt = m_txt + "\n" + BundleBGDownLoad.BeginBGDownLoad + " : " + BundleBGDownLoad.Abort ;
            Debug.LogError(m_txt);
        }

        if (m_bShow)
        {
            // The label shows the current Abort flag as T or F; clicking flips it.
            if (GUI.Button(new Rect(440, 0, 100, height), BundleBGDownLoad.Abort ?  "BGAbort:T" : "BGAbort:F"))
            {
                BundleBGDownLoad.Abort = !BundleBGDownLoad.Abort;
            }
        }

        // Drawn as red 20-point text in a 600 by 500 area starting 20 pixels from the top.
        if (m_txt != string.Empty && m_bShow)
        {
            GUIStyle style = new GUIStyle();
            style.normal.background = null;
            style.normal.textColor = new Color(1, 0, 0);
            style.fontSize = 20;
            GUI.Label(new Rect(0, 20, 600, 500), m_txt, style);
        }
    }
}

/*
 * Adapts the YunvaIM voice SDK to the SDKAdapter command interface. Initialize starts the native
 * SDK and, only if YunVa_Init returns 0, binds named commands to the handlers below. Each handler
 * reads its arguments from an object array and reports back through OnCommanded, either at once or
 * from an SDK callback. A recording is tracked as a Msg keyed by a counter-based id, which is
 * passed to the SDK and comes back as ext in the stop, upload and speech callbacks. Those
 * callbacks fill in the Msg and remove it when its final result is sent, so BeginRecord must run
 * before EndRecord.
 */
using YunvaIM;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using CoreFoundation.Managers;

namespace SDKs
{
    public class YaYaSDK : SDKAdapter
    {
        /// <summary>
        /// Per-recording state kept between BeginRecord and the callbacks; time holds seconds once
        /// OnStopResponse succeeds, and url is set by a successful upload.
        /// </summary>
        class Msg
        {
            public string id;
            public int mode;
            public string ext;

            public int time;
            public string url;
        }
        /// <summary>
        /// Doubled braces are escapes in string.Format, so nickname "A" and uid "7" give
        /// {"nickname":"A","uid":"7"}.
        /// </summary>
        const string ttFormat = "{{\"nickname\":\"{0}\",\"uid\":\"{1}\"}}";
        const uint AppId = 0u;
        const string AppIdText = "YOUR_YUNVA_APP_ID";
        /// <summary>
        /// Advanced only through the ID property, so ids start at 1.
        /// </summary>
        int counterID;
        Dictionary<string, Msg> messages = new Dictionary<string, Msg>();
        StringBuilder strBuilder = new StringBuilder();
        string filePath = Application.temporaryCachePath + "/";
        public override string Prefix { get { return "Voice"; } }

        readonly string[] wildcard =new string[]{"0x001","0x002"};

        public override bool Initialize()
        {
            InitSDK();
            // A result of 0 means success; commands are bound only in that case.
            var result = YunVaImSDK.instance.YunVa_Init(0, AppId, Application.temporaryCachePath, false, false);

            bool ret = (0 == result);
            if (ret)
            {
                BindCommand("SetLanguage", SetLanguage);
                BindCommand("Logout", Logout);
                BindCommand("Login", Login);
                BindCommand("Stop", Stop);
                BindCommand("Cancel", Cancel);
                BindCommand("Play", Play);
                BindCommand("EndRecord", EndRecord);
                BindCommand("BeginRecord", BeginRecord);
            }

            // Initialization is reported as done and true is returned whatever YunVa_Init
            // returned.
            base.OnInitialized(true, null);

            return true;
        }

        public override void Shutdown()
        {
            YunVaImSDK.instance.YunVaLogOut();
        }

        void InitSDK()
        {
            // Any exception from these Java calls is logged and swallowed, so Initialize still
            // goes on to YunVa_Init.
            try
            {
                AndroidJavaClass contextClz = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = contextClz.GetStatic<AndroidJavaObject> ("currentActivity");
                AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");

                AndroidJavaClass yvLoginInit = new AndroidJavaClass("com.yunva.im.sdk.lib.YvLoginInit");
                yvLoginInit.CallStatic("initApplicationOnCreate", context, AppIdText);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        // 登陆
        bool Login(string name, object[] parameters)
        {
            // The uid is read from parameters[0] and the nickname from parameters[1]; a non-string
            // value becomes null.
            var uid = parameters[0] as string;
            var nickName = parameters[1] as string;

            var userInfo = string.Format(ttFormat, nickName, uid);

            // The login is asynchronous: true is returned at once and the callback reports the
            // result code and message. A successful login resets recognition to Mandarin with
            // simplified output.
            YunVaImSDK.instance.YunVaOnLogin(userInfo, "1",wildcard,
                    0,
                     (ImThirdLoginResp resp) => {
                        if (resp.result == 0)
                        {
                            YunVaImSDK.instance.SpeechSetLanguage(Yvimspeech_language.im_speech_zn, yvimspeech_outlanguage.im_speechout_simplified);
                        }
                        OnCommanded(name, resp.result, resp.msg);
                    }
                );
            return true;
        }

        bool Logout(string name, object[] parameters)
        {
            YunVaImSDK.instance.YunVaLogOut();
            OnCommanded(name);
            return true;
        }

        bool BeginRecord(string name, object[] parameters)
        {
            // The builder is reused, so it is cleared first. Time.time 12.34 gives 123 and the
            // path ".../123.amr"; two recordings begun within the same tenth of a second share a
            // file name.
            strBuilder.Length = 0;
            strBuilder.Append(filePath);
            strBuilder.Append((int)(Time.time*10));
            strBuilder.Append(".amr");

            Msg msg = new Msg();
            msg.id = ID.ToString();
            // Must be a boxed int holding a yvspeech value, or the cast throws; parameters[1] is
            // the caller's ext, echoed in every result.
            msg.mode = (int)parameters[0];
            msg.ext = parameters[1] as string;
            messages[msg.id] = msg;

            // The id passed here comes back as ext in each callback and is the only link to this
            // Msg.
            YunVaImSDK.instance.RecordStartRequest(strBuilder.ToString(), msg.mode, msg.id );

            OnCommanded(name);
            return true;
        }

        bool EndRecord(string name, object[] parameters)
        {
            // Nothing is reported here; results arrive through the three callbacks, each tagged
            // with this command name.
            YunVaImSDK.instance.RecordStopRequest(
                (ImRecordStopResp stopResponse ) => {OnStopResponse(name, stopResponse); },
                (ImUploadFileResp uploadResp)=> {OnUploadResp(name, uploadResp); },
                (ImSpeechStopResp speechResp)=>  {OnSpeechResp(name, speechResp); });
            return true;
        }

        bool Cancel(string name, object[] parameters)
        {
            // Null callbacks mean no result is reported for the stopped recording.
            YunVaImSDK.instance.RecordStopRequest(null, null, null);
            OnCommanded(name);
            return true;
        }

        bool Play(string name, object[] parameters)
        {
            var file = parameters[0] as string;
            // The same path is given for both file arguments, with an empty url.
            YunVaImSDK.instance.RecordStartPlayRequest(string.Empty, file, file, 
                (ImRecordFinishPlayResp resp) => {
                OnCommanded(name, resp.result, resp.ext);
            });
            return true;
        }

        bool Stop(string name, object[] parameters)
        {
            YunVaImSDK.instance.RecordStopPlayRequest();
            OnCommanded(name);
            return true;
        }

        bool SetLanguage(string name, object[] parameters)
        {
            var lang = parameters[0] as string;
            // The output language comes from parameters[2], so the array needs at least three
            // elements. "en" maps to English and "ct" to Cantonese, any other value to Mandarin;
            // only "zh-tw" selects traditional output.
            var language = parameters[2] as string;
            Yvimspeech_language yyLanguage;
            if (lang == "en")
                yyLanguage = Yvimspeech_language.im_speech_en;
            else if (lang == "ct")
                yyLanguage = Yvimspeech_language.im_speech_ct;
            else
                yyLanguage = Yvimspeech_language.im_speech_zn;

            yvimspeech_outlanguage outLangage;
            if (language == "zh-tw")
                outLangage = yvimspeech_outlanguage.im_speechout_traditional;
            else
                outLangage = yvimspeech_outlanguage.im_speechout_simplified;

            YunVaImSDK.instance.SpeechSetLanguage(yyLanguage, outLangage);

            OnCommanded(name);

            return true;
        }

        void OnStopResponse(string name,  ImRecordStopResp stopResponse)
        {
            Msg msg = null;
            if (!messages.TryGetValue( stopResponse.ext, out msg))
            {
                return;
            }
            if (stopResponse.result == 0)
            {
                // Milliseconds are rounded to seconds, so 2600 becomes 3. On success the Msg stays
                // stored to wait for the upload and speech callbacks.
                msg.time = Mathf.RoundToInt((float)stopResponse.time/1000f) ;
            }
            else
            {
                messages.Remove(stopResponse.ext);
                // A failed stop ends the recording, sending an empty url, zero time and the error
                // code.
                OnCommanded(name, string.Empty, 0, msg.mode, string.Empty, msg.ext, stopResponse.result);
            }
        }

        /// <summary>
        /// Like the other callbacks, this finds the Msg by ext, the recording id.
        /// </summary>
        void OnUploadResp(string name, ImUploadFileResp uploadResp)
        {
            Msg msg = null;
            if (!messages.TryGetValue( uploadResp.ext, out msg))
            {
                return;
            }
            if (uploadResp.result == 0)
            {
                msg.url = uploadResp.fileurl;
                // In speech_file_and_url mode the result waits for OnSpeechResp, which sends url,
                // time and text together; other modes finish here.
                if (msg.mode != (int)yvspeech.speech_file_and_url)
                {
                    messages.Remove(uploadResp.ext);
                    OnCommanded(name, msg.url, msg.time, msg.mode, string.Empty, msg.ext, uploadResp.result);
                }
            }
            else
            {
                messages.Remove(uploadResp.ext);
                OnCommanded(name, string.Empty, 0, msg.mode, string.Empty, msg.ext, uploadResp.result);
            }
        }



        void OnSpeechResp(string name, ImSpeechStopResp speechResp)
        {
            Msg msg = null;
            if (!messages.TryGetValue( speechResp.ext, out msg))
            {
                return;
            }
            // The speech callback always finishes the Msg; url is still null if no successful
            // upload has arrived yet.
            messages.Remove(speechResp.ext);
            OnCommanded(name, msg.url, msg.time, msg.mode, speechResp.text, msg.ext, speechResp.result);
        }

        /// <summary>
        /// Each read increments the counter, so reading ID is never side-effect free.
        /// </summary>
        int ID { get { return ++counterID; } }
    }
}

// Stand-in for the voice SDK's C# side (YunvaIM.YunVaImSDK and its reply types): a voice service is not rebuilt.
// It answers through the callbacks each call hands it, on a later frame, with replies built from the call's
// input: a recording is a blank file at the path given, its length the time between start and stop; its "upload"
// is that file's URL, with the file's name as its id; each reply carries the ext the recording was started with;
// recognition finds no words; playing lasts the recording's length.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace YunvaIM
{
    public enum ProtocolEnum
    {
    }

    public enum CmdChannel
    {
    }

    public class ImThirdLoginResp
    {
        public int result;
        public string msg = string.Empty;
    }

    public class ImRecordStopResp
    {
        public int result;
        /// <summary>Milliseconds.</summary>
        public uint time;
        public string ext;
    }

    public class ImUploadFileResp
    {
        public int result;
        public string fileid;
        public string fileurl;
        public string ext;
    }

    public class ImSpeechStopResp
    {
        public int result;
        public string text = string.Empty;
        public string ext;
    }

    public class ImRecordFinishPlayResp
    {
        public int result;
        public string ext;
    }

    public class YunVaImSDK : MonoSingleton<YunVaImSDK>
    {
        private readonly Queue<Action> replies = new Queue<Action>();
        private readonly Dictionary<string, float> lengths = new Dictionary<string, float>();
        private string recordPath;
        private string recordExt;
        private float recordStart;
        private Action finishPlay;
        private float playEnd;

        /// <summary>Stand-in only: whether a login succeeded and no logout followed.</summary>
        public bool LoggedIn { get; private set; }

        /// <summary>Stand-in only: the recognition language last set.</summary>
        public Yvimspeech_language Language { get; private set; } = Yvimspeech_language.im_speech_zn;

        /// <summary>Stand-in only: the recognition's output script last set.</summary>
        public yvimspeech_outlanguage OutLanguage { get; private set; }

        public int YunVa_Init(int context, uint appId, string path, bool isTest, bool oversea)
        {
            return 0;
        }

        public void YunVaOnLogin(string tt, string gameServerId, string[] wildCard, int readStatus, Action<ImThirdLoginResp> response)
        {
            this.replies.Enqueue(() =>
            {
                this.LoggedIn = true;
                response(new ImThirdLoginResp());
            });
        }

        public void YunVaLogOut()
        {
            this.LoggedIn = false;
        }

        public void SpeechSetLanguage(Yvimspeech_language language, yvimspeech_outlanguage outLanguage)
        {
            this.Language = language;
            this.OutLanguage = outLanguage;
        }

        public void RecordStartRequest(string filePath, int speech, string ext)
        {
            this.recordPath = filePath;
            this.recordExt = ext;
            this.recordStart = Time.unscaledTime;
        }

        /// <summary>Stops the recording; with no callbacks (a cancel) nothing is kept and nothing answers.</summary>
        public void RecordStopRequest(Action<ImRecordStopResp> stopResponse, Action<ImUploadFileResp> uploadResponse, Action<ImSpeechStopResp> speechResponse)
        {
            string path = this.recordPath;
            string ext = this.recordExt;
            this.recordPath = null;
            if (path == null || (stopResponse == null && uploadResponse == null && speechResponse == null))
            {
                return;
            }

            float length = Time.unscaledTime - this.recordStart;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[0]);
            this.lengths[Path.GetFullPath(path)] = length;
            this.replies.Enqueue(() =>
            {
                stopResponse?.Invoke(new ImRecordStopResp { time = (uint)(length * 1000f), ext = ext });
                uploadResponse?.Invoke(new ImUploadFileResp { fileid = Path.GetFileName(path), ext = ext, fileurl = new Uri(Path.GetFullPath(path)).AbsoluteUri });
                speechResponse?.Invoke(new ImSpeechStopResp { ext = ext });
            });
        }

        /// <summary>Plays a recorded file (a path or a file URL); it ends after the recording's length.</summary>
        public void RecordStartPlayRequest(string url, string filePath, string ext, Action<ImRecordFinishPlayResp> response)
        {
            this.RecordStopPlayRequest();
            string path = string.IsNullOrEmpty(filePath) ? string.Empty
                : Uri.IsWellFormedUriString(filePath, UriKind.Absolute) ? new Uri(filePath).LocalPath : Path.GetFullPath(filePath);
            float length;
            this.lengths.TryGetValue(path, out length);
            int result = File.Exists(path) ? 0 : 1;
            this.playEnd = Time.unscaledTime + length;
            this.finishPlay = () => response(new ImRecordFinishPlayResp { result = result, ext = ext });
        }

        public void RecordStopPlayRequest()
        {
            if (this.finishPlay != null)
            {
                this.replies.Enqueue(this.finishPlay);
                this.finishPlay = null;
            }
        }

        private void Update()
        {
            while (this.replies.Count > 0)
            {
                this.replies.Dequeue()();
            }

            if (this.finishPlay != null && Time.unscaledTime >= this.playEnd)
            {
                Action finish = this.finishPlay;
                this.finishPlay = null;
                finish();
            }
        }
    }
}

/*
 * Declares the YunvaIM network states, callback delegates, recording modes (speech_file_and_url
 * delays the adapter's result until recognized text arrives), and speech input and output
 * languages with log levels; the speech language values start at 1 rather than 0.
 */
namespace YunvaIM
{
    public enum YvNet
    {
        YvNetDisconnect =0,
        YvNetConnect = 1,
    }

    public delegate void Callback<T>(T arg1);

    public delegate void YvCallBack(CmdChannel type, uint cmdid, uint parser, uint context);

    public enum yvspeech
    {
        speech_file = 0,
        speech_file_and_url = 1,
        speech_url = 2,
        speech_live = 3,

    }

    public enum Yvimspeech_language{
        im_speech_zn = 1,           //中文,
        im_speech_ct = 2, 			//粤语
        im_speech_en = 3,           //英语
    }

    public enum yvimspeech_outlanguage
    {
        im_speechout_simplified = 0,//简体
        im_speechout_traditional = 1//繁体
    }

    public enum YvlogLevel
    {
        LOG_LEVEL_OFF = 0,
        LOG_LEVEL_DEBUG = 1,
        LOG_LEVEL_INFO = 2,
        LOG_LEVEL_ERROR = 3
    }
}

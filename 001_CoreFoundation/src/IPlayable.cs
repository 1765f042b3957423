using System;

namespace CoreFoundation
{
    /// <summary>
    /// 可播放
    /// </summary>
    public interface IPlayable
    {
        /// <summary>
        /// 播放时长
        /// </summary>
        float Duration { get; set; }

        /// <summary>
        /// 播放时间
        /// </summary>
        float PlaybackTime { get; }

        /// <summary>
        /// 播放速率
        /// </summary>
        float PlaybackSpeed { get; set; }

        /// <summary>
        /// 循环方式
        /// </summary>
        LoopMode LoopMode { get; set; }

        /// <summary>
        /// 是否是播放中
        /// </summary>
        bool IsPlaying { get; }

        /// <summary>
        /// 是否是暂停
        /// </summary>
        bool IsPaused { get; }

        /// <summary>
        /// 完成
        /// </summary>
        event Action<IPlayable> Finished;

        /// <summary>
        /// 播放
        /// </summary>
        void Play();

        /// <summary>
        /// 暂停
        /// </summary>
        void Pause();

        /// <summary>
        /// 继续
        /// </summary>
        void Resume();

        /// <summary>
        /// 跳过
        /// </summary>
        void Skip();

        /// <summary>
        /// 跳转到
        /// </summary>
        void Goto(float playbackTime);

        /// <summary>
        /// 停止
        /// </summary>
        void Stop();

        /// <summary>
        /// 值驱动
        /// </summary>
        /// <param name="deltaTime">Delta time.</param>
        void Tick(float deltaTime);
    }
}

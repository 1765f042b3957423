/*
 * Plays a flipbook from a texture atlas by rewriting the main texture's scale and offset on the
 * actor's renderer. Each OnStay picks a frame index according to the play mode, rejects indices
 * outside the atlas, stores the accepted index in curFrame and commits the new _MainTex_ST.
 * OnceRandom has no case of its own and Random only picks on frame steps, so both otherwise reuse
 * curFrame, which OnPlay seeds for OnceRandom. OnCaching and OnRestoring reset the counters that
 * pace Random mode.
 */
using UnityEngine;
using Director;
using CoreFoundation.Variables;

namespace DirectorLibrary
{
    /// <summary>
    /// 纹理帧动画控制
    /// </summary>
    [AddComponentMenu("")]
    [DirectorGraph("Renderer/Texture Sheet", typeof(DirectorActorTrack))]
    public class TextureSheet : MaterialBase
    {
        public enum PlayMode
        {
            Default,
            Inverse,
            PingPong,
            Random,
            OnceRandom,
            Select,
            Curve,
        }

        [SerializeField]
        NInt      tilesX = new NInt(1);
        [SerializeField]
        NInt      tilesY = new NInt(1);
        [SerializeField]
        NSFloat   fps = new NSFloat(60);
        [SerializeField]
        PlayMode  playMode = PlayMode.Default;
        [SerializeField]
        NInt      startFrame = new NInt(0);
        [SerializeField]
        NInt      endFrame = new NInt(0);
        [SerializeField]
        NInt      selectFrame = new NInt(0);
        [SerializeField]
        AnimationCurve  curve = new AnimationCurve();

        /// <summary>
        /// Last accepted frame; modes that make no new pick keep showing it.
        /// </summary>
        int       curFrame = 0;
        float     elapseTime = 0;
        int       elapseCount = 0;

        protected override void OnPlay()
        {
            base.OnPlay();

            if (playMode == PlayMode.OnceRandom)
            {
                // Random.Range with int arguments excludes the upper bound, so endFrame is not
                // picked unless it equals startFrame.
                curFrame = Random.Range(startFrame, endFrame);
            }
        }

        protected override void OnCaching()
        {
            base.OnCaching();

            elapseCount = 0;
            elapseTime = 0;
        }

        protected override void OnRestoring()
        {
            base.OnRestoring();

            elapseCount = 0;
            elapseTime = 0;
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);

            Renderer renderer = GetRenderer();
            if (renderer == null)
                return;

            float playTime = selfTime;
            int frameIndex = curFrame;

            switch (playMode)
            {
                case PlayMode.Random:
                {
                    float frameTime = 1f / ((NFloat)fps).Value;
                    float time = Firetime + selfTime;
                    // Counts playhead travel in either direction since the player's last playback
                    // time, so scrubbing backwards also advances the random sequence.
                    float timeDelta = time - player.LastPlaybackTime;
                    elapseTime += Mathf.Abs(timeDelta);
                    float nFrame = elapseTime / frameTime;
                    // Each call steps elapseCount by at most one, so a jump spanning several frame
                    // times yields one new pick now and catches up on later calls.
                    if (System.Math.Truncate(nFrame) > elapseCount)
                    {
                        ++elapseCount;

                        int minFrame = startFrame.Value;
                        int maxFrame = endFrame.Value;
                        frameIndex = Random.Range(minFrame, maxFrame);
                    }
                    break;
                }

                case PlayMode.Select:
                {
                    frameIndex = selectFrame.Value;
                    break;
                }

                case PlayMode.Default:
                {
                    int minFrame = startFrame.Value;
                    int maxFrame = endFrame.Value;
                    int nFrame = maxFrame - minFrame + 1;
                    float frameTime = 1f / ((NFloat)fps).Value;
                    // Example: frames 2..5 at 10 fps form a 0.4 s loop; selfTime 0.55 wraps to
                    // 0.15, which is step 1, so frame 3 is shown.
                    playTime = selfTime % (nFrame * frameTime);
                    frameIndex = (int)(playTime / frameTime);
                    frameIndex = minFrame + (frameIndex % nFrame);
                    break;
                }

                case PlayMode.Inverse:
                {
                    int minFrame = startFrame.Value;
                    int maxFrame = endFrame.Value;
                    int nFrame = maxFrame - minFrame + 1;
                    float frameTime = 1f / ((NFloat)fps).Value;
                    playTime = selfTime % (nFrame * frameTime);
                    frameIndex = (int)(playTime / frameTime);
                    // Same timing, counted down from endFrame; the example above shows frame 4.
                    frameIndex = maxFrame - (frameIndex % nFrame);
                    break;
                }

                case PlayMode.PingPong:
                {
                    int minFrame = startFrame.Value;
                    int maxFrame = endFrame.Value;
                    float frameTime = 1f / ((NFloat)fps).Value;
                    // A full cycle has twice the span in steps: frames 0..3 give 6 steps, shown as
                    // 0,1,2,3,2,1. Equal start and end give 0, which the modulo cannot take, so
                    // startFrame is shown instead.
                    int nFrame = (maxFrame - minFrame) * 2;
                    if (nFrame == 0)
                    {
                        frameIndex = minFrame;
                        break;
                    }
                    playTime = selfTime % (nFrame * frameTime);
                    frameIndex = (int)(playTime / frameTime);
                    frameIndex = minFrame + (frameIndex % nFrame);
                    if (frameIndex > maxFrame)
                    {
                        // Folds steps past endFrame back down.
                        frameIndex = maxFrame - (frameIndex - maxFrame);
                    }
                    break;
                }

                case PlayMode.Curve:
                {
                    // The curve is sampled at selfTime in seconds, not at normalized progress;
                    // with frames 0..3, an output of 0.5 selects frame 2.
                    int minFrame = startFrame.Value;
                    int maxFrame = endFrame.Value;
                    int nFrame = maxFrame - minFrame + 1;
                    // Curve output 0..1 maps to startFrame..endFrame; an output of exactly 1 shows
                    // endFrame.
                    frameIndex = minFrame + Mathf.Min((int)Mathf.Lerp(0f, nFrame, curve.Evaluate(playTime)), nFrame - 1);
                    break;
                }
            }

            // Out-of-range indices leave curFrame and the material untouched for this frame.
            if (frameIndex < 0 || frameIndex >= tilesY * tilesX)
                return;

            curFrame = frameIndex;

            int nTileX = tilesX.Value;
            int nTileY = tilesY.Value;
            float tileX = 1f / nTileX;
            float tileY = 1f / nTileY;
            // tilesY is used as the column count along U and tilesX as the row count along V, with
            // rows counted from the top because V grows upwards.
            int tileIndexX = nTileX - (curFrame / nTileY) - 1;

            // Example: with tilesX 2 and tilesY 4, frame 5 sits in column 1 and row 1, giving
            // scale (0.25, 0.5) and offset (0.25, 0); frame 0 gets offset (0, 0.5), the top-left
            // tile.
            Vector2 offset = new Vector2((curFrame % nTileY) * tileY, tileIndexX * tileX);
            ModifyVector("_MainTex_ST", new Vector4(tileY, tileX, offset.x, offset.y));
            ApplyModify();
        }
    }
}

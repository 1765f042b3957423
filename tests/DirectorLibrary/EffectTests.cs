/*
 * Plays timelines that shake and filter the main camera, play audio and particles, and drive
 * legacy Animation states, then reads back what the engine objects recorded. The camera test
 * starts the app to get CameraManager.Main and registers recording image effects, which track
 * their level and log each refresh. The audio test uses the global AudioSwitcher message to mute
 * audio. The animation test compares state weights and times, computed from PlaybackTime and the
 * track's blend-in, with the Animation's states.
 */
using System.Collections.Generic;
using CoreFoundation.Inputs;
using CoreFoundation.Managers;
using Director;
using DirectorLibrary;
using Tests.CoreFoundation;
using Tests.Director;
using UnityEngine;
using Xunit;

namespace Tests.DirectorLibrary
{
    /// <summary>Camera effects, audio, particles and legacy animation driven from a timeline.</summary>
    public class EffectTests : EngineTest
    {
        [Fact]
        public void CameraEffectsShakeTheMainCameraAndSwitchTheirImageEffectsOnAndOff()
        {
            StartApp();
            CameraManager manager = CameraManager.Main;
            Camera camera = manager.Camera;
            RecordingEffect blur = new RecordingEffect { Name = "CentreBlur" }, gray = new RecordingEffect { Name = "CameraGray" };
            RecordingEffect black = new RecordingEffect { Name = "SceneLightFiter" };
            manager.AddImageEffect(blur);
            manager.AddImageEffect(gray);
            manager.AddImageEffect(black);
            // The view matrix from before play is kept to show that the shake leaves nothing
            // behind once play ends.
            Matrix4x4 still = camera.worldToCameraMatrix;
            EffectPlayer player = Timeline.Player(1f);
            DirectorGlobalTrack track = Timeline.GlobalTrack(player);
            CameraShake shake = Timeline.Graph<CameraShake>(track, 0.2f, 0.4f);
            Timeline.Graph<CameraCentreBlur>(track, 0.2f, 0.2f);
            Timeline.Graph<ScreenGray>(track, 0.2f, 0.2f);
            BlackScreenEffect fade = Timeline.Graph<BlackScreenEffect>(track, 0.2f, 0.2f, "{\"amount\":{\"value\":{\"type\":1,\"min\":0,\"max\":1}}}");
            Set(fade, "amount.value.curve1", AnimationCurve.Linear(0, 0, 1, 1));
            Timeline.Play(player, 5);

            // The expected lift is 4 times positionCurve at the clip's progress, read from the
            // view matrix's m13.
            float lift = 4f * Get<AnimationCurve>(shake, "positionCurve").Evaluate((player.PlaybackTime - 0.2f) / 0.4f);
            Assert.Equal(lift, camera.worldToCameraMatrix.m13, 3);
            // While the 0.2 s clips run, each effect stands at level 1.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { blur.Level, gray.Level, black.Level });
            Assert.Equal(new[] { "2:1", "1:0.01", "3:0", "1:0.01", "3:0" }, blur.Refreshes);
            Assert.Equal(new[] { "2:1", "1:0.01", "1:0.01" }, gray.Refreshes);
            Assert.Equal(3, black.Refreshes.Count);
            // The fade's third refresh carries its amount after a two-character prefix; with the
            // linear curve it equals the clip's progress, for example 0.5 at PlaybackTime 0.3.
            Assert.Equal((player.PlaybackTime - 0.2f) / 0.2f, float.Parse(black.Refreshes[2].Substring(2)), 3);

            // Ten more frames run past the 1 s duration; by then the player has stopped, the
            // matrix is back and every effect is at level 0.
            EngineLoop.Frames(10, 0.1f);
            Assert.False(player.IsPlaying);
            Assert.Equal(still, camera.worldToCameraMatrix);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { blur.Level, gray.Level, black.Level });
            // Playing again brings every effect back to level 1.
            player.Play();
            EngineLoop.Frames(3, 0.1f);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { blur.Level, gray.Level, black.Level });
        }

        [Fact]
        public void PlayAudioPlaysItsClipUnlessTheAudioSwitcherMutesIt()
        {
            EffectPlayer player = Timeline.Player(1f);
            AudioTrack track = Timeline.Add<AudioTrack>(Timeline.Add<DirectorGlobalGroup>(player));
            AudioSource shots = new GameObject("Shots").AddComponent<AudioSource>();
            AudioSource music = new GameObject("Music").AddComponent<AudioSource>();
            AudioClip bang = new AudioClip(), song = new AudioClip();
            // This graph plays bang once on shots at pitch 1.5.
            PlayAudio oneShot = Timeline.Graph<PlayAudio>(track, 0.1f, 0f, "{\"pitch\":{\"value\":{\"value\":1.5}}}");
            Set(oneShot, "audioSource.value", shots);
            Set(oneShot, "audioClip.value", bang);
            // Its source is given as music's GameObject, and the checks show the AudioSource on it
            // is used; the clip is set and played, and autoStop makes Stop halt it.
            PlayAudio looped = Timeline.Graph<PlayAudio>(track, 0.3f, 0f, "{\"oneShot\":{\"value\":false},\"autoStop\":{\"value\":true}}");
            Set(looped, "audioSource.value", music.gameObject);
            Set(looped, "audioClip.value", song);
            Timeline.Play(player, 5);
            Assert.Equal(new[] { bang }, shots.oneShots);
            Assert.Equal(1.5f, shots.pitch);
            Assert.Same(song, music.clip);
            Assert.True(music.isPlaying);

            player.Stop();
            Assert.False(music.isPlaying);
            // With entry 0 set to true, a replay adds no one-shot and does not start the music.
            GlobalMessage.Send("AudioSwitcher", new Dictionary<int, bool> { { 0, true } });
            player.Play();
            EngineLoop.Frames(5, 0.1f);
            GlobalMessage.Send("AudioSwitcher", new Dictionary<int, bool> { { 0, false } });
            Assert.Single(shots.oneShots);
            Assert.False(music.isPlaying);
        }

        [Fact]
        public void PlayParticlePlaysItsSystemAndStopClearsIt()
        {
            EffectPlayer player = Timeline.Player(1f);
            ParticleTrack track = Timeline.Add<ParticleTrack>(Timeline.Add<DirectorGlobalGroup>(player));
            ParticleSystem sparks = new GameObject("Sparks").AddComponent<ParticleSystem>();
            // The particle system gets Play when the clip starts, then Stop and Clear when the
            // player stops.
            Timeline.Graph<PlayParticle>(track, 0.2f, 0.4f).Particle = sparks;
            Timeline.Play(player, 5);
            Assert.Equal(new[] { "Play" }, sparks.calls);

            player.Stop();
            Assert.Equal(new[] { "Play", "Stop", "Clear" }, sparks.calls);
        }

        [Fact]
        public void AnimationTrackAndClipsSampleTheActorsLegacyAnimation()
        {
            EffectPlayer player = Timeline.Player(1f);
            Animation animation = new GameObject("Hero").AddComponent<Animation>();
            animation.clip = new AnimationClip { name = "idle", legacy = true };
            DirectorActorGroup group = Timeline.Add<DirectorActorGroup>(player);
            group.TargetAgent.Object = animation.transform;
            // A blendInTime of 0.5 makes each state's weight t / 0.5 during play; at t = 0.4 the
            // weight is 0.8.
            AnimationTrack track = Timeline.Add<AnimationTrack>(group, "{\"blendInTime\":0.5}");
            AnimationClip wave = new AnimationClip { name = "wave", legacy = true };
            // An offset of 1 starts wave one second in, so its time is t - 0.2 + 1.
            Set(Timeline.Graph<PlayAnimation>(track, 0.2f, 0.4f, "{\"offset\":1}"), "clip", wave);
            PropertyAnimation slide = Timeline.Graph<PropertyAnimation>(track, 0.2f, 0.4f);
            // A curve on the actor's own Transform localPosition.x becomes the clip that
            // PropertyAnimation builds; its state sits on layer 101, above wave's 100.
            slide.CurveDatas.Add(new PropertyAnimation.CurveAnimationData
            {
                RelativePath = "", Type = "UnityEngine.Transform", PropertyName = "localPosition.x", Curve = AnimationCurve.Linear(0, 0, 1, 1),
            });
            Timeline.Play(player, 5);

            float t = player.PlaybackTime, weight = t / 0.5f;
            AnimationState idle = animation["idle"], waving = animation["wave"], sliding = animation[slide.Clip.name];
            Assert.Equal(new object[] { true, 0, weight, t }, new object[] { idle.enabled, idle.layer, idle.weight, idle.time });
            Assert.Equal(new object[] { true, 100, weight, t - 0.2f + 1f }, new object[] { waving.enabled, waving.layer, waving.weight, waving.time });
            Assert.Equal(new object[] { true, 101, weight, t - 0.2f }, new object[] { sliding.enabled, sliding.layer, sliding.weight, sliding.time });
            Assert.Equal(typeof(Transform), slide.Clip.curves[0].type);

            // Past 0.6 both clips have ended and only idle stays enabled; Stop then disables idle
            // and removes the wave state.
            EngineLoop.Frames(3, 0.1f);
            Assert.Equal(new[] { true, false, false }, new[] { idle.enabled, waving.enabled, sliding.enabled });
            player.Stop();
            Assert.False(idle.enabled);
            Assert.Null(animation["wave"]);
        }
    }
}

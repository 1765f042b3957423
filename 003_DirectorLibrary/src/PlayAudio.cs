/*
 * Action that plays an AudioClip from an AudioSource when triggered. Dropping a clip asset on it
 * stores the clip and a source, adding a source to this game object if none is found. On trigger
 * it either plays the clip as a one-shot at the set pitch, or stops the source and plays the clip
 * as its main clip. Stop halts the source only when autoStop is set. A static flag, switched
 * through a global message, skips playback for every instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Inputs;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [DirectorGraphAsset(typeof(AudioClip))]
    [DirectorGraph("Audio/Play Audio", typeof(AudioTrack))]
    [AddComponentMenu("")]
    public class PlayAudio : DirectorAction
    {
        /// <summary>
        /// True plays through PlayOneShot, so plays can overlap; false replaces whatever the source
        /// was playing.
        /// </summary>
        [SerializeField] private NBool oneShot = new NBool(true);

        [SerializeField] [ConditionalHide("oneShot", true)]
        private NBool autoStop = new NBool(false);

        [SerializeField] private NSFloat pitch = new NSFloat(1f);


        [SerializeField] [CustomNamedVariable(typeof(AudioSource))]
        private NObject audioSource = new NObject();

        [SerializeField] [CustomNamedVariable(typeof(AudioClip)), DirectorRequiredField]
        private NObject audioClip = new NObject();

        private AudioSource audioSourceCache = null;
        private static bool disableAudio = false;

        protected override void OnAsset(UnityEngine.Object target)
        {
            var clip = target as AudioClip;
            if (clip != null)
            {
                audioClip.Value = clip;
                var source = GetAudioSource();
                if (source == null)
                {
                    source = gameObject.AddComponent<AudioSource>();
                }

                source.clip = clip;
                source.playOnAwake = false;
                audioSource.Value = source;
            }
            
            base.OnAsset(target);
        }

        protected override void OnRefresh()
        {
            // Fills the cache that GetAudioSource returns once optimized.
            this.audioSourceCache = GetAudioSource();
            base.OnRestoring();
        }

        protected override void OnStop()
        {
            if (autoStop.Value)
            {
                var source = GetAudioSource();
                if (source != null)
                {
                    source.Stop();
                }
            }

            base.OnStop();
        }


        protected override void OnTrigger()
        {
            // With audio off or no source, the base trigger still runs.
            if (disableAudio)
            {
                base.OnTrigger();
                return;
            }
            
            var source = GetAudioSource();
            if(source == null){
                base.OnTrigger();
                return;
            }
            if (oneShot.Value)
            {
                source.pitch = pitch.Value;
                source.PlayOneShot(audioClip.To<AudioClip>());
            }
            else
            {
                source.Stop();
                source.pitch = pitch.Value;
                source.clip = audioClip.To<AudioClip>();
                source.Play();
            }
            base.OnTrigger();
        }

        /// <summary>
        /// When optimized and not refreshing, returns the cached source even if it is null.
        /// Otherwise the named source is used first, then any AudioSource on this game object.
        /// </summary>
        private AudioSource GetAudioSource()
        {
            if (Optimized && !InRefreshing)
            {
                return this.audioSourceCache;
            }

            var source = audioSource.To<AudioSource>();
            if (source != null)
                return source;
            return gameObject.GetComponent<AudioSource>();
        }

        static PlayAudio()
        {
            disableAudio = false;
            GlobalMessage.Register("AudioSwitcher", OnAudioSwitcher);
        }

        /// <summary>
        /// Expects a Dictionary&lt;int, bool&gt; and reads key 0 as the new flag; true skips
        /// playback on every later trigger.
        /// </summary>
        private static void OnAudioSwitcher(IDictionary parameters)
        {
            var dic = parameters as Dictionary<int, bool>;
            disableAudio = dic[0];
        }
    }
}

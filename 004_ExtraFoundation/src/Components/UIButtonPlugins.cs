/*
 * Base types for the components UIButtonEx attaches as plugins. Each holds its owner button, set
 * by Init right after AddComponent. The abstract subclasses define the calls the button makes:
 * text coloring on state change, press animation with end value, duration and tween type as an
 * int, and audio on click, down and up.
 */
using UnityEngine;
using UnityEngine.UI;
using CoreFoundation;

namespace ExtraFoundation.Components
{
    public class UIButtonPluginBase : MonoBehaviour
    {
        protected UIButtonEx ownerButton = null;
        public virtual void Init(UIButtonEx btn)
        {
            ownerButton = btn;
        }
    }

    public abstract class UIButtonTextPluginBase : UIButtonPluginBase
    {
        public abstract void OnStateChanged(int state, Text text, ColorBlock cblock);
    }

    public abstract class UIButtonAnimPluginBase : UIButtonPluginBase
    {
        public abstract void OnPointerDown(float endValue, float duration, int type);
        public abstract void OnPointerUp(float endValue, float duration, int type);
    }

    public abstract class UIButtonAudioPluginBase : UIButtonPluginBase
    {
        public abstract void DoPointerClick(AudioClip audioClip);
        public abstract void OnPointerDown(AudioClip audioClip);
        public abstract void OnPointerUp(AudioClip audioClip);
    }
}

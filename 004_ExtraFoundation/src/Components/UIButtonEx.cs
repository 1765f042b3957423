/*
 * A button built on SelectableEx that raises UnityEvents for click, pointer down and up, and
 * long-press enter and exit, and hands press animation, text coloring and sound to plugin
 * components. Plugin types are registered for all buttons through the static SetXPluginType
 * methods. Awake adds a plugin to the targetGraphic's GameObject only when its feature flag is on,
 * a type is registered and none was assigned in the inspector. Pointer handlers run the base logic
 * first, then the plugins, then the event; submit input clicks, shows Pressed and restores the
 * state after the color fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Helpers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UObject = UnityEngine.Object;

namespace ExtraFoundation.Components
{
    /// <summary>
    /// 自定义按钮扩展，非图片按钮
    /// 提供按下up之间的自定义动画，尺寸回弹等
    /// 提供文字状态变化功能
    /// 提供相应的音效播放功能
    /// </summary>
    public sealed class UIButtonEx : SelectableEx, ISubmitHandler
    {
        [Serializable]
        public class ButtonEvent : UnityEvent { }

        /// <summary>
        /// Not serialized; the OnDown and OnUp properties create them on first access, so they stay
        /// null until then, and the handlers invoke them with ?.
        /// </summary>
        private ButtonEvent onDown;
        private ButtonEvent onUp;

        [SerializeField] ButtonEvent onClick = new ButtonEvent();
        [SerializeField] ButtonEvent onEnterLongPress = new ButtonEvent();
        [SerializeField] ButtonEvent onExitLongPress = new ButtonEvent();
        public ButtonEvent OnClick { get { return onClick; } set { onClick = value; } }
        public ButtonEvent OnDown { get { if (onDown == null) onDown = new ButtonEvent(); return onDown; } set { onDown = value; } }
        public ButtonEvent OnUp { get { if (onUp == null) onUp = new ButtonEvent(); return onUp; } set { onUp = value; } }
        public ButtonEvent OnEnterLongPress { get { return onEnterLongPress; } set { onEnterLongPress = value; } }
        public ButtonEvent OnExitLongPress { get { return onExitLongPress; } set { onExitLongPress = value; } }
        #region PointDown/Up Animation  
        /// <summary>
        /// The static plugin types are shared by every UIButtonEx; a button picks them up only in
        /// its own Awake, so a later registration does not reach buttons that are already awake.
        /// </summary>
        static Type AnimPluginType = null;        
        [SerializeField] bool clickAnim = true;
        [SerializeField] float downEndValue = 0.8f;
        [SerializeField] float downDuration = 0.1f;
        [SerializeField] UIListView.TweenType downTweenType = UIListView.TweenType.easeInOutBack;
        [SerializeField] float upEndValue = 1.0f;
        [SerializeField] float upDuration = 0.1f;
        [SerializeField] UIListView.TweenType upTweenType = UIListView.TweenType.easeInOutBack;
        [SerializeField] UIButtonAnimPluginBase animPlugin = null;
        public bool ClickAnim { get { return clickAnim; } set { clickAnim = value; } }
        #endregion

        #region Click Text Color Management
        static Type TextPluginType = null;

        [SerializeField] bool textControl = false;
        [SerializeField] Text text = null;
        [SerializeField] ColorBlock textColorBlock = ColorBlock.defaultColorBlock;

        public Text GetText { get { return text; } }

        [SerializeField] UIButtonTextPluginBase textPlugin = null;  

        public bool LongPress { get { return longPress; } set { longPress = value; } }
        public float BeginLongPressTime { get { return beginLongPressTime; } set { beginLongPressTime = value; } }
        public bool TextControl { get { return textControl; } set { textControl = value; } }
        #endregion

        #region Audio
        static Type AudioPluginType = null;

        [SerializeField] bool playAudio = true;
        [SerializeField] AudioClip audioClip = null;
        [SerializeField] UIButtonAudioPluginBase audioPlugin = null;        
        [SerializeField] UFullDataSet dataSet = null;
        public bool PlayAudio { get { return playAudio; } set { playAudio = value; } }
        #endregion

        #region data set interface
        public UObject GetObject(string key)
        {
            return dataSet.GetObject(key).Value;
        }

        public UnityEngine.Object[] GetObjects(string key)
        {
            var lst = GetItemList<UObject>(key);
            // A missing key gives null; otherwise the list is copied into a new array.
            return null == lst ? null : lst.ToArray();
        }

        public Color GetColor(string key)
        {
            var val = dataSet.GetColor(key);
            if (!val.Result)
            {
                // A missing color falls back to white instead of failing.
                return Color.white;
            }
            return val.Value;
        }

        public Color[] GetColors(string key)
        {
            var val = dataSet.GetColors(key);
            if (!val.Result)
            {
                return null;
            }
            return val.Value.ToArray();
        }

        List<T> GetItemList<T>(string key) where T : UObject
        {
            var val = dataSet.GetObjects<T>(key);
            if (!val.Result)
            {
                return null;
            }
            return val.Value;
        }
        #endregion

        #region registration interface
        public static void SetTextPluginType<T>() where T : UIButtonTextPluginBase
        {
            TextPluginType = typeof(T);
        }

        public static void SetAnimPluginType<T>() where T : UIButtonAnimPluginBase
        {
            AnimPluginType = typeof(T);
        }

        public static void SetAudioPluginType<T>() where T : UIButtonAudioPluginBase
        {
            AudioPluginType = typeof(T);
        }
        #endregion

        #region implementation
        protected override void Awake()
        {
            base.Awake();
            // Each plugin needs its flag, a registered type and an empty slot, so a plugin
            // assigned in the inspector is kept.
            if(textControl && null != TextPluginType && null == textPlugin)
            {
                textPlugin = AddPlugin<UIButtonTextPluginBase>(TextPluginType);
            }
            if(clickAnim && null != AnimPluginType && null == animPlugin)
            {
                animPlugin = AddPlugin<UIButtonAnimPluginBase>(AnimPluginType);
            }
            if(playAudio && null != AudioPluginType && null == audioPlugin)
            {
                audioPlugin = AddPlugin<UIButtonAudioPluginBase>(AudioPluginType);
            }
        }

        T AddPlugin<T>(Type t) where T : UIButtonPluginBase
        {
            // The plugin goes on the targetGraphic's GameObject, so targetGraphic must be
            // assigned.
            var p = targetGraphic.gameObject.AddComponent(t) as T;
            // Init runs right after creation, so the plugin knows its owner button before any
            // event reaches it.
            p.Init(this);
            return p;
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // Handles submit input such as keyboard or gamepad; the button shows Pressed, and
            // OnFinishSubmit returns it to its current state after the fade.
            if (IsActive() && IsInteractable())
            {
                onClick.Invoke();
                DoStateTransition(SelectionState.Pressed, false);
                StartCoroutine(OnFinishSubmit());
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (IsNotInteractabled) return;
            // The base call records the long-press start time before the animation, audio and
            // onDown run.
            base.OnPointerDown(eventData);
            if (clickAnim)
                animPlugin?.OnPointerDown(downEndValue, downDuration, (int)downTweenType);
            // Audio plays only while the PlayerPrefs int Sound_Forbidden is 0, which is also its
            // value when the key is missing.
            if (playAudio && PlayerPrefs.GetInt("Sound_Forbidden", 0) == 0)
                audioPlugin?.OnPointerDown(audioClip);

            onDown?.Invoke();
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            if (IsNotInteractabled) return;
            base.OnPointerUp(eventData);
            if(clickAnim)
                animPlugin?.OnPointerUp(upEndValue, upDuration, (int)upTweenType);
            if (playAudio && PlayerPrefs.GetInt("Sound_Forbidden", 0) == 0)
                audioPlugin?.OnPointerUp(audioClip);

            onUp?.Invoke();
        }

        public override void DoStateChanged(int state)
        {
            // Called from DoStateTransition on every state change; text coloring happens only with
            // textControl on and a text plugin present.
            if(textControl)
                textPlugin?.OnStateChanged(state, text, textColorBlock);            
        }

        public override void DoPointerClick()
        {
            // Reached only from a left-button click that was not preceded by a long press; click
            // audio uses the same PlayerPrefs check as down and up.
            onClick.Invoke();
            if (playAudio && PlayerPrefs.GetInt("Sound_Forbidden", 0) == 0)
                audioPlugin?.DoPointerClick(audioClip);
        }
        public override void DoEnterLongPress()
        {
            onEnterLongPress.Invoke();
        }

        public override void DoExitLongPress()
        {            
            onExitLongPress.Invoke();
        }

        /// <summary>
        /// Runs the OnDestroy cleanup directly, including base.OnDestroy, without waiting for Unity
        /// to destroy the component.
        /// </summary>
        public void Destroy()
        {
            OnDestroy();
        }

        private IEnumerator OnFinishSubmit()
        {
            var fadeTime = colors.fadeDuration;
            var elapsedTime = 0f;

            // Counts unscaled time, so a zero timeScale does not stall it; e.g. fadeDuration 0.1
            // at 60 fps takes about six frames, and 0 skips the loop, so the state is restored
            // within the OnSubmit call.
            while (elapsedTime < fadeTime)
            {
                elapsedTime += Time.unscaledDeltaTime;
                yield return null;
            }

            DoStateTransition(currentSelectionState, false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // onUp and onDown may still be null here if their properties were never read.
            CoreUtility.ClearUnityEvent(onUp);
            CoreUtility.ClearUnityEvent(onDown);
            CoreUtility.ClearUnityEvent(onClick);
            CoreUtility.ClearUnityEvent(onEnterLongPress);
            CoreUtility.ClearUnityEvent(onExitLongPress);
            dataSet = null;
        }
        #endregion
    }
}

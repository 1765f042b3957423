// Stand-in for the Unity engine's Selectable, Button, Slider and ColorBlock (UnityEngine.UI). A selectable follows the
// pointer (inside, pressed) into its selection state and shows it on its target graphic: with the ColorTint transition
// the state's colour goes to the graphic's CanvasRenderer at once (the engine fades it over fadeDuration).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public partial struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color(1f, 1f, 1f, 1f),
                    highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
                    pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
                    disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }
    }

    public partial class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3
        }

        protected enum SelectionState
        {
            Normal = 0,
            Highlighted = 1,
            Pressed = 2,
            Disabled = 3
        }

        [SerializeField]
        private Transition m_Transition = Transition.ColorTint;

        [SerializeField]
        private ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private Graphic m_TargetGraphic;

        private bool isPointerInside;
        private bool isPointerDown;

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; DoStateTransition(currentSelectionState, true); }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                {
                    return SelectionState.Disabled;
                }

                if (isPointerDown)
                {
                    return SelectionState.Pressed;
                }

                return isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }

        /// <summary>
        /// Only the serialized flag counts here, while Unity's IsInteractable also gives false when
        /// a parent CanvasGroup blocks interaction.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }

        /// <summary>Without a target graphic set, the object's own Graphic is the target.</summary>
        protected override void Awake()
        {
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            isPointerInside = false;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
            base.OnDisable();
        }

        /// <summary>
        /// On a left press Unity also makes the object the EventSystem's selected object when it is
        /// interactable and has navigation; this stub never selects it.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                isPointerDown = true;
                DoStateTransition(currentSelectionState, false);
            }
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                isPointerDown = false;
                DoStateTransition(currentSelectionState, false);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            DoStateTransition(currentSelectionState, false);
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // SpriteSwap and Animation do nothing in this stub, whereas Unity swaps the target's
            // sprite or sets an Animator trigger for them.
            if (m_Transition != Transition.ColorTint || m_TargetGraphic == null || !gameObject.activeInHierarchy)
            {
                return;
            }

            Color tint = state == SelectionState.Highlighted ? m_Colors.highlightedColor
                : state == SelectionState.Pressed ? m_Colors.pressedColor
                : state == SelectionState.Disabled ? m_Colors.disabledColor : m_Colors.normalColor;
            m_TargetGraphic.canvasRenderer.SetColor((Vector4)tint * m_Colors.colorMultiplier);
        }
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }
    }

    /// <summary>A value from 0 to 1; the handle and fill are not moved here.</summary>
    public partial class Slider : Selectable
    {
        [SerializeField]
        private float m_Value;

        public float value
        {
            get { return m_Value; }
            // The bounds are fixed at 0 and 1 and onValueChanged is never raised here, unlike
            // Unity, which clamps to minValue and maxValue, rounds when wholeNumbers is set and
            // notifies listeners.
            set { m_Value = Mathf.Clamp01(value); }
        }
    }
}

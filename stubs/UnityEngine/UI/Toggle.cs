// Stand-in for the Unity engine's Toggle and ToggleGroup (UnityEngine.UI). A toggle keeps its isOn, tells its
// onValueChanged listeners of each change and, in a group, turns the group's other toggles off when it turns on; a
// group that allows no switch-off keeps its last toggle on. The group's list holds its active toggles.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private ToggleGroup m_Group;

        [SerializeField]
        private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }

                m_IsOn = value;
                // Unlike Unity, which also requires the group itself to be active and enabled,
                // this stub checks only the toggle's own state.
                if (m_Group != null && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }

                onValueChanged.Invoke(m_IsOn);
            }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null)
                {
                    m_Group.UnregisterToggle(this);
                }

                m_Group = value;
                // Unity also turns the group's other toggles off here when this toggle is on; this
                // stub only registers it.
                if (m_Group != null && IsActive())
                {
                    m_Group.RegisterToggle(this);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null)
            {
                m_Group.RegisterToggle(this);
            }
        }

        protected override void OnDisable()
        {
            if (m_Group != null)
            {
                m_Group.UnregisterToggle(this);
            }

            base.OnDisable();
        }

        /// <summary>A left click flips the toggle when it is active and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public partial class ToggleGroup : UIBehaviour
    {
        [SerializeField]
        private bool m_AllowSwitchOff;

        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        public IEnumerable<Toggle> ActiveToggles()
        {
            return m_Toggles.FindAll(t => t.isOn);
        }

        public bool AnyTogglesOn()
        {
            return m_Toggles.Exists(t => t.isOn);
        }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle))
            {
                m_Toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        internal void NotifyToggleOn(Toggle toggle)
        {
            // Unity throws when the toggle is not in this group; this stub does not check.
            foreach (Toggle other in m_Toggles.ToArray())
            {
                if (other != toggle)
                {
                    other.isOn = false;
                }
            }
        }
    }
}

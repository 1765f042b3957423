/*
 * Turns a ToggleGroup into a tab bar built from the Toggle children of root. Awake fetches the
 * group's private toggle list by reflection, and RefreshTabItems wires each child to the group,
 * the select listener and the pre-check. A toggle turning on reports the first active toggle
 * through OnTabSelectChanged, and clicks on ToggleEx children can be vetoed through
 * OnPreCheckTabItem before they change state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using CoreFoundation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    [Pair("Lua", "TabManager")]
    public class TabManager : ToggleGroup
    {
        public Action<Toggle, string> OnTabSelectChanged;

        /// <summary>
        /// Returning false blocks the click on a ToggleEx child; when unset, every click is
        /// allowed.
        /// </summary>
        public Func<Toggle, string, bool> OnPreCheckTabItem;

        [SerializeField]
        Toggle defaultSelect = null;

        [SerializeField]
        Transform root;

        List<Toggle> toggles = null;

        public void RefreshTabItems(bool resetOn = false)
        {
            // toggles is the group's own registered list, so clearing it drops all registrations
            // before the children under root are assigned to this group again.
            toggles.Clear();
            for (int i = 0, cnt = root.childCount; i < cnt; ++i)
            {
                var trans = root.GetChild(i);
                var t = trans.GetComponent<Toggle>();
                if (null != t)
                {
                    t.group = this;
                    // Removing before adding keeps one listener per toggle when RefreshTabItems
                    // runs more than once; OnPreCheck below is handled the same way.
                    t.onValueChanged.RemoveListener(OnTabSelect);
                    if (resetOn)
                    {
                        // Cleared before the listener is attached, so the reset does not raise
                        // OnTabSelectChanged.
                        t.isOn = false;
                    }
                    t.onValueChanged.AddListener(OnTabSelect);
                    var toggleEx = t as ToggleEx;
                    if (null != toggleEx)
                    {
                        toggleEx.OnPreCheck -= PreCheckTabItem;
                        toggleEx.OnPreCheck += PreCheckTabItem;
                    }
                }
            }
        }

        public void SetSelectTabByName(string key, bool delay = false)
        {
            if(delay)
            {
                StartCoroutine(DelaySelectTabItem(key));
            }
            else
            {
                // Matches GameObject names; the first match is turned on, and an unknown name does
                // nothing.
                foreach (var t in toggles)
                {
                    if (t.name == key)
                    {
                        t.isOn = true;
                        break;
                    }
                }
            }
        }


        public void SetSelectTab(Toggle toogle, bool delay = false)
        {
            SetSelectTabByName(toogle.name, delay);
        }

        protected override void Awake()
        {
            base.Awake();
            // The tabs keep one selection; clicking the selected tab cannot switch it off.
            allowSwitchOff = false;
            if (null == root)
            {
                root = transform;
            }
            // Reads the non-public m_Toggles field of the base type, which gives the same list
            // object the group uses.
            toggles = (List<Toggle>)GetType()
                .BaseType.InvokeMember("m_Toggles", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.NonPublic, null, this, null);
            RefreshTabItems(true);
            if(null != defaultSelect)
            {
                // Selected by name one frame later through DelaySelectTabItem.
                SetSelectTab(defaultSelect, true);
            }
        }

        void OnTabSelect(bool select)
        {
            // Toggles turning off also call this with false and are ignored, so a switch notifies
            // only for the toggle turning on.
            if (!select)
            {
                return;
            }
            // Reports the first toggle that is on, not the toggle that raised the event.
            foreach (var t in ActiveToggles())
            {
                NotifySelected(t);
                break;
            }
        }
        #region Selected
        void NotifySelected(Toggle toggle)
        {
            OnTabSelectChanged?.Invoke(toggle, toggle.name);
        }

        IEnumerator DelaySelectTabItem(string key)
        {
            yield return 0;
            SetSelectTabByName(key);
        }
        #endregion

        #region precheck
        bool PreCheckTabItem(Toggle toggle)
        {
            if (null == OnPreCheckTabItem)
            {
                return true;
            }
            return OnPreCheckTabItem(toggle, toggle.name);
        }
        #endregion
    }
}

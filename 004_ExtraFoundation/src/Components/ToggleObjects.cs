/*
 * Mirrors the sibling Toggle's state onto two object lists: when the Toggle is on, actives are
 * activated and deactives deactivated, and the reverse when it is off. Awake caches the Toggle,
 * subscribes and applies the current state at once, and OnDestroy unsubscribes. It also runs in
 * edit mode.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Toggle))]
    public class ToggleObjects : MonoBehaviour
    {
        [SerializeField] GameObject[] actives = new GameObject[0];

        [SerializeField] GameObject[] deactives = new GameObject[0];

        /// <summary>
        /// Serialized but hidden; filled from GetComponent in Awake when empty.
        /// </summary>
        [SerializeField, HideInInspector]
        Toggle toggle;

        void Awake()
        {
            if(null == toggle)
            {
                toggle = GetComponent<Toggle>();
            }
            if(null != toggle)
            {
                toggle.onValueChanged.AddListener(OnToggleValueChanged);
                OnToggleValueChanged(toggle.isOn);
            }
        }

        void OnDestroy()
        {
            if(null != toggle)
            {
                toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
            }            
        }

        void OnToggleValueChanged(bool value)
        {
            for (int i = 0; i < actives.Length; ++i)
            {
                var v = actives[i];
                // Null entries are skipped.
                if (null != v)
                {
                    v.SetActive(value);
                }
            }

            for (int i = 0; i < deactives.Length; ++i)
            {
                var v = deactives[i];
                if (null != v)
                {
                    v.SetActive(!value);
                }
            }
        }
    }
}

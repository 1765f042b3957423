/*
 * A Toggle that passes a click on to the base Toggle only when OnPreCheck is unset or returns
 * true, so a false result leaves isOn unchanged; the delegate is dropped on destroy.
 */
using UnityEngine;
using CoreFoundation;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
namespace ExtraFoundation.Components
{
    [Pair("Lua", "ToggleEx")]
    public class ToggleEx : UnityEngine.UI.Toggle
    {
        public Func<ToggleEx, bool> OnPreCheck;
        public override void OnPointerClick(PointerEventData eventData)
        {
            if(null != OnPreCheck)
            {
                if (!OnPreCheck(this))
                {
                    return;
                }
            }
            base.OnPointerClick(eventData);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            OnPreCheck = null;
        }
    }
}

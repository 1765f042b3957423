/*
 * Gives each instance a generated element name from a shared static counter that runs 0 to 100 and
 * wraps, before the base Awake derives the ID from it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ExtraFoundation.Components
{
    /// <summary>
    /// UIGuide元素
    /// </summary>
    [AddComponentMenu("MelvaLio/Extra/UIGuide Dynamic Element")]
    public class DynamicUIGuideElement : UIGuideElement
    {
        static int index = 0;

        protected override void Awake()
        {
            elementName = "Dynamic UIGuideElement_" + index.ToString();
            index++;
            index = index > 100 ? 0 : index;
            base.Awake();
        }
    }
}

/*
 * A UITableItem subclass that only adds a serialized transition field, defaulting to sprite swap.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    public class UIElementItem : UITableItem
    {
        [SerializeField]
        private Selectable.Transition transition = Selectable.Transition.SpriteSwap;
    }
}

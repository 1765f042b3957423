/*
 * Four list arrangement directions, plus four item corners whose integer values mirror them one to
 * one.
 */
namespace ExtraFoundation.Components {
#region Enum ListItemArrangeType
    public enum ListItemArrangeType {
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft,
    }
#endregion

#region Enum ItemCornerEnum
    /// <summary>
    /// Each corner takes an arrange type's value, so LeftTop equals 1, like BottomToTop.
    /// </summary>
    public enum ItemCornerEnum {
        LeftBottom = (int) ListItemArrangeType.TopToBottom,
        LeftTop = (int) ListItemArrangeType.BottomToTop,
        RightTop = (int) ListItemArrangeType.LeftToRight,
        RightBottom = (int) ListItemArrangeType.RightToLeft,
    }
#endregion
}

/*
 * Lists comparison modes with fixed values: Disabled is 0, then Always and Never, then the
 * relational operators.
 */
namespace CoreFoundation
{
    /// <summary>
    /// 比较模式
    /// </summary>
    public enum CompareMode
    {
        Disabled = 0,
        Always = 1,
        Never = 2,
        Equal = 3,
        NotEqual = 4,
        Less = 5,
        LessEqual = 6,
        Greater = 7,
        GreaterEqual = 8
    }
}

namespace CoreFoundation.Utilities
{
    /// <summary>
    /// 动画事件监听者（由MecanimEventManager按Animator登记）
    /// </summary>
    public interface IMecanimEventListener
    {
    }
}

namespace YunvaIM
{
    /// <summary>
    /// 通用事件包
    /// </summary>
    public class InvokeEventClass
    {
        /// <summary>
        /// 类型
        /// </summary>
        public ProtocolEnum eventType;

        /// <summary>
        /// 具体附加数据
        /// </summary>
        public object dataObj;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="EventType">类型</param>
        /// <param name="DataObj">具体附加数据</param>
        public InvokeEventClass(ProtocolEnum EventType, object DataObj)
        {
            // Both values are stored as given, with no check. dataObj keeps the caller's
            // reference.
            eventType = EventType;
            dataObj = DataObj;
        }
    }
}

namespace CoreFoundation
{
    /// <summary>
    /// 可调遣接口
    /// </summary>
    public interface IMappable
    {
        /// <summary>
        /// 在已被映射时
        /// </summary>
        void OnMaped(UFullDataSet fullDataSet);
    }
}

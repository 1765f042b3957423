namespace CoreFoundation
{
    /// <summary>
    /// 生成池的回调方法。
    /// </summary>
    public delegate bool SpawnerRecycler(IPoolObject poolObject);
}

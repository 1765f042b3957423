namespace CoreFoundation
{
    /// <summary>
    /// Pool object.
    /// </summary>
    public interface IPoolObject
    {
        /// <summary>
        /// Clone this instance.
        /// </summary>
        IPoolObject Clone();

        /// <summary>
        /// 创建后执行
        /// </summary>
        void OnBuilded(SpawnerRecycler recycler);

        /// <summary>
        /// 生成时执行
        /// </summary>
        void OnSpawned();

        /// <summary>
        /// 使用时执行
        /// </summary>
        void OnUsed(params object[] arguments);
        
        /// <summary>
        /// 回收时执行
        /// </summary>
        void OnRecycled();

        /// <summary>
        /// In the destroy.
        /// </summary>
        bool OnDestroying();
    }
}

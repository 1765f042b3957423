namespace CoreFoundation.Json
{
    /// <summary>
    /// Importer func.
    /// </summary>
    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

    /// <summary>
    /// 进口功能
    /// </summary>
    internal delegate object ImporterFunc(object input);
}

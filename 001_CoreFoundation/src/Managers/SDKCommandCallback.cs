namespace CoreFoundation.Managers
{
    /// <summary>
    /// SDK command callback.
    /// </summary>
    public delegate void SDKCommandCallback(string name, object[] parameters);
}

namespace CoreFoundation.Managers
{
    /// <summary>
    /// SDK command bind handler.
    /// </summary>
    public delegate bool SDKCommandBindHandler(string name, object[] parameters);
}

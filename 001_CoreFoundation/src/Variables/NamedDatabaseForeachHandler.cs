using CoreFoundation.Variables;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// Named database foreach handler.
    /// </summary>
    public delegate bool NamedDatabaseForeachHandler(NamedVariable variable);
}

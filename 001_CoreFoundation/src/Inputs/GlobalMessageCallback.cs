using System.Collections;

using CoreFoundation.Variables;

namespace CoreFoundation.Inputs
{
    /// <summary>
    /// Global message callback.
    /// </summary>
    /// <param name="parameters">Paramters.</param>
    public delegate void GlobalMessageCallback(IDictionary parameters);
}

/*
 * A concrete handle with only the base behaviour, for operations that finish when Complete is
 * called.
 */
using UnityEngine;


namespace CoreFoundation {
    public class DefaultHandle : YieldHandle { }
}

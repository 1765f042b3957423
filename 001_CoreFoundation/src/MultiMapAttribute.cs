using System;

namespace CoreFoundation
{
    /// <summary>
    /// The multiple group map
    /// </summary>
    public sealed class MultiMapAttribute : Attribute
    {
        /// <summary>
        /// A marker with no data; its presence alone carries the meaning.
        /// </summary>
        public MultiMapAttribute()
        {
        }
    }
}

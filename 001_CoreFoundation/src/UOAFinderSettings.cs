using System;

namespace CoreFoundation
{
    /// <summary>
    /// UObject agent finder override you information
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class UOAFinderSettings : Attribute
    {
        /// <summary>
        /// Gets the display name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the category in the list of options
        /// </summary>
        public string Category { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UOAFinderSettings" /> class
        /// </summary>
        /// <param name="name">Item name</param>
        public UOAFinderSettings(string name)
        {
            // Without a category the item is listed with an empty category string rather than
            // null.
            this.Name = name;
            this.Category = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UOAFinderSettings" /> class
        /// </summary>
        /// <param name="name">Item name</param>
        /// <param name="category">Item category</param>
        public UOAFinderSettings(string name, string category)
        {
            // Both values are stored as given; nothing here checks for null or empty names.
            this.Name = name;
            this.Category = category;
        }
    }
}

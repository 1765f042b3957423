/*
 * Base for the objects a group holds; GetGraphList adds nothing unless a subclass overrides it.
 */
namespace Director
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    public abstract class DirectorContainer : DirectorObject
    {
        internal virtual void GetGraphList(List<DirectorGraph> graphList)
        {

        }
    }
}

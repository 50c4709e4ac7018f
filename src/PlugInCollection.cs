using System;
using System.Collections.Generic;

namespace Nokia.RD.PlugIn
{
    /// <summary>
    /// A list of plug-in items; Contains compares them through PlugInItem.Equals.
    /// </summary>
    public class PlugInCollection : List<PlugInItem>
    {
        public PlugInCollection(PlugInManager plugInManager)
        {
        }

        /// <summary>
        /// The item whose PlugInType is exactly the given type, or null.
        /// </summary>
        public PlugInItem Find(Type plugInType)
        {
            foreach (PlugInItem item in this)
            {
                if (item.PlugInType == plugInType)
                {
                    return item;
                }
            }
            return null;
        }
    }
}

/*
 * Declares callback signatures for a plug-in item that changed or created an instance.
 */
using Nokia.RD.PlugIn.Attributes;

namespace Nokia.RD.PlugIn
{
    public delegate void PlugInItemChangedEventHandler(PlugInItem sender);
    public delegate void PlugInItemInstanceCreatedEventHandler(PlugInItem sender, object instance);
}

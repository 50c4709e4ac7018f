namespace Nokia.RD.PlugIn.Attributes
{
    /// <summary>
    /// How instances of a plug-in are created. The older names are aliases of the same values.
    /// </summary>
    public enum PlugInCreationMode
    {
        Default,
        DefaultBehaviour = Default,
        WhenActivated = Default,
        SingleInstanceForOneOrMoreUsers,
        SingleInstance = SingleInstanceForOneOrMoreUsers,
        Once = SingleInstanceForOneOrMoreUsers,
        MultipleInstances,
        MultiInstance = MultipleInstances,
        PerCall = MultipleInstances
    }

    /// <summary>
    /// How a plug-in is shown when it is activated. The older names are aliases of the same values.
    /// </summary>
    public enum PlugInVisualStyle
    {
        Undefined,
        DefaultStyle = Undefined,
        None,
        ModelessDialog,
        ModalDialog,
        View,
        MdiChild = View,
        Embedded = View,
        DockingViewLeft,
        DockingViewRight,
        DockingViewTop,
        DockingViewBottom,
        DockingViewAll,
        DockingView = DockingViewAll,
        WindowEmbeddedIntoPlugIn,
        WindowEmbeddedIntoPlugInManager,
        EmbeddedMainWindow,
        ModelessWindow
    }

    public enum PlugInVisibility
    {
        Default,
        Hidden,
        Enabled
    }

    public enum PlugInShortcut
    {
        U
    }
}

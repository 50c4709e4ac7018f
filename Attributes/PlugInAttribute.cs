using System;

namespace Nokia.RD.PlugIn.Attributes
{
    /// <summary>
    /// Marks a class as a plug-in and describes how the host shows and creates it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PlugInAttribute : Attribute
    {
        public PlugInAttribute()
        {
            MenuVisible = true;
            CanAutoStart = true;
        }

        public string Name { get; set; }
        public string MenuPath { get; set; }
        public string MenuGroup { get; set; }
        public string MenuTooltip { get; set; }
        public PlugInShortcut MenuShortcut { get; set; }
        public string MenuText { get; set; }
        public bool MenuVisible { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public PlugInVisualStyle VisualStyle { get; set; }
        public string Homepage { get; set; }
        public string Email { get; set; }
        public PlugInCreationMode CreationMode { get; set; }
        public string IconResourceName { get; set; }
        public PlugInVisibility Visibility { get; set; }
        public bool CanAutoStart { get; set; }
        public bool LaunchWhenEnabled { get; set; }
    }

    /// <summary>
    /// Marks the constructor that the plug-in manager uses to create the plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public class PlugInConstructorAttribute : Attribute
    {
    }
}

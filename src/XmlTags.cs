/*
 * Holds the element and attribute names of the plug-in configuration XML, so that the manager's
 * XPath queries, reads and writes all use one spelling; changing a value changes which elements
 * existing configuration files must contain to be found.
 */
using System;

namespace Nokia.RD.PlugIn
{
	[System.Reflection.Obfuscation(Exclude=true, ApplyToMembers=true)] //Exclude attributes and member names from obfuscation
	internal class XmlTags
	{
        public const string Active = "Active";
        public const string AllowMultipleInstances = "AllowMultipleInstances";
        /// <summary>
        /// Attribute on each plug-in item naming its assembly file; relative names are resolved
        /// against the search paths, and the host-configuration merge matches the literal
        /// "Assembly", so the two must stay equal.
        /// </summary>
        public const string Assembly = "Assembly";
        public const string Author = "Author";
        /// <summary>
        /// Attribute holding the full type name passed to Assembly.GetType, which here is
        /// case-sensitive and throws when the type is missing.
        /// </summary>
        public const string Class = "Class";
        public const string ChangeList = "ChangeList";
        public const string Commands = "Commands";
        public const string CommandItem = "CommandItem";
        /// <summary>
        /// Used both as the root element of the working document and as the child of PlugIns that
        /// is selected by its Name attribute.
        /// </summary>
        public const string Configuration = "Configuration";
        public const string ConfigurationVersion = "ConfigurationVersion";
        public const string DisplayName = "DisplayName";
        public const string Description = "Description";
        public const string Download = "Download";
        /// <summary>
        /// A plug-in item is only added when it has a descendant element of this name; the manager
        /// does not read its value.
        /// </summary>
        public const string Enable = "Enable";
        public const string ExternalOrientation = "ExternalOrientation";
        public const string Extractable = "Extractable";
        public const string FileInfo = "FileInfo";
        public const string FileInfoItem = "FileInfoItem";
        public const string HostApplicationName = "HostApplicationName";
        public const string HostApplicationVersion = "HostApplicationVersion";
        public const string HostApplicationVersionString = "HostApplicationVersionString";
        public const string Icon = "Icon";
        public const string InternalOrientation = "InternalOrientation";
        public const string IsCustomPlugInWindow = "IsCustomPlugInWindow";
        public const string IsVisible = "IsVisible";
        public const string LaunchWindowModally = "LaunchWindowModally";
        public const string Local = "Local";
        public const string Manual = "Manual";
        public const string Merge = "Merge";
        public const string MandatoryPlugIn = "MandatoryPlugIn";
        public const string Menu = "Menu";
        public const string MergeType = "MergeType";
        public const string MenuAdded = "MenuAdded";
        public const string Name = "Name";
        public const string OverrideCommandSettings = "OverrideCommandSettings";
        public const string Path = "Path";
        /// <summary>
        /// Container element; when a file being saved lacks it, one is created under the document's
        /// last child.
        /// </summary>
        public const string PlugIns = "PlugIns";
        public const string PlugInAuthor = "PlugInAuthor";
        public const string PlugInID = "PlugInID";
        /// <summary>
        /// One child of a named configuration per plug-in.
        /// </summary>
        public const string PlugInItem = "PlugInItem";
        public const string PlugInName= "PlugInName";
        public const string PlugInVersion = "PlugInVersion";
        public const string PlugInFiles = "PlugInFiles";
        public const string Priority = "Priority";
        public const string PriorityString = "PriorityString";
        public const string Queued = "Queued";
        public const string ReloadOnCrash = "ReloadOnCrash";
        public const string RequiresPlugInManagerVersion= "RequiresPlugInManagerVersion";
        public const string Size = "Size";
        public const string StartWhenEnabled = "StartWhenEnabled";
        public const string StateOnReload = "StateOnReload";
        /// <summary>
        /// Written with the value "2" on each configuration the manager saves.
        /// </summary>
        public const string Version = "Version";
        public const string WindowState = "WindowState";
        public const string WindowType = "WindowType";
        public const string X = "X";
        public const string Y = "Y";
	}
}

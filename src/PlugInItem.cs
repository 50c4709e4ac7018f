using System;
using System.Text;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Configuration;


using Nokia.RD.PlugIn;
using Nokia.RD.PlugIn.Attributes;
using Nokia.RD.PlugIn.Automation;

namespace Nokia.RD.PlugIn
{
	//------------------------------------------------------------------------
	#region Class : PlugInItem
	/// <summary>
	/// PlugInItem is the class containing all information about the plug-in, that the 
    /// plug-in as such wants to define :
    /// 
    /// Standard information, allways availible for a plug-in:
    ///    : Name
    ///    : Description   
    ///    : Group
    ///    
    /// Plug-in Attribute Information. Only availible, when the plug-in takes advantage of the 
    /// PlugInAttribute:
    ///    : IconResourceName
    ///    : CreationMode
    ///    : MenuText
    ///    : MenuPath
    ///    : MenuGroup
	/// </summary>
	#endregion
	//------------------------------------------------------------------------
    public class PlugInItem : IDisposable
    {
        #region Events
        //-------------------------------------------------------------------
        #region Event : PlugInActivated
        /// <summary>
        /// Event thrown, when the wanted plug-in has been Activated.
        /// </summary>
        public event PlugInItemChangedEventHandler PlugInActivated;
        #endregion
        //-------------------------------------------------------------------
        #region Event : PlugInDeactivated
        /// <summary>
        /// Event thrown, when the wanted plug-in has been Deactivated.
        /// </summary>
        public event PlugInItemChangedEventHandler PlugInDeactivated;
        #endregion
        //-------------------------------------------------------------------
        #region Event : PlugInCreated
        /// <summary>
        /// Event thrown, when the wanted plug-in has created a new plug-in instance.
        /// It is used in Siden to know when to create a new instance of the plug-in.
        /// </summary>
        public event PlugInItemInstanceCreatedEventHandler PlugInCreated;
        #endregion
        //-------------------------------------------------------------------
        #endregion         

        //-------------------------------------------------------------------

        #region Member Variables                
        private bool m_isConstructing = false;
        private string m_name;
        private string m_group;
        private string m_description;
        private string m_homepage;
        private string m_email;

        // Shortcut to the instance that is currently being created.
        private PlugInInstanceData currentInstance;  
        
        // Holds a list of plug-in instances, that are associated with the PlugInItem.
        // A plug-in can actually have several instances, as using the PlugInCreationMode property
        // its possible for the plug-in to create several instances of itself, for use multiple UI
        // instances in Siden.
        private List<PlugInInstanceData> m_plugInInstances; 

        // Holds the plug-in instance information, retrived from Siden's RegEdit Configuration file.
        private XmlNodeList customConfigs;
        /// <summary>
        /// Index of the next saved Instance whose CustomSettings is handed out while dependencies
        /// are resolved.
        /// </summary>
        private int loadingInstanceNumber;

        /// <summary>
        /// Number of instances created so far; also the index of the saved Instance used for the
        /// next one.
        /// </summary>
        private int creatingInstanceNumber;

        private Type m_plugInType;        
        private PlugInCollection m_dependencies;
        private PlugInManager m_plugInManager;
        /// <summary>
        /// Number of outstanding Enable calls; IsEnable is true while it is above zero.
        /// </summary>
        private int m_referenceCount = 0;

        
        // To allow the plug-in to execute without the need of user activation.
        private bool m_canAutoStart = true;
        private bool m_shouldAutoStart;

        // To allow the user to disable the plug-in, when defined by the plug-in.
        private bool m_canBeEnabledDisabledByUser = true;
        
        // Holds the absolute filename from where the plug-in was Loaded, including 
        // relative path as well as filename. This was stored in Siden's Configuration file.
        private string m_assemblyFilenameFromConfiguration;

        private bool m_isOwnedByHostingApplication;

        private bool m_isRoot;
        private bool m_startWhenEnabled;
        private bool m_active;
        
        // Holds the plug-ins XML Configuration File.
        private XmlDocument m_configurationXmlDocument;

        
        // Some visual features of the plug-in:
        private PlugInVisibility m_visibility;        
        private string m_menuText;        
        private string m_menuPath;        
        private string m_menuGroup;        
        private string m_menuTooltip;

        // To be able to merge with menugroup, Siden uses a MenuItem.Id which must 
        // not exceed 127.
        private PlugInShortcut m_menuShortcut = PlugInShortcut.U;
        private bool m_menuVisible = true;

        // To inform the hosting application how to automatically create the plug-in.
        private PlugInCreationMode m_creationMode;
        
        private string m_iconResourceName;
        private Icon m_plugInIcon;
        private PlugInVisualStyle m_visualStyle;
        private Size m_size;

        private bool m_hasBeenDisposed = false;
        private PlugInCommand[] m_plugInCommands;
        bool m_isPlugInFunctional = true;        
        private object m_tag;
        #endregion

        //-------------------------------------------------------------------
        
        #region Construction / Destruction    
        //-------------------------------------------------------------------
        #region PlugInItem(PlugInManager plugInManager, object plugInInstance) Constructor: 
        /// <summary>
        /// Creates a new instance of the Plug-In
        /// </summary>
        /// <param name="plugInInstance">Plug-In Instance</param>
        /// <param name="plugInManager"> Refference to the Plug-In Manager </param>
        /// <param name="isOwnedByHostingApplication">True if the plug-in is owned by the hosting application (ie. if the PlugInManager.RegisterSignleUsePlugIn is used 
        /// to register an instance of the plug-in, this value should be set to true.</param> 
        public PlugInItem(PlugInManager plugInManager, object plugInInstance, bool isOwnedByHostingApplication)
        {
            if (plugInManager == null)
            {
                throw new ArgumentNullException("plugInManager");
            }

            if (plugInInstance == null)
            {
                throw new ArgumentNullException("plugInInstance");
            }

            m_plugInInstances = new List<PlugInInstanceData>();
            m_plugInManager = plugInManager;
            m_name = plugInInstance.GetType().Name;

            PlugInInstanceData instanceConfig = new PlugInInstanceData(this,plugInInstance,m_configurationXmlDocument);
            m_plugInInstances.Add(instanceConfig);

            // Set before the attribute is read, which uses PlugInType for the name fallback and
            // the scan-path check.
            m_plugInType = plugInInstance.GetType();

            m_canAutoStart = false;
            m_creationMode = PlugInCreationMode.SingleInstanceForOneOrMoreUsers;
            m_visibility = PlugInVisibility.Hidden;
            m_canBeEnabledDisabledByUser = false;
            m_isRoot = true;

            m_isOwnedByHostingApplication = isOwnedByHostingApplication;
            if (m_isOwnedByHostingApplication)
            {
                // A host-owned item counts as enabled from the start, without Enable being called.
                m_referenceCount = 1;
            }

            object[] pluginAttribute = m_plugInType.GetCustomAttributes(typeof(PlugInAttribute), false);

            // The attribute is only read when exactly one is declared; otherwise the defaults
            // above stay.
            if (pluginAttribute.Length == 1)
            {
                ReadPlugInAttributeParameters(pluginAttribute[0] as PlugInAttribute);                
            }            

            // Copied after the attribute is read, so the initial instance takes the declared style
            // rather than the default.
            instanceConfig.VisualStyle = this.VisualStyle;
        }
		#endregion
        //-------------------------------------------------------------------
        #region PlugInItem(Type plugInType) Constructor: 
        /// <summary>
        /// Used by the PlugInManager to create the plug-ins implicitly needed by the hosting application.
        /// This plug-in is already created (as SingleInstance) and does not need to be created or enabled
        /// </summary>
        internal PlugInItem(Type plugInType)
        {
            m_plugInInstances = new List<PlugInInstanceData>();
            m_name = plugInType.Name;
            m_plugInType = plugInType;
            m_canAutoStart = false;
            m_creationMode = PlugInCreationMode.SingleInstanceForOneOrMoreUsers;
            m_visibility = PlugInVisibility.Hidden;
            m_canBeEnabledDisabledByUser = false;
            // Already enabled and owned by the host. No manager is given here; PlugInManager is
            // set when the item is added as a dependency.
            m_referenceCount = 1;
            m_isRoot = false;
            m_isOwnedByHostingApplication = true;
        }
		#endregion
        //-------------------------------------------------------------------
        #region PlugInItem(PlugInManager plugInManager, Type plugInType, PlugInAttribute plugInAttribute) Constructor
        /// <summary>
        /// Used by the PlugInManager when it is scanning a directory for plug-ins
        /// or parsing a .pif file
        /// </summary>
        public PlugInItem(PlugInManager plugInManager, Type plugInType, PlugInAttribute plugInAttribute)
        {
            m_plugInInstances = new List<PlugInInstanceData>();
            m_plugInManager = plugInManager;
            m_plugInType = plugInType;

            ReadPlugInAttributeParameters(plugInAttribute);

            m_isOwnedByHostingApplication = false;

            // Decided after reading the attribute, which may already have turned Default
            // visibility into Hidden or Enabled.
            if (m_visibility == PlugInVisibility.Hidden)
            {
                this.m_canBeEnabledDisabledByUser = false;
            }
            else
            {
                this.m_canBeEnabledDisabledByUser = true;
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region ReadPlugInAttributeParameters(PlugInAttribute plugInAttribute) Method
        /// <summary>
        /// Used by both constructors
        /// </summary>
        void ReadPlugInAttributeParameters(PlugInAttribute plugInAttribute)
        {
            if (plugInAttribute.Name == null || plugInAttribute.Name == string.Empty)
            {
                // PlugInType must already be set; every constructor that calls this sets it first.
                m_name = this.PlugInType.Name;
            }
            else
            {
                m_name = plugInAttribute.Name;
            }

            m_menuPath = plugInAttribute.MenuPath;
            if (m_menuPath != null)
            {
                // Only the menu path is escaped; MenuText and MenuGroup are kept as given. "File &
                // Edit" becomes "File &amp; Edit", the same form GetXmlElementValue returns for a
                // MenuPath read from the configuration.
                m_menuPath = m_menuPath.Replace("&", "&amp;");
            }
            m_menuGroup = plugInAttribute.MenuGroup;

            m_menuTooltip = plugInAttribute.MenuTooltip;
            m_menuShortcut = plugInAttribute.MenuShortcut;

            if (String.IsNullOrEmpty(plugInAttribute.MenuText))
            {
                // Name was resolved just above, so an empty MenuText falls back to the attribute
                // name or the type name.
                m_menuText = this.Name;
            }
            else
            {
                m_menuText = plugInAttribute.MenuText;
            }

            m_menuVisible = plugInAttribute.MenuVisible;
            
            m_description = plugInAttribute.Description;
            m_group = plugInAttribute.Group;
            m_visualStyle = plugInAttribute.VisualStyle;
            m_homepage = plugInAttribute.Homepage;
            m_email = plugInAttribute.Email;
            m_creationMode = plugInAttribute.CreationMode;
            m_iconResourceName = plugInAttribute.IconResourceName;

            m_visibility = plugInAttribute.Visibility;

            m_canAutoStart = plugInAttribute.CanAutoStart;
            m_startWhenEnabled = plugInAttribute.LaunchWhenEnabled;

            if (m_visibility == PlugInVisibility.Default)
            {
                // VisualStyle and Group were assigned above, so the attribute values are tested.
                // IsLocatedInScanPath is only evaluated when a style or group is set; it needs
                // PlugInManager and throws if the assembly has no files.
                if ((VisualStyle == PlugInVisualStyle.Undefined && (Group == null || Group == String.Empty)) 
                    || IsLocatedInScanPath == false)
                {
                    this.m_visibility = PlugInVisibility.Hidden;
                }                
                else
                {
                    this.m_visibility = PlugInVisibility.Enabled;
                }
            }
        }
		#endregion
        //-------------------------------------------------------------------
        #region Finalizer
		#region ~PlugInItem() Destructor: 
		/// <summary>
		/// Called from the PlugInManager for each of its PlugInItems when shutting down,
		/// Container (or Siden application) should be closed down by now so this destructor 
		/// is not called.
		/// Should only be called from the PlugInManager, never from a plug-in, since the PlugInManager
		/// is the owner of the PlugInItems 
		/// </summary>
		#endregion
		//-------------------------------------------------------------------
        ~PlugInItem()
        {
            // Only runs when Dispose was never called, since Dispose suppresses finalization.
            Dispose();
        }
		#endregion
        //-------------------------------------------------------------------
        #region void Dispose() Method:
        /// <summary>
        /// Called from the PlugInManager for each of its PlugInItems when shutting down,
        /// Container (or Siden application) should be closed down by now so this destructor 
        /// is not called.
        /// Should only be called from the PlugInManager, never from a plug-in, since the PlugInManager
        /// is the owner of the PlugInItems 
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization first keeps the finalizer from disposing a second time.
            // m_hasBeenDisposed is set only after DisposePlugIn, because GetShouldAutoStartPlugIn
            // must still see it as false there.
            System.GC.SuppressFinalize(this);
            if (m_plugInIcon != null)
            {
                m_plugInIcon.Dispose();
            }
            DisposePlugIn();

            m_hasBeenDisposed = true;
        }
        /// <summary>
        /// DisposePlugIn is called from PlugInManager.DeactivateAll(). Wich should be called when Siden is doing a SafetyExit, 
        /// ie when the application has crashed and there has been a/some unhandled exception in some plug-ins.
        /// </summary>
        void DisposePlugIn()
        {
            // See Active Property to see what happens when plugging out!!!
            m_shouldAutoStart = GetShouldAutoStartPlugIn();
            // The auto-start flag is captured just above, before deactivation, because
            // GetShouldAutoStartPlugIn needs Active to be true and would return false once it is
            // cleared. After Dispose sets m_hasBeenDisposed, ShouldAutoStart returns this captured
            // value, so SaveConfiguration still writes the state the plug-in had while it ran.
            this.Active = false;

            // Without a configuration document, the instances are neither disposed nor removed
            // from the list here.
            if (m_configurationXmlDocument != null && m_configurationXmlDocument.FirstChild != null)
            {
                XmlNode xmlInstances = m_configurationXmlDocument.FirstChild.SelectSingleNode("Instances");

                if (xmlInstances == null)
                {
                    xmlInstances = m_configurationXmlDocument.CreateElement("Instances");
                    m_configurationXmlDocument.FirstChild.AppendChild(xmlInstances);
                } 
                else // only save CustomSettings of Single Instance plugins if Siden is going down
                {
                    // Only when no instance is live and the plug-in is single-instance: the
                    // settings of the first saved instance become the item-level CustomSettings,
                    // replacing any existing ones.
                    if (PlugInInstanceDataColletion.Count == 0 && GetCreationMode() == PlugInCreationMode.SingleInstanceForOneOrMoreUsers)
                    {
                        XmlNode xmlInstanceFirst = xmlInstances.SelectSingleNode("Instance/CustomSettings");
                        if (xmlInstanceFirst != null)
                        {
                            XmlNode customSettings = m_configurationXmlDocument.FirstChild.SelectSingleNode("CustomSettings");
                            if (customSettings != null)
                            {
                                m_configurationXmlDocument.FirstChild.RemoveChild(customSettings);
                            }
                            // AppendChild moves a node that is already in the document. The first
                            // instance's CustomSettings thus leaves the Instances node and
                            // survives the RemoveAll below as the item-level settings.
                            m_configurationXmlDocument.FirstChild.AppendChild(xmlInstanceFirst);
                        }
                    }
                }
                // RemoveAll empties the Instances node of children and attributes. The node is
                // then rebuilt from the live instances, so the saved list matches the instances
                // open at this point.
                xmlInstances.RemoveAll();

                foreach (PlugInInstanceData instanceData in this.PlugInInstanceDataColletion)
                {
                    IDisposable pi = instanceData.Instance as IDisposable;

                    if (pi != null)
                    {
                        // Instances of host-owned items are not disposed, but they are still
                        // dropped from the list below.
                        if (!IsOwnedByHostingApplication)
                        {
                        pi.Dispose();
                        }
                    }
                    XmlNode xmlInstance = instanceData.InstanceConfiguration;
                    // AppendChild throws ArgumentException for a node created by another document,
                    // so the instance configuration must belong to m_configurationXmlDocument.
                    xmlInstances.AppendChild(xmlInstance);

                }            
                this.PlugInInstanceDataColletion.Clear();
            }

            m_tag = null;
        }

        #endregion
        //-------------------------------------------------------------------
        #region DisposeInstance(PlugInInstanceData instanceData) Method
        /// <summary>
        /// Disposes a single plug-in instance, e.g. when its UI is closed in the hosting application.
        /// For single instance plug-ins the custom settings of the instance are kept in the configuration.
        /// </summary>
        public void DisposeInstance(PlugInInstanceData instanceData)
        {
            if (GetCreationMode() == PlugInCreationMode.SingleInstanceForOneOrMoreUsers)
            {
                // A host that keeps its own instance list can turn this off. The instance is then
                // neither saved, disposed nor removed.
                if (!DisposeSingleInstancePlugInOnUIClose)
                {
                    return;
                }

                if (m_configurationXmlDocument != null && m_configurationXmlDocument.FirstChild != null)
                {
                    XmlNode customSettings = m_configurationXmlDocument.FirstChild.SelectSingleNode("CustomSettings");
                    if (customSettings != null)
                    {
                        m_configurationXmlDocument.FirstChild.RemoveChild(customSettings);
                    }
                    // The closing instance's settings move to item level, replacing the previous
                    // ones. The next instance uses them unless a saved Instance node remains for
                    // it.
                    m_configurationXmlDocument.FirstChild.AppendChild(instanceData.CustomSettings);
                }
            }

            IDisposable pi = instanceData.Instance as IDisposable;
            // Only IDisposable instances of items not owned by the host are removed; any other
            // instance stays listed.
            if (pi != null && !IsOwnedByHostingApplication)
            {
                this.PlugInInstanceDataColletion.Remove(instanceData);
                pi.Dispose();
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #endregion
        //-------------------------------------------------------------------
        #region Property : DisposeSingleInstancePlugInOnUIClose

        /// <summary>
        /// Dispose plugin instances when UI i closed in Siden. If the HostingApplication have its own extensions of the plugin instances list, this flag is useful.
        /// Default is true.
        /// 
        /// </summary>
        public bool DisposeSingleInstancePlugInOnUIClose
        {
            get
            {
                return disposeSingleInstancePlugInOnUIClose;
            }
            set
            {
                disposeSingleInstancePlugInOnUIClose = value;
            }
        }

        bool disposeSingleInstancePlugInOnUIClose = true;
        #endregion
        //-------------------------------------------------------------------
        #region Property : Name

        /// <summary>
        /// Get or sets the name of the plugin as it is defined by the plugin
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }
        #endregion        
        //-------------------------------------------------------------------
        #region Property : Group

        /// <summary>
        /// A group that the plug-in definitely belongs to
        /// </summary>
        public string Group
        {
            get
            {
                return m_group;
            }
            set
            {
                m_group = value;
            }
        }
        #endregion
        //-------------------------------------------------------------------        
        #region Property : Version
        /// <summary>
        /// Gets the version of the plug-in
        /// </summary>
        public string Version
        {
            get
            {
                Assembly assembly = this.PlugInType.Assembly;
                AssemblyName assemblyName = assembly.GetName();
                Version version = assemblyName.Version;
                return version.ToString();
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : FullPath
        /// <summary>
        /// Gets the full path of the plug-in (including the filename)
        /// </summary>
        public string FullPath
        {
            get
            {
                FileStream[] streams = this.PlugInType.Assembly.GetFiles();
                // Only the file names are read, so the streams are closed at once.
                foreach (FileStream stream in streams)
                {
                    stream.Close();
                }
                if (streams.Length > 0)
                {
                    return streams[0].Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : IsLocatedInScanPath

        /// <summary>
        /// Determines if the plug-in is located in the plug-in scan path
        /// </summary>
        public bool IsLocatedInScanPath
        {
            get
            {
                FileStream[] streams = this.PlugInType.Assembly.GetFiles();
                // Only the file names are read, so the streams are closed at once.
                foreach (FileStream stream in streams)
                {
                    stream.Close();
                }
                if (streams.Length > 0)
                {
                    // Prefix comparison made case-insensitive through ToLower. Throws
                    // PlugInException when the assembly has no files.
                    string plugInScanPath = this.PlugInManager.PlugInScanPath.ToLower();
                    return streams[0].Name.ToLower().StartsWith(plugInScanPath);
                }
                else
                {
                    throw new PlugInException("IsLocatedInScanPath failed because the plug-in doesn't consist of any files!!. Should never happen");
                }
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : Filename

        /// <summary>
        /// Gets the filename of the plug-in (without the path)
        /// </summary>
        public string Filename
        {
            get
            {
                try
                {
                    FileStream[] streams = this.PlugInType.Assembly.GetFiles();
                    // Only the file names are read, so the streams are closed at once.
                    foreach (FileStream stream in streams)
                    {
                        stream.Close();
                    }

                    if (streams.Length > 0)
                    {
                        string plugInScanPath = this.PlugInManager.PlugInScanPath.ToLower();

                        if (streams[0].Name.ToLower().StartsWith(plugInScanPath))
                        {
                            // The path below the scan path is kept, skipping the separator. With
                            // scan path "c:\plugins" and file "c:\plugins\sub\a.dll" this gives
                            // "sub\a.dll". The comparison ignores case, while the returned text
                            // keeps it.
                            return streams[0].Name.Substring(plugInScanPath.Length + 1);
                        }
                        else
                        {
                            return Path.GetFileName(streams[0].Name);
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error getting the filename of plug-in : " + Name + ", " + ex.ToString());
                    return string.Empty;
                }
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : Description
        /// <summary>
        /// A description of the plug-in as defined by the plug-in
        /// </summary>
        public string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;
            }
        }
        #endregion        
        //-------------------------------------------------------------------
        #region Property : Homepage

        public string Homepage
        {
            get
            {
                return m_homepage;
            }
            set
            {
                m_homepage = value;
            }
        }

        #endregion
        //-------------------------------------------------------------------
        #region Property : Email

        public string Email
        {
            get
            {
                return m_email;
            }
            set
            {
                m_email = value;
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : PlugInType
        /// <summary>
        /// The plug-in class as a System.Type
        /// </summary>
        public Type PlugInType
        {
            get
            {
                return m_plugInType;
            }
        }
        #endregion        
        //-------------------------------------------------------------------
        #region Property : ConfigurationXml        
        /// <summary>
        /// The plug-ins XML Configuration in as an XmlNode
        /// </summary>
        public XmlNode ConfigurationXml
        {
            get
            {
                // Requires LoadConfiguration or CreatePlugInConfiguration to have run first.
                return m_configurationXmlDocument.FirstChild;
            }
        }
        #endregion        
        //-------------------------------------------------------------------
        #region Property : MenuPath

        /// <summary>
        /// Holds the plug-in MenuPath property value as defined by the plug-in 
        /// </summary>
        public string MenuPath
        {
            get
            {
                return m_menuPath;
            }
            set
            {
                m_menuPath = value;
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : MenuGroup

        /// <summary>
        /// The MenuGroup as defined by the plug-in
        /// </summary>
        public string MenuGroup
        {
            get
            {
                return m_menuGroup;
            }
            set
            {
                m_menuGroup = value;
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : MenuText

        /// <summary>
        /// The MenuText as defined by the plug-in
        /// </summary>
        public string MenuText
        {
            get
            {
                return m_menuText;
            }
            set
            {
                m_menuText = value;
            }
        }
        #endregion
        //-------------------------------------------------------------------

        #region Property : MenuShortcut

        /// <summary>
        /// The MenuShorcut as defined by the plug-in
        /// </summary>
        public PlugInShortcut MenuShortcut
        {
            get
            {
                return m_menuShortcut;
            }
            set
            {
                m_menuShortcut = value;
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : MenuTooltip

        /// <summary>
        /// The MenuTooltip as defined by the plug-in
        /// </summary>
        public string MenuTooltip
        {
            get
            {
                return m_menuTooltip;
            }
            set
            {
                m_menuTooltip = value;
            }
        }       
        #endregion
        //-------------------------------------------------------------------
        #region Property : Icon
        /// <summary>
        /// The icon resource to use for this plug-in tool.
        /// </summary>
        public Icon Icon
        {
            get
            {
                if (m_plugInIcon == null && m_iconResourceName != null && 
                    m_iconResourceName != string.Empty)
                {
                    // Looked up first qualified by the type's namespace, then by the bare name.
                    // The Icon constructor throws if neither name is found. The icon is cached and
                    // disposed by Dispose.
                    string resourceName = this.PlugInType.Namespace + "." + m_iconResourceName;
                    Stream iconStream = this.PlugInType.Assembly.GetManifestResourceStream(resourceName);
                    if (iconStream == null)
                    {
                        iconStream = this.PlugInType.Assembly.GetManifestResourceStream(m_iconResourceName);
                    }
                    m_plugInIcon = new Icon(iconStream);
                }
                return m_plugInIcon;
            }
            set
            {
                m_plugInIcon = value;
            }
        }
        #endregion
        //------------------------------------------------------------------                
        #region Property : Visibility
        /// <summary>
        /// The plug-ins desiered visibility as defined by it.
		/// Can be overwritten with PlugInAttribute to hide or enhance system visibility
        /// </summary> 
        public PlugInVisibility Visibility
        {
            get
            {
                return m_visibility;
            }
        }
        #endregion
        //-------------------------------------------------------------------        
        #region Property : VisualStyle
        public PlugInVisualStyle VisualStyle
        {
            get
            {
                return m_visualStyle;
            }
            set
            {
                m_visualStyle = value;
            }
        }        
        #endregion
        //------------------------------------------------------------------
        #region Property : Size 
        /// <summary>
        /// Holds the initial size of the plug-in container window
        /// </summary>
        public Size Size
        {
            get
            {
                return m_size;
            }
            set
            {
                m_size = value;
            }
        }
        #endregion        
        //------------------------------------------------------------------
        #region Property : IsEnable
        /// <summary>
        /// Returns true if the plug-in has been enabled at least once and not disabled again
        /// </summary>
        public bool IsEnable
        {
            get
            {
                // Host-owned items start at one, so they report enabled without Enable being
                // called.
                return m_referenceCount > 0;
            }
        }
        #endregion
        //------------------------------------------------------------------
        #region Property : IsRoot
        /// <summary>
        /// Returns true if the plug-in was enabled directly and not as a dependency of another plug-in
        /// </summary>
        public bool IsRoot
        {
            get
            {
                return m_isRoot;
            }
        }
        #endregion

        
        #region Property : CreationMode
        /// <summary>
        /// The mode by which the plug-in should be created.
        /// See PlugInCreationMode for more information.
        /// </summary>
        public PlugInCreationMode CreationMode
        {
            get
            {
                return m_creationMode;
            }
            set
            {
                m_creationMode = value;
            }
        }
        #endregion
        //-------------------------------------------------------------------        
        #region Property : HasInstance
        /// <summary>
        /// Returns true if PlugInItem has one or more instance, false if not
        /// </summary>
        public bool HasInstance
        {
            get
            {
                return m_plugInInstances.Count > 0;
            }
        }
        #endregion
        //-------------------------------------------------------------------        
        #region Property : Instance        
        /// <summary>
        /// Gets the current plug-in instance. The plug-in is constructed the very first time
        /// an instance is referenced.
        /// </summary>
        public Object Instance
        {
            get
            {
                try
                {
                    // Re-entering this getter while this item is still being built means a
                    // dependency chain leads back to it. The flag is cleared in finally so that a
                    // failed construction can be tried again. An instance is only created while
                    // the list is empty; afterwards the current instance, or else the first one,
                    // is returned.
                    if (m_isConstructing)
                    {
                        throw new CircularDependencyException("Circular dependency detected while constructing PlugInItem : " + this.Name);
                    }
                    m_isConstructing = true;
                    //Construct the plug-in - this happens the very first time that an instance is referenced.
                    if (m_plugInInstances.Count == 0)
                    {
                        CreateInstance();
                    }
                }
                finally
                {
                    m_isConstructing = false;
                }

                if (currentInstance == null)
                {
                    return this.PlugInInstanceDataColletion[0].Instance;
                }

                return currentInstance.Instance;
            }
            set
            {
                // Only null is accepted, and only a lone instance is removed; with several
                // instances the list is left unchanged.
                Trace.Assert(value == null, "Should be null!");
                if (this.PlugInInstanceDataColletion.Count == 1)
                {
                    this.PlugInInstanceDataColletion.RemoveAt(0);
                }
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : Instance List
        /// <summary>
        /// Gets the list of plug-in instance lists
        /// </summary>
        public List<object> Instances
        {
            get
            {
                // A new list on every call, so changing it does not touch the item's instances.
                List<object> plugInInstances = new List<object>();

                foreach (PlugInInstanceData instanceData in PlugInInstanceDataColletion)
                {
                    plugInInstances.Add(instanceData.Instance);
                }
                return plugInInstances;
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : List of Instance Data Objects
        /// <summary>
        /// Property to get the list of plug-in instance data objects
        /// Each instance data object keeps track of the instance of the plug-in as well
        /// as the custom settings and other instance specific settings of the plug-in instance.
        /// </summary>
        public List<PlugInInstanceData> PlugInInstanceDataColletion
        {
            get
            {
                return m_plugInInstances;
            }
        }

        /// <summary>
        /// Do a search for the specified IPlugIn instance
        /// </summary>
        /// <returns>PlugInInstanceData</returns>
        public PlugInInstanceData FindInstanceData(object plugIn)
        {
            foreach (PlugInInstanceData instanceData in PlugInInstanceDataColletion)
            {
                // Matches the exact object, ignoring any Equals override of the plug-in. Null when
                // no instance matches.
                if (Object.ReferenceEquals(instanceData.Instance, plugIn))
                {
                    return instanceData;
                }
            }
            return null;
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : CurrentInstance
        /// <summary>
        /// get or sets the current plug-in instance
        /// When dispatching a plug-in event, CurrentIntance is set to the instance of the
        /// plug-in which is firing the event, to allow the receiver to know from which instance the
        /// event was fired.
        /// </summary>
        public PlugInInstanceData CurrentInstance
        {
            get
            {
                return currentInstance;
            }
            set
            {
               currentInstance = value;                
            } 
        }
        #endregion        
        //-------------------------------------------------------------------
        #region Property : Dependencies

        /// <summary>
        /// Provides a list of plug-ins that this plug-in depends on
        /// </summary>
        public PlugInCollection Dependencies
        {
            get
            {
                if (m_dependencies == null)
                {
                    BuildPlugInDependencyList();
                }
                return m_dependencies;
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : DependsOnThis
        /// <summary>
        /// Gets a list of plug-ins that depends on this plug-in
        /// </summary>
        public PlugInCollection DependsOnThis
        {
            get
            {
                PlugInCollection dependants = new PlugInCollection(this.m_plugInManager);

                // Reads Dependencies of every plug-in. This builds their lists on first use and
                // can scan the plug-in directory or throw PlugInException.
                for (int i = 0; i < this.m_plugInManager.PlugIns.Count; i++)
                {
                    if (this.m_plugInManager.PlugIns[i].Dependencies.Contains(this))
                    {
                        dependants.Add(this.m_plugInManager.PlugIns[i]);
                    }
                }
                return dependants;
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : ShouldAutoStart

        /// <summary>
        /// Holds a flag that defines if the plug-in should be automatically started
        /// </summary>
        public bool ShouldAutoStart
        {
            get
            {
                // True only when auto-start was requested and the attribute allows it.
                return m_shouldAutoStart && m_canAutoStart;
            }
        }

        #endregion
        //-------------------------------------------------------------------
        #region Property : StartWhenEnabled

        public bool StartWhenEnabled
        {
            get
            {
                return this.m_startWhenEnabled;
            }
        }
        #endregion
        //-------------------------------------------------------------------        
        #region Property : Active
        /// <summary>
        /// Holds a flag that defines if the plug-in is actived or not
        /// 
        /// Setting the flag fires the PlugInActivated or PlugInDeactivated event
        /// for the plugin. See PlugInManager.FirePlugInDeactivated().
        /// </summary>
        public bool Active
        {
            get
            {
                return this.m_active;
            }
            set
            {                
                if (value)
                {
                    // Activation fires at least once. For a multiple-instance plug-in with saved
                    // Instance nodes, it repeats until creatingInstanceNumber reaches their count.
                    // Only CreateInstance advances that counter, so each pass must lead a handler
                    // to create an instance or the loop does not end. With three saved Instance
                    // nodes and no instance yet, the events fire three times while the counter
                    // goes 0, 1, 2, 3.
                    do
                    {
                    this.m_active = true;

                    PlugInItemChangedEventHandler Activated = PlugInActivated;
                    if (Activated != null)
                    {
                        Activated(this);
                    }

                    this.PlugInManager.FirePlugInActivated(this);
                    } while (customConfigs != null && creatingInstanceNumber < customConfigs.Count && GetCreationMode() == PlugInCreationMode.MultipleInstances);                        
                }
                else
                {
                    if (m_active && HasInstance)
                    {
                        PlugInItemChangedEventHandler Deactivated = PlugInDeactivated;
                        if (Deactivated != null)
                        {
                            Deactivated(this);
                        }

                        this.PlugInManager.FirePlugInDeactivated(this);
                    }
                    // With more than one instance the flag stays set, so closing one instance of a
                    // multiple-instance plug-in leaves the item active for the others. The
                    // deactivation events above fire only if the item was active and still has an
                    // instance.
                    if (this.PlugInInstanceDataColletion.Count <= 1)
                    { // protect the flag for disable in case of multiple instances plugin
                        this.m_active = false;
                    }
                }
            }
        }
        #endregion              
        //-------------------------------------------------------------------
        #region Property : PlugInManager

        /// <summary>
        /// Holds a reference to the plug-in manager
        /// </summary>
        internal PlugInManager PlugInManager
        {
            get
            {
                return this.m_plugInManager;
            }
            set
            {
                m_plugInManager = value;
            }
        }

        #endregion
        //-------------------------------------------------------------------
        #region Property : MergeIntoApplicationMenu
        /// <summary>
        /// returns true if the hosting application should merge the plug-in into the application menu
        /// </summary>
        public bool MergeIntoApplicationMenu
        {
            get
            { 
                return this.m_menuVisible;
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : CanBeEnabledDisabledByUser

        public bool CanBeEnabledDisabledByUser
        {
            get
            {                
                return m_canBeEnabledDisabledByUser;
            }
        }

        #endregion
        //-------------------------------------------------------------------
        #region Property : HasBeenDisposed

        public bool HasBeenDisposed
        {
            get
            {
                return this.m_hasBeenDisposed;
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : IsOwnedByHostingApplication
        public bool IsOwnedByHostingApplication
        {
            get
            {
                return this.m_isOwnedByHostingApplication;
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Property : Tag
        /// <summary>
        /// Property to store some extra information by the Hosting application
        /// </summary>
        public object Tag
        {
            get 
            {
                return m_tag;
            }
            set 
            { 
                m_tag = value; 
            }
        }
        #endregion
        //-------------------------------------------------------------------
        
        #region Methods

        //-------------------------------------------------------------------
        #region Enable Method
        /// <summary>
        /// Called from the PlugInManager to enable the Plug-In
        /// </summary>
        public void Enable()
        {
            // Public callers enable the item as a non-root. Only Enable(true), as called from
            // LoadConfiguration, marks it as enabled directly, and that decides what
            // SaveConfiguration writes for Enable.
            Enable(false);
        }
        #endregion
        //-------------------------------------------------------------------
        #region Enable(bool isRoot) Method
        /// <summary>
        /// Called from the PlugInManager.Enable(string, string[]) to enable the 
        /// Plug-In including any of its dependencies
        /// </summary>
        internal void Enable(bool isRoot)
        {            
            int oldReferenceCount = m_referenceCount;

            try
            {
                if (m_referenceCount == 0)
                {
                    this.m_isRoot = isRoot;
                    // The count is raised before the dependencies are enabled. A dependency chain
                    // that leads back here then only increments the count instead of recursing
                    // again. Dependencies are enabled through Enable(), so they are never root.
                    m_referenceCount++;

                    for (int i = 0; i < this.Dependencies.Count; i++)
                    {
                        this.Dependencies[i].Enable();
                    }

                    m_plugInManager.FirePlugInEnabled(this);

                    if (this.StartWhenEnabled)
                    {
                        this.Active = true;
                    }
                }
                else
                {
                    m_referenceCount++;
                }
            }
            catch (Exception)
            {
                // On failure the count returns to its value before this call.
                this.m_referenceCount = oldReferenceCount;
                throw;
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region Disable(bool shouldDispose) Method

        public void Disable(bool shouldDispose)
        {
            int oldReferenceCount = m_referenceCount;
            try
            {
                // Only the release of the last reference disables the dependencies, fires the
                // event and optionally disposes. Every call lowers the count by one.
                if (m_referenceCount == 1)
                {
                    for (int i = 0; i < this.Dependencies.Count; i++)
                    {
                        this.Dependencies[i].Disable(shouldDispose);
                    }

                    m_plugInManager.FirePlugInDisabled(this);

                    if (shouldDispose)
                    {
                        this.DisposePlugIn();
                    }
                }
                m_referenceCount--;
            }
            catch (Exception)
            {
                // On failure the count returns to its value before this call.
                this.m_referenceCount = oldReferenceCount;
                throw;
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region GetCreationMode() Method

        public PlugInCreationMode GetCreationMode()
        {
            // Default resolves by visual style: MdiChild gives one instance per UI, and anything
            // else a single shared instance.
            if (CreationMode == PlugInCreationMode.Default)
            {
                if (VisualStyle != PlugInVisualStyle.MdiChild)
                { // a siden one UI plugin
                    return PlugInCreationMode.SingleInstanceForOneOrMoreUsers;
                }
                else
                { // Siden multi UI plugin
                    return PlugInCreationMode.MultipleInstances;
                }
            }

            return CreationMode;
        }

        #endregion
        //-------------------------------------------------------------------                
        #region Property : InstanceNameNumber
        /// <summary>
        /// Returns a string with the number of the instance to be appended to plug-in instance name.
        /// </summary>
        public string InstanceNameNumber
        {
            get
            {
                string numberSuffix = "";
                // No suffix for the first instance or a single-instance plug-in. After the second
                // instance is created the counter is 2 and the suffix is " 2".
                if ((creatingInstanceNumber > 1)
                    && (GetCreationMode() == PlugInCreationMode.MultipleInstances))
                {
                    numberSuffix = " " + creatingInstanceNumber.ToString();
                }
                return numberSuffix;
            }
        }
        #endregion
        //-------------------------------------------------------------------        
        #region CreateInstance() Method
        public object CreateInstance()
        {        
            try
            {  
                object[] dependencyObjects = new object[this.Dependencies.Count];
                XmlNode customSettings = null;
                PlugInVisualStyle myVisualStyle = this.VisualStyle;

                //Recursively create the dependencies - be aware of circular dependencies
                for (int i = 0; i < this.Dependencies.Count; i++)
                {
                    try
                    {
                        dependencyObjects[i] = this.Dependencies[i].Instance;
                        // Only a dependency whose instance is an XmlNode is swapped for
                        // per-instance settings. Reading Instance again reuses the instance
                        // obtained just above.
                        if (this.Dependencies[i].Instance is XmlNode)

                        {

                            // creatingInstanceNumber is the zero-based index of the instance about
                            // to be created, so the n-th instance takes the n-th saved Instance
                            // node. Once those run out, the item-level CustomSettings is shared.
                            // If that is absent too, a new element is made that is not attached to
                            // the document.
                            if (customConfigs != null && creatingInstanceNumber < customConfigs.Count)
                            {
                                customSettings = customConfigs[creatingInstanceNumber].SelectSingleNode("CustomSettings");

                                XmlNode customVisualStyle = customConfigs[creatingInstanceNumber].SelectSingleNode("VisualStyle");

                                if (customVisualStyle != null)
                                {
                                    myVisualStyle = (PlugInVisualStyle)Enum.Parse(typeof(PlugInVisualStyle), customVisualStyle.InnerText);
                                }
                            }
                            else
                            {                               
                                // Needs a loaded or created configuration document once a settings
                                // dependency exists.
                                customSettings = m_configurationXmlDocument.FirstChild.SelectSingleNode("CustomSettings");

                                if (customSettings == null)
                                {
                                    customSettings = m_configurationXmlDocument.CreateElement("CustomSettings");
                                }
                            }

                            dependencyObjects[i] = customSettings;
                        }

                        // Dependencies with a visual style are activated before this plug-in is
                        // constructed; dependencies without one are only instantiated.
                        if (Dependencies[i].VisualStyle != PlugInVisualStyle.Undefined && Dependencies[i].Active == false)
                        {
                            Dependencies[i].Active = true;
                        }
                    }
                    catch (CircularDependencyException cex)
                    {
                        throw new CircularDependencyException("Circular dependency dectected between plug-in : " + Name + " and plug-in : " + Dependencies[i].Name + ". Circular dependencies are not supported", cex);
                    }
                }

                BindingFlags myflags = BindingFlags.DeclaredOnly |
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                // Assembly.CreateInstance picks the constructor whose parameter types match the
                // resolved dependencies, in order. DeclaredOnly with NonPublic lets non-public
                // constructors be chosen as well.
                Object plugInInstance = this.m_plugInType.Assembly.CreateInstance(this.m_plugInType.FullName,
                    false, myflags, null, dependencyObjects, null, null);


                // The counter is advanced before the events fire, so handlers reading
                // InstanceNameNumber already see the new instance's number. The instance data is
                // only added further down. During these events the new instance is therefore not
                // yet in PlugInInstanceDataColletion, and HasInstance may still be false.
                creatingInstanceNumber++;
                
                if (PlugInCreated != null)
                {
                    PlugInCreated(this,plugInInstance);
                }
                this.m_plugInManager.FirePlugInCreated(this, plugInInstance);

                PlugInInstanceData instanceData = new PlugInInstanceData(this, plugInInstance, m_configurationXmlDocument);

                // Can be overwritten by PlugInConstructor - or in Instance_PlugInActivated
                if (customSettings != null)
                {
                    instanceData.CustomSettings = customSettings;
                }

                instanceData.VisualStyle = myVisualStyle;

                this.PlugInInstanceDataColletion.Add(instanceData);                
                return plugInInstance;
            }
            catch (Exception ex)
            {
                // Every failure, including a circular dependency, surfaces wrapped in a
                // PlugInException that names this plug-in.
                throw new PlugInException("Cannot Launch Plug-in: " + Name, ex);
            }
        }
        #endregion
        //-------------------------------------------------------------------        
        #region LoadConfiguration(XmlElement configurationXmlElement) Method
        /// <summary>
        /// Copies the pluginInformation stored in XML to a plugindocument (PlugInConfigurationXmlDocument),
        /// the document containing the imformation is named PlugItems.xml and is identical with the Configuration file (Siden.config).
        /// The configurationXmlelement contain all plugininformation relevant for siden and is parsed to the PlugInItem.
        /// This is always through the plugin manager.        
        /// </summary>
        public void LoadConfiguration(XmlElement configurationXmlElement)
        {
            m_configurationXmlDocument = new XmlDocument();
            // ImportNode makes a deep copy, so later edits stay in this item's own document and do
            // not touch the caller's.
            m_configurationXmlDocument.AppendChild(m_configurationXmlDocument.ImportNode(configurationXmlElement, true));

            //adds Siden configfile elements from  the pluginitem node.
            customConfigs = m_configurationXmlDocument.FirstChild.SelectNodes("Instances/Instance");

            // Restarts the hand-out of saved CustomSettings from the first Instance when
            // dependencies are resolved.
            loadingInstanceNumber = 0;
         
            //points to the pluginitem node.
            XmlNode myNode =  m_configurationXmlDocument.FirstChild;

            XmlAttribute myAttribute = myNode.Attributes["Assembly"];
            if (myAttribute != null)
            {
                m_assemblyFilenameFromConfiguration = myAttribute.Value;
            }
           
            // the configfile will rescale the visualstyle to the user preferrences.
            string myElementValue = GetXmlElementValue(myNode, "VisualStyle");
            if (myElementValue != null)
            {
                // Enum.Parse throws for a name that is not in PlugInVisualStyle. bool.Parse below
                // accepts True or False in any letter case and throws for anything else.
                VisualStyle = (PlugInVisualStyle)Enum.Parse(typeof(PlugInVisualStyle), myElementValue);
            }

            //autostart is a flag for later instanciation of the plugin during startup of Siden.
            myElementValue = GetXmlElementValue(myNode, "AutoStart");
            if (myElementValue != null)
            {
                m_shouldAutoStart = bool.Parse(myElementValue);
            }

            // menu integration
            myElementValue = GetXmlElementValue(myNode, "MenuPath");
            if (myElementValue != null)
            {
                m_menuPath = myElementValue;
            }

            myElementValue = GetXmlElementValue(myNode, "MenuGroup");
            if (myElementValue != null)
            {
                m_menuGroup = myElementValue;
            }

            myElementValue = GetXmlElementValue(myNode, "Visibility");
            if (myElementValue != null)
            {
                // A Visibility saved in the configuration overrides the attribute and decides
                // again whether the user may enable or disable the plug-in.
                m_visibility = (PlugInVisibility)Enum.Parse(typeof(PlugInVisibility), myElementValue);
                if (m_visibility == PlugInVisibility.Hidden)
                {
                    m_canBeEnabledDisabledByUser = false;
                }
                else
                {
                    m_canBeEnabledDisabledByUser = true;
                }
            }
            
            // this makes it possible to use default plug-ins.
            myElementValue = GetXmlElementValue(myNode, "Enable");
            // Enabling runs last so it sees every value read above. It enables as root, which also
            // enables the dependencies.
            if (myElementValue != null && bool.Parse(myElementValue))
            {
                this.Enable(true);
            }
        }
#endregion

        //-------------------------------------------------------------------
        #region GetXmlElementValue(XmlNode xmlNode, string name) Static Method
        public static string GetXmlElementValue(XmlNode xmlNode, string name)
        {
            XmlNode element = xmlNode.SelectSingleNode(name);
            // InnerXml keeps entities, so an element holding "A &amp; B" yields "A &amp; B", not
            // "A & B". Null means the element is absent; an empty element gives an empty string.
            return (element != null) ? element.InnerXml : null;
        }
        #endregion
        //-------------------------------------------------------------------
        #region HasXmlElement(XmlNode xmlNode, string name) Static Method
        public static bool HasXmlElement(XmlNode xmlNode, string name)
        {
            return (xmlNode.SelectSingleNode(name) != null);
        }
        #endregion
        //-------------------------------------------------------------------
        #region SaveConfiguration() Method
        public XmlNode SaveConfiguration()
        {
            try
            {
                // Host-owned items and items without a configuration return the document
                // unchanged, which may be null.
                if (this.IsOwnedByHostingApplication == false && this.m_configurationXmlDocument != null)
                {
                    XmlNode enableNode = m_configurationXmlDocument.FirstChild.SelectSingleNode("Enable");
                    if (enableNode == null)
                    {
                        enableNode = m_configurationXmlDocument.CreateElement("Enable");
                        m_configurationXmlDocument.FirstChild.AppendChild(enableNode);
                    }

                    // Only items enabled directly are saved as enabled. Dependencies are enabled
                    // again through the items that need them when the configuration is loaded.
                    enableNode.InnerXml = (this.IsEnable && this.IsRoot).ToString();

                    XmlNode autoStartNode = this.m_configurationXmlDocument.FirstChild.SelectSingleNode("AutoStart");
                    if (autoStartNode == null)
                    {
                        autoStartNode = m_configurationXmlDocument.CreateElement("AutoStart");
                        m_configurationXmlDocument.FirstChild.AppendChild(autoStartNode);
                    }

                    // bool.ToString writes True or False, which bool.Parse in LoadConfiguration
                    // reads back. After disposal, the value captured in DisposePlugIn is written.
                    autoStartNode.InnerXml = GetShouldAutoStartPlugIn().ToString();

                    XmlNode visualStyleNode = this.m_configurationXmlDocument.FirstChild.SelectSingleNode("VisualStyle");
                    if (visualStyleNode == null)
                    {
                        visualStyleNode = m_configurationXmlDocument.CreateElement("VisualStyle");
                        m_configurationXmlDocument.FirstChild.AppendChild(visualStyleNode);
                    }

                    visualStyleNode.InnerXml = this.VisualStyle.ToString();
                }

                // The whole document is returned, not its PlugInItem element.
                return m_configurationXmlDocument;
            }
            catch (Exception ex)
            {
                throw new PlugInException("Exception while saving configuration for plug-in: " + Name, ex);
            }
        }
        #endregion
        //-------------------------------------------------------------------        
        #region GetShouldAutoStartPlugIn() Method
        public bool GetShouldAutoStartPlugIn()
        {
            if (this.HasBeenDisposed)
            {
                return ShouldAutoStart;
            }
            else
            {
                return this.HasInstance && IsEnable && Active && 
                    m_canAutoStart;
            }
        }
        #endregion
        //-------------------------------------------------------------------                
        #region GetCustomAttribute(Type attributeType) Method
        public Attribute GetCustomAttribute(Type attributeType)
        {
            object[] attributeObjects = this.PlugInType.GetCustomAttributes(attributeType, false);
            // Null both when the attribute is absent and when it appears more than once; inherited
            // attributes are not considered.
            if (attributeObjects.Length == 1)
            {
                return attributeObjects[0] as Attribute;
            }
            else
            {
                return null;
            }
        }
        #endregion
        //-------------------------------------------------------------------        
        #region CreatePlugInConfiguration() Method

        internal void CreatePlugInConfiguration()
        {
            // Replaces any document loaded before.
            m_configurationXmlDocument = new XmlDocument();

            XmlElement myPluginItem = m_configurationXmlDocument.CreateElement("PlugInItem");
            
            XmlAttribute myAttribute = myPluginItem.OwnerDocument.CreateAttribute("Assembly");
            // Filename is relative to the scan path, or empty when it cannot be resolved; it needs
            // PlugInManager set.
            myAttribute.Value = Filename; // Used for Backwards compability
            myPluginItem.Attributes.Append(myAttribute);
            
            myAttribute = myPluginItem.OwnerDocument.CreateAttribute("Class");
            myAttribute.Value = PlugInType.FullName;
            myPluginItem.Attributes.Append(myAttribute);
            
            myAttribute = myPluginItem.OwnerDocument.CreateAttribute("Name");
            myAttribute.Value = Name;
            myPluginItem.Attributes.Append(myAttribute);            

            m_configurationXmlDocument.AppendChild(myPluginItem);
        }
        #endregion
        //------------------------------------------------------------------
        #region Property : Commands
        public PlugInCommand[] Commands
        {
            get
            {
                if (m_plugInCommands == null)
                {
                    // Includes static and non-public methods declared on the plug-in type itself,
                    // but none inherited. When a method carries several CommandAttributes nothing
                    // is cached, and every access throws again.
                    MethodInfo[] methods = PlugInType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    ArrayList arrayList = new ArrayList(methods.Length);

                    for (int i = 0; i < methods.Length; i++)
                    {
                        object[] attributeObjects = methods[i].GetCustomAttributes(typeof(CommandAttribute), false);
                        if (attributeObjects.Length == 1)
                        {
                            arrayList.Add(new PlugInCommand(this,methods[i]));
                        }
                        else if (attributeObjects.Length > 1)
                        {
                            throw new PlugInException("There must only be one CommandAttribute on any given method. Method : " + methods[i].Name);
                        }
                    }
                    m_plugInCommands = new PlugInCommand[arrayList.Count];
                    if (arrayList.Count > 0)
                    {
                        arrayList.CopyTo(m_plugInCommands, 0);
                    }
                }
                return m_plugInCommands;
            }
        }
        #endregion
        //------------------------------------------------------------------
        #region Property : IsPlugInFunctional
        /// <summary>
        /// This property holds a flag that indicates if it is safe to invoke methods and properties on this plugIn...
        /// 
        /// It may be that there is an error but the plug-in wont know it. That is, if the instance.Get_SomeFakeProperty()
        /// doesnt exist every thing will browse to here, instantiate the HostApp (siden) if it not exists. continue to the
        /// correct plug=in, instantiate that plug-in and at last break down.
        /// </summary>
        public bool IsPlugInFunctional
        {
            get
            {

                return m_isPlugInFunctional;
            }
            set
            {
                m_isPlugInFunctional = value;
            }
        }
        #endregion
        //------------------------------------------------------------------
        #region BuildPlugInDependencyList() Method
        /// <summary>
        /// This builds up the plug-in list of dependencies based on searching 
        /// through the constructors.
        /// </summary>
        private void BuildPlugInDependencyList()
        {
            string unknownParameters = "";

            try
            {
                // The first constructor whose parameters all resolve decides the dependencies. A
                // constructor marked with PlugInConstructorAttribute is the only candidate. With
                // no public constructor the list is empty. unknownParameters collects the first
                // unresolved parameter of each rejected constructor for the error below.
                ConstructorInfo[] constructors = FindConstructors();

                if (constructors != null)
                {
                    foreach (ConstructorInfo constructor in constructors)
                    {
                        ParameterInfo[] parameterInfos = constructor.GetParameters();
                        this.m_dependencies = CreateDependencyList(parameterInfos, ref unknownParameters);
                        if (this.m_dependencies != null)
                        {
                            break; // When constructor was found - break out of the loop
                        }
                    }
                }
                else
                {
                    this.m_dependencies = new PlugInCollection(this.PlugInManager);
                }
            }
            catch (Exception)
            {
                // Left null so the next access to Dependencies builds the list again.
                m_dependencies = null;
                throw;
            }

            if (m_dependencies == null)
            {
                string tmpErrorMsg =
                    "Error constructing plug-in: " + Name + " (" + PlugInType.FullName + ")\n" +
                    "No valid constructor was found. Check that the arguments passed to the constructor(s) is\n" +
                    "either provided by the hosting application or present as a plug-in in the plug-in scan directory\n\n" +
                    "The plug-in in-countered the following unknown constructor arguments:\n\n" + unknownParameters;
                throw new PlugInException(tmpErrorMsg);
            }

        }
        #endregion
        //-------------------------------------------------------------------        
        #region CreateDependencyList(ParameterInfo[] parameterInfos, ref string unknownParameters) Method
        private PlugInCollection CreateDependencyList(ParameterInfo[] parameterInfos, ref string unknownParameters)
        {
            PlugInCollection list = new PlugInCollection( m_plugInManager );

            for (int i = 0; i < parameterInfos.Length; i++)
            {
                // Check if the dependency has already been found...
                PlugInItem plugIn = m_plugInManager.PlugIns.Find(parameterInfos[i].ParameterType);

                // Check if it's a hosting application dependency
                if (plugIn == null)
                {
                    // IsAssignableFrom matches a parameter typed as CustomPlugInSettings or as any
                    // base type or interface of it. A parameter typed object, not found above, is
                    // therefore also handed custom settings. The same holds for XmlNode or object
                    // in the XmlElement branch.
                    if (parameterInfos[i].ParameterType.IsAssignableFrom(typeof(CustomPlugInSettings)))
                    {
                        plugIn = new PlugInItem(this.PlugInManager, new CustomPlugInSettings(CreateCustomSettingsXmlElement()), false);
                    }
                    else if (parameterInfos[i].ParameterType.IsAssignableFrom(typeof(XmlElement)))
                    {
                        // Needs a configuration document. Without one the element is null and the
                        // PlugInItem constructor throws ArgumentNullException.
                        plugIn = new PlugInItem(this.PlugInManager, CreateCustomSettingsXmlElement(), false);
                    }
                    else if (m_isOwnedByHostingApplication)
                    {
                        // Only a host-owned item accepts an unknown parameter type as provided by
                        // the host.
                        plugIn = new PlugInItem(parameterInfos[i].ParameterType);
                    }
                }

                // scan for uncatched references 
                if (plugIn == null)
                {
                    // Scan runs each time a parameter is still unresolved, and then the lookup is
                    // tried once more.
                    this.m_plugInManager.Scan(); // just to check whats in the dir if there is an external reference.
                    plugIn = this.m_plugInManager.PlugIns.Find(parameterInfos[i].ParameterType);
                }
                
                // Add the plug-in to the dependency list
                if (plugIn != null)
                {
                    // Items created above, including those from the Type constructor, get their
                    // manager here.
                    plugIn.PlugInManager = this.m_plugInManager;
                    list.Add(plugIn);
                }
                else
                {
                    unknownParameters += "" + parameterInfos[i].ParameterType + " " + parameterInfos[i].Name + "\n";
                    // Stopping early leaves the list short, so this constructor is rejected below.
                    break; // Break at first unknown parameter...
                }
            }

            if (list.Count == parameterInfos.Length)
            {
                return list;
            }
            else
            {
                return null;
            }
        }
        #endregion
        //-------------------------------------------------------------------
        #region CreateCustomSettingsXmlElement() Method
        private XmlElement CreateCustomSettingsXmlElement()
        {
            if (m_configurationXmlDocument != null)
            {
                XmlNode nodeXML = null;
                // Each call consumes the next saved Instance, even when that node has no
                // CustomSettings. With two saved Instances, the first call gets the settings of
                // Instance 0, the second those of Instance 1, and every later call gets the
                // item-level settings.
                if (customConfigs != null && customConfigs.Count > loadingInstanceNumber)
                {
                    nodeXML = customConfigs[loadingInstanceNumber++].SelectSingleNode("CustomSettings");
                }

                if (nodeXML == null)
                {
                    nodeXML = m_configurationXmlDocument.FirstChild.SelectSingleNode("CustomSettings");

                    if (nodeXML == null)
                    {
                        nodeXML = m_configurationXmlDocument.CreateElement("CustomSettings");
                    }
                }

                return nodeXML as XmlElement;
            }

            // Null without a configuration document.
            return null;
        }
        #endregion
        //-------------------------------------------------------------------
        #region FindConstructors() Method

        private ConstructorInfo[] FindConstructors()
        {
            // GetConstructors returns only public constructors.
            ConstructorInfo[] constructors = this.m_plugInType.GetConstructors();
            if (constructors.Length == 0)
            {
                // If no constructors were found, return null
                return null;
            }

            foreach (ConstructorInfo cInfo in constructors)
            {
                object[] customAttributes = cInfo.GetCustomAttributes(typeof(PlugInConstructorAttribute), false);
                // The first marked constructor in GetConstructors order is returned. A single
                // constructor carrying several of these attributes throws instead.
                if (customAttributes.Length == 1)
                {
                    // If a constructor with the PlugInContructorAttribute was found, 
                    // return that constructor
                    return new ConstructorInfo[] { cInfo };
                }
                else if (customAttributes.Length > 1)
                {
                    // If a constructor with more than one PlugInContructorAttribute was found, 
                    // then throw an exception telling the user that the constructor attribute is 
                    // not valid
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();
                    builder.Append( "There can only be one plugin constructor" );
                    builder.Append(" in plugin ");
                    builder.Append(Name);
                    Trace.WriteLine(builder);
                    throw new PlugInException(builder.ToString());
                }
            }

            // If no special constructors were found
            // return the default constructor(s)
            return constructors;
        }
        #endregion
        //------------------------------------------------------------------
        #region Operator Overloading
        public override bool Equals(object obj)
        {
            // No == operator is declared, so this is reference equality. Null or a non-PlugInItem
            // is not equal. Otherwise items match on Name and PlugInType.
            if (this == obj)
            {
                return true;
            }

            PlugInItem plugInItem = obj as PlugInItem;
            if (plugInItem == null)
            {
                return false;
            }
            if (this.Name == plugInItem.Name && this.PlugInType == plugInItem.PlugInType)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Equal items share their PlugInType.
            return PlugInType.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
        #endregion
        //------------------------------------------------------------------
        #endregion
    }
}

using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;
using System.Text;
using System.Reflection;
using Nokia.RD.PlugIn.Attributes;

namespace Nokia.RD.PlugIn
{
    /// <summary>
    /// Encapsulates all of the plug-in manager functionality.
    /// 
    /// The key functionality of the plug-in manager is to scan plug-in assemblies for
    /// plug-in commands that can then be executed.
    /// </summary>
    public class PlugInManager : IDisposable
    {
		public delegate void PlugInManagerEventHandler(PlugInManager sender, PlugInItem plugInItem);
        public delegate void PlugInManagerInstanceCreatedEventHandler(PlugInManager sender, PlugInItem plugInItem, object instance);
		public delegate void PlugInManagerErrorEventHandler(PlugInManager sender, PlugInItem plugInItem, string errorDescription);

		public event PlugInManagerEventHandler PlugInEnabled;
		public event PlugInManagerEventHandler PlugInDisabled;
		public event PlugInManagerEventHandler PlugInActivated;
		public event PlugInManagerEventHandler PlugInDeactivated;
		public event PlugInManagerInstanceCreatedEventHandler PlugInCreated;
		public event PlugInManagerErrorEventHandler PlugInLaunchError;

        /// <summary>
        /// Whether the last scan hit an error
        /// </summary>
        private bool _ScanError = false;
        /// <summary>
        /// The scan error info
        /// </summary>
        private string _ScanErrorInfo = "";
        /// <summary>
        /// The host application's plug-in configuration reader
        /// </summary>
        private XmlTextReader m_hostApplicationPlugInConfiguration;
        /// <summary>
        /// The plug-in scan path
        /// </summary>
        private string m_plugInScanPath = "PlugIns";
        /// <summary>
        /// The plug-in search paths
        /// </summary>
        private StringCollection m_plugInSearchPaths = new StringCollection();
        /// <summary>
        /// The working configuration XML document
        /// </summary>
        private XmlDocument m_configurationXmlDocument = new XmlDocument();
        /// <summary>
        /// The plug-in collection
        /// </summary>
        private PlugInCollection m_plugInCollection;
		/// <summary>
		/// Whether the plug-ins have been disposed
		/// </summary>
        private bool m_isDisposing = false;

        /// <summary>
        /// The plug in manager
        /// </summary>
		#region Public Interface
        public PlugInManager()
        {
            // The default search paths are the assembly's own directory and its PlugIns subfolder.
            // Assigning PlugInSearchPaths replaces both.
            m_plugInCollection = new PlugInCollection(this);
			m_plugInSearchPaths.Add("");
			m_plugInSearchPaths.Add("PlugIns");

            // A placeholder root, so the working document is never empty before a configuration is
            // loaded. LoadConfiguration clears it.
            XmlElement root = m_configurationXmlDocument.CreateElement(XmlTags.Configuration);
            m_configurationXmlDocument.AppendChild(root);
        }
        /// <summary>
        /// Deallocate the plug-in manager. Dispose is called by the Garbage Collector
        /// </summary>
        ~PlugInManager()
        {
            Dispose();
        }

		public void DisposePlugIns()
		{
			// Plug-ins are disposed at most once per manager; later calls do nothing. A plug-in
			// whose Dispose throws is traced and the loop continues.
			if (!m_isDisposing)
			{
				m_isDisposing = true;
				for (int i = 0; i < PlugIns.Count; i++)
				{
					try
					{
						if (!PlugIns[i].HasBeenDisposed)
						{
							PlugIns[i].Dispose();
						}
					} 
					catch (Exception exc)
					{
						System.Diagnostics.Trace.WriteLine("Exception while disposing PlugInItem " + 
							   PlugIns[i].Name + " Error: " + exc.ToString());
					}
				}
			}
		}

        public void Dispose()
        {
            // Suppressing finalization stops the finalizer from disposing the plug-ins a second
            // time after an explicit Dispose.
            GC.SuppressFinalize(this);
			DisposePlugIns();
        }
        /// <summary>
		/// Gets or sets the host application plug in configuration.
		/// </summary>
		/// <value>The host application plug in configuration.</value>
        public XmlTextReader HostApplicationPlugInConfiguration
		{
			get { return m_hostApplicationPlugInConfiguration; }
			set { m_hostApplicationPlugInConfiguration = value; }
		}
        /// <summary>
        /// Gets or sets the plug in scan path.
        /// </summary>
        /// <value>The plug in scan path.</value>
        public string PlugInScanPath
		{
			get { return m_plugInScanPath; }
			set { m_plugInScanPath = value; }
		}
        /// <summary>
        /// Specifies the set of paths to search to find a 
        /// plug-in assembly. If the assembly path is not
        /// rooted then the search paths are used to find the
        /// plug-in assembly file.
        /// </summary>
        /// <value>The plug in search paths.</value>
        public StringCollection PlugInSearchPaths
		{
			get { return m_plugInSearchPaths; }
			set { m_plugInSearchPaths = value; }
		}
        /// <summary>
		/// Gets the configured plug ins.
		/// </summary>
		/// <value>The plug ins.</value>
        public PlugInCollection PlugIns
        {
            get { return m_plugInCollection; }
        }

        /// <summary>
        /// Gets a value indicating whether [scan error].
        /// </summary>
        /// <value><c>true</c> if [scan error]; otherwise, <c>false</c>.</value>
        public bool ScanError
        {
            get { return _ScanError; }
        }

        /// <summary>
        /// Gets the scan error info.
        /// </summary>
        /// <value>The scan error info.</value>
        public string ScanErrorInfo
        {
            get { return _ScanErrorInfo; }
        }

        /// <summary>
        /// Given a plug-in configuration file, open it, load each plug-in in the configuration.
        /// 
        /// Exceptions: ArgumentException, PlugInException
        /// </summary>
        /// <param name="configurationFileName">Name of the filename.</param>
        /// <param name="configurationName">Name of the configuration</param>
        /// <param name="errorDescription">Description of any warning</param>
        /// <exception cref="System.ArgumentException">
        /// Thrown if fileName file does not exist.
        /// </exception>
        /// <exception cref="Nokia.RD.PlugIn.PlugInException">
        /// Thrown if there is any problem loading the file.
        /// </exception>
        public void LoadConfiguration(string configurationFileName, string configurationName, out string errorDescription)
        {
            if (!File.Exists(configurationFileName))
            {
                throw new ArgumentException("File does not exist", "filename");
            }
            XmlTextReader config = new XmlTextReader(configurationFileName);
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            config.XmlResolver = null;
            try
            {
                LoadConfiguration(config, configurationName, out errorDescription);
            }
            finally
            {
                config.Close();
            }
        }

        /// <summary>
        /// Given a plug-in configuration, open it, load each plug-in in the configuration.
        /// 
        /// Exceptions: ArgumentNullException, PlugInException
        /// </summary>
        /// <param name="plugInConfiguration">The plug in configuration.</param>
        /// <param name="configurationName">Name of the configuration</param>
        /// <param name="warningDescription">Description of any warning</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if plugInConfiguration is null
        /// </exception>
        /// <exception cref="Nokia.RD.PlugIn.PlugInException">
        /// Thrown if there is any problem loading the configuration file.
        /// </exception>
		public void LoadConfiguration(XmlReader plugInConfiguration, string configurationName, out string warningDescription)
        {
            if (plugInConfiguration == null)
            {
                throw new ArgumentNullException("plugInConfiguration");
            }

            try
            {
                // Replaces the working document and adds the host application's plug-ins to it.
                string hostWarning;
                CopyApplicationPlugInInfoToConfiguration(plugInConfiguration, configurationName, out hostWarning);
                XmlNodeList configurationNodes = m_configurationXmlDocument.SelectNodes("descendant::"
                                                + XmlTags.PlugIns + "/" + XmlTags.Configuration
                                                + "[@" + XmlTags.Name + "='" + configurationName + "']/" + XmlTags.PlugInItem);
                AddPlugInConfiguration(configurationNodes, false, out warningDescription);
                warningDescription = (hostWarning + "\n" + warningDescription).Trim();
            }
            catch (PlugInNoXmlConfigurationEntryException exc)
            {
                // This exception type passes through unwrapped. Everything else is wrapped in
                // PlugInException.
                throw exc; //rethrow
            }
            catch (Exception e)
            {
                throw new PlugInException("Error loading plug-in configuration: " + e.Message, e);
            }
        }

		/// <summary>
		/// Unlike LoadConfiguration, this requires a PlugIns element: with none, indexing [0]
		/// throws. The working document is not changed. Passing true keeps the settings of plug-ins
		/// that are already configured.
		/// </summary>
		public void AppendConfiguration(XmlReader plugInConfiguration, string configurationName, out string warningDescription)
		{
			if (plugInConfiguration == null)
			{
				throw new ArgumentNullException("plugInConfiguration");
			}
			warningDescription = string.Empty;

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(plugInConfiguration);
			XmlNodeList plugIns = xmlDoc.GetElementsByTagName(XmlTags.PlugIns);
			XmlNodeList configurationNodes = plugIns[0].SelectNodes("descendant::" + XmlTags.Configuration
											+ "[@" + XmlTags.Name + "='" + configurationName +"']/" + XmlTags.PlugInItem);
			AddPlugInConfiguration(configurationNodes, true, out warningDescription);
		}   
        /// <summary>
        /// Add plug-ins to the plugin manager's configuration
        /// </summary>
        /// <param name="configurationNodes">XML that defines plug-in configuration info</param>
        /// <param name="appendingSystemConfiguration">
        /// false if this is called to setup the current configuration.
        /// true if this is called to add system configuration plug-ins
        /// </param>
        /// <param name="warningDescription">Description of any warning</param>
        private void AddPlugInConfiguration(XmlNodeList configurationNodes, bool appendingSystemConfiguration, out string warningDescription)
		{
			// Items are processed independently. A failure in one is traced and listed in
			// warningDescription instead of thrown, so the remaining items still load.
			string description = string.Empty;

			PlugInCollection collection = new PlugInCollection(this);

			// The nodes are copied first, since a failing item is removed from its document below.
			foreach(XmlElement configuration in configurationNodes.Cast<XmlNode>().ToList())
			{
				try
				{
					//load Attributes that let us know what plugIns there are.
					string filename = configuration.Attributes[XmlTags.Assembly].Value;
					string classname = configuration.Attributes[XmlTags.Class].Value;					

					// find the type  of the plug in
                    Assembly assembly = LoadPlugInAssembly(filename);
                    if (assembly == null)
                    {
                        throw new PlugInException("Cannot find the plug-in assembly file. File may have been deleted");
                    }
                    Type type = assembly.GetType(classname, true, false);
					if (type == null)
					{
						throw new PlugInException("Cannot find the plug-in class. Class may have been renamed");
					}
                    //is this plugin to be loaded
                    XmlNode xmlEnable = configuration.SelectSingleNode("descendant::" + XmlTags.Enable);
                    if (xmlEnable != null)
                    {
                        //only load the configuration info if the plug-in is not already loaded
                        //or if this is our primary configuration
                        bool addConfigurationInfo = true;

                        // An item already known, for example from Scan, is reused rather than
                        // duplicated. When appending system configuration, an existing item keeps
                        // its current settings. InsertPlugIn returns null for a type without the
                        // PlugIn attribute, and such entries are skipped without a warning.
                        PlugInItem item = PlugIns.Find(type);
                        if(item == null)
                            item = InsertPlugIn(type);
                        else if (appendingSystemConfiguration)
                            addConfigurationInfo = false;
                        if (item != null)
                        {
                            if (addConfigurationInfo)
                            {
                                item.LoadConfiguration(configuration);
                            }
                            // This collection only drives the autostart pass below; the items were
                            // already added to PlugIns by InsertPlugIn.
                            collection.Add(item);
						}
                    }
				} 
				catch (Exception e)
				{
					// A failing item is removed from the document it came from. After
					// LoadConfiguration, that is the working document, so the item is also gone
					// from ConfigurationXmlDocument.
					configuration.ParentNode.RemoveChild(configuration);

					string plugInName = string.Empty;
					string className = string.Empty;
					string fileName = string.Empty;

					XmlAttribute xmlAttribute = configuration.Attributes[XmlTags.Name];
					if (xmlAttribute != null)
					{
						plugInName = xmlAttribute.Value;
					}
					xmlAttribute = configuration.Attributes[XmlTags.Class];
					if (xmlAttribute != null)
					{
						className = xmlAttribute.Value;
					}
					xmlAttribute = configuration.Attributes[XmlTags.Assembly];
					if (xmlAttribute != null)
					{
						fileName = xmlAttribute.Value;
					}
					StringBuilder name = new StringBuilder("");
					name.Append(plugInName);
					name.Append(" from file ");
					name.Append(fileName);
					name.Append(". Class : ");
					name.Append(className);

					System.Diagnostics.Trace.WriteLine("Cannot load plug-in: " + name.ToString() 
						+ "\nAdditional Details:\n" + e);
					// For example: "Cannot load the following plug-ins:\nViewer from file
					// Viewer.dll. Class : Ns.Viewer". The header is added once, followed by one
					// line per failed item.
					if (description == string.Empty)
					{
						description = "Cannot load the following plug-ins:";
					}
					description += "\n" + name.ToString();
				}
			}
			// now autostart all plugins if they need it
			foreach(PlugInItem item in collection)
			{
				if (item.ShouldAutoStart && 
                    !item.StartWhenEnabled &&
                    !item.Active)
				{
					item.Active = true;
				}				
			}
			warningDescription = description;
		}
        /// <summary>
		/// Called to saved the configuration to a file for persistent storage
        ///
        /// </summary>
        /// <param name="filename">The file name</param>
        /// <exception cref="Nokia.RD.PlugIn.PlugInException">
        /// Thrown if there is any problem saving the configuration file.
        /// </exception>
		public void SaveConfiguration(string filename, string configurationName)
        {
            // The file must already exist and hold XML; otherwise Load fails and a PlugInException
            // is thrown. Only the Configuration with this name is replaced, and other
            // configurations in the file are kept.
            try
            {
				//see if the file exists and get the configuration node
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(filename);
				XmlNode plugIns = xmlDoc.SelectSingleNode("descendant::" + XmlTags.PlugIns);
				if (plugIns != null)
				{
					XmlNode cnode = plugIns.SelectSingleNode("descendant::" + XmlTags.Configuration
						+ "[@" + XmlTags.Name + " = '" + configurationName + "']");
					if (cnode != null)
					{
						cnode.ParentNode.RemoveChild(cnode);
					}
				}
				else
				{
					plugIns = xmlDoc.CreateElement(XmlTags.PlugIns);
					xmlDoc.LastChild.AppendChild(plugIns);
				}

				XmlElement configurationNode = xmlDoc.CreateElement(XmlTags.Configuration);
				plugIns.AppendChild(configurationNode);
				XmlAttribute nameAttribute = xmlDoc.CreateAttribute(XmlTags.Name);
				
				nameAttribute.Value = configurationName;
				configurationNode.Attributes.Append(nameAttribute);
				XmlAttribute versionAttribute = xmlDoc.CreateAttribute(XmlTags.Version);
				versionAttribute.Value = "2";
				configurationNode.Attributes.Append(versionAttribute);								

                // Items are written in PlugIns order. A null result means the item is not saved.
                // Otherwise only the first child of the returned node is imported.
                foreach (PlugInItem item in PlugIns)
                {
                    XmlNode itemConfig = item.SaveConfiguration();
                    if (itemConfig != null)
                    {
						itemConfig = xmlDoc.ImportNode(itemConfig.FirstChild, true);
						configurationNode.AppendChild(itemConfig);
                    }
                }
                xmlDoc.Save(filename);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error saving plug-in configuration to file: " + 
                    filename + ". " + e.ToString());
                throw new PlugInException("Error saving plug-in configuration to file: " + filename, e);
            }
        }

        /// <summary>
        /// Scan for plug-ins. 
        /// 
        /// View the PlugIns property to view/manage the plugins found during scanning.
        /// </summary>
        public void Scan()
        {
            // DLL files are collected before EXE files. A relative scan path is resolved against
            // the current working directory, not the application directory.
            StringCollection allFiles = new StringCollection();
            string[] dirs = {m_plugInScanPath};
            GetFilesRecursively(dirs, "*.dll", allFiles);
            GetFilesRecursively(dirs, "*.exe", allFiles);
            ScanAssemblies(allFiles);
        }

        /// <summary>
        /// Convenience method to return a list of all plugin commands in the configuration
        /// </summary>		
        /// <returns>Returns an array of commands configured in the plugin manager</returns>
        public PlugInCommand[] GetAllCommands()
        {
            // Two passes: the first sizes the array, the second copies each plug-in's commands at
            // a running offset. For example, with 2 and 3 commands the array has 5 entries, and
            // the second set starts at index 2.
            int commandCount = 0;
            for ( int i = 0; i < PlugIns.Count; i ++ )
                commandCount += PlugIns[i].Commands.Length;
            PlugInCommand[] commands = new PlugInCommand[commandCount];
            int p = 0;
            for (int n = 0; n<PlugIns.Count; n++)
            {
                PlugIns[n].Commands.CopyTo(commands, p);
                p += PlugIns[n].Commands.Length;
            }
            return commands;
        }


		
		/// <summary>
		/// This method creates an isntance of the class denoted by the supplied type
		/// as if it were created through the PlugInItem.CreateInstance() method.
		/// 
		/// This means that there is an assumption that this class implements
		/// all the Interfaces attributed in the [PlugIn] attribute.
		/// </summary>
		public object CreateInstanceOf(Type type)
		{
			// The temporary item uses a default attribute and is never added to PlugIns. Clearing
			// Instance stops it from keeping the object, so the caller alone holds the result.
			PlugInItem item = new PlugInItem(this, type, new PlugInAttribute());
			object instance = item.CreateInstance();
			item.Instance = null;
			return instance;
		}

        /// <summary>
        /// This method creates an isntance of the class with the supplied full name,
        /// found in the supplied assembly next to the application,
        /// as if it were created through the PlugInItem.CreateInstance() method.
        /// 
        /// This means that there is an assumption that this class implements
        /// all the Interfaces attributed in the [PlugIn] attribute.
        /// </summary>
        public object CreateInstanceOf(string assemblyName, string className)
        {
            // The assembly name is resolved next to the file of this manager's own assembly. The
            // last type whose full name matches is used.
            string assemblyPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName);
            Assembly assembly = Assembly.LoadFrom(assemblyPath);
            Type[] types = assembly.GetTypes();
            Type type = null;
            foreach (Type candidate in types)
            {
                if (candidate.FullName == className)
                    type = candidate;
            }
            return CreateInstanceOf(type);
        }

		
		#endregion
		#region Private Members

        /// <summary>
        /// Find all the files of a specific type in these or child directories
        /// </summary>
        /// <param name="directories"></param>
        /// <param name="searchPattern"></param>
        /// <param name="allFiles"></param>
        private void GetFilesRecursively(string[] directories, string searchPattern, StringCollection allFiles)
        {
            for (int i = 0; i < directories.Length; i++)
            {
                try
                {
                    // Subdirectories are listed before a directory's own files. Only a missing
                    // directory is ignored; other IO errors, such as denied access, leave Scan.
                    GetFilesRecursively(Directory.GetDirectories(directories[i]), searchPattern, allFiles);
                    allFiles.AddRange(Directory.GetFiles(directories[i], searchPattern));
                }
                catch (DirectoryNotFoundException)
                {
                    // do nothing here.
                    // if directory does not exist.
                }
            }
        }
		            
        /// <summary>
        /// Scan the specified assembly files for plug-ins and add them to the plug-in collection.
        /// </summary>
        /// <param name="assemblyFilenames">Files to scan for plug-ins</param>
        private void ScanAssemblies(StringCollection assemblyFilenames)
        {
            // Error state is reset on each scan. Messages from failing files accumulate, each
            // followed by a blank line.
            _ScanError = false;
            _ScanErrorInfo = "";
            foreach (string assemblyFilename in assemblyFilenames)
            {
                try
                {
                    // Every file found is loaded into the process, including ones that turn out to
                    // hold no plug-ins. Files that are not .NET assemblies raise
                    // BadImageFormatException and are skipped without setting ScanError.
                    Assembly assembly = Assembly.LoadFrom(assemblyFilename);
                    // Only direct references are checked, and the name comparison ignores case.
                    if (IsAssemblyReferencingAssembly(assembly, "Nokia.RD.PlugIn.Attributes"))
                    {
                        Type[] types = assembly.GetTypes();
                        for (int j = 0; j < types.Length; j++)
                        {
                            // Only types newly added to PlugIns get default configuration. A type
                            // with more than one PlugIn attribute throws, which ends the scan of
                            // that assembly and reports it.
                            PlugInItem plugIn = InsertPlugIn(types[j]);
                            if (plugIn != null)
                            {
                                //add default configuration info
                                plugIn.CreatePlugInConfiguration();
                            }
                        }
                    }
                }
                catch (BadImageFormatException)
                {
                    // there can be non-assembly files in the directory,
                    // we can simply skip those.
                    continue;
                }
                catch (Exception exc)
                {
                    // something may be wrong with the assembly itself,
                    // again we can simply skip those.
					this._ScanError = true;
                    string errorMessage = "Error scanning file: " + assemblyFilename + ".\nError: " + exc.Message;
					_ScanErrorInfo += errorMessage;
                    _ScanErrorInfo += "\n\n";
                    System.Diagnostics.Trace.WriteLine("Error scanning file: " + assemblyFilename + ". Error: " + exc.ToString());
                    //plug-ins that reference any of this assemblies functionality may not function in their current form
                    //need to find and disable those plugins.
                    foreach (PlugInItem otherplugin in this.PlugIns)
                    {
                        // An exact string comparison: an item whose FullPath is spelled
                        // differently from the scanned file name is not disabled.
                        if (otherplugin.FullPath == assemblyFilename)
                        {
                            otherplugin.Disable(true);
                            otherplugin.IsPlugInFunctional = false;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Based on the given assembly,
        /// this method tries to discover whether it directly references
        /// a specific assembly, denoted by some name.
        /// 
        /// <seealso cref="http://www.windowsforms.net/FAQs/default.aspx?tabindex=1&amp;tabid=46&amp;tabcontrolname=FAQs&amp;itemid=3&amp;articleName=6"/>
        /// </summary>
        /// <param name="assembly">The assembly to check</param>
        /// <param name="referencingAssemblyName">The name of the assembly for which to check</param>
        /// <returns>True when assembly does directly reference referencingAssemblyName, otherwise false</returns>
        private bool IsAssemblyReferencingAssembly(Assembly assembly, string referencingAssemblyName)
        {
            AssemblyName[] names = assembly.GetReferencedAssemblies();
            foreach (AssemblyName name in names)
            {
                if (name.Name.ToLower() == referencingAssemblyName.ToLower())
                    return true;
            }
            return false;
        }
		
		
		#endregion

        internal Assembly LoadPlugInAssembly(string filename)
        {
            string plugInAssembly = FindPlugInAssemblyFile(filename);
            if (plugInAssembly != null)
                return Assembly.LoadFrom(plugInAssembly);
            else
                return null;
        }

		private string FindPlugInAssemblyFile(string filename)
		{
			// A rooted name is returned without checking that the file exists, so a missing file
			// then fails in LoadFrom instead of returning null.
			if (Path.IsPathRooted(filename))
				return filename;
            // The first search path holding the file wins. Relative search paths are taken from
            // this assembly's directory, and the empty entry means that directory itself.
            foreach (string searchPath in m_plugInSearchPaths)
            {
                string path;

                if (!Path.IsPathRooted(searchPath))
                {
                    path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), searchPath);
                }
                else
                    path = searchPath;

                string fileName = Path.Combine(path, filename);
                if (File.Exists(fileName))
                {
                    return fileName;
                }
            }
		    return null;
		}

		private PlugInItem InsertPlugIn(Type plugInType)
		{
			object[] plugInObjects = plugInType.GetCustomAttributes(typeof(PlugInAttribute), false);
			// Exactly one PlugIn attribute yields a new item. No attribute, or an item already in
			// the collection, yields null. More than one attribute throws.
			if (plugInObjects.Length == 1)
			{
				System.Diagnostics.Trace.Assert(plugInType.IsClass);
				PlugInItem newPlugIn = new PlugInItem(this, plugInType, (PlugInAttribute)plugInObjects[0]);
				if (!PlugIns.Contains(newPlugIn))
				{
					PlugIns.Add(newPlugIn);
					return newPlugIn;
				}
				else
				{
					return null;
				}
			}
			else if (plugInObjects.Length > 1)
			{
				StringBuilder message = new StringBuilder("");
				message.Append("There can only be 1 ");
				message.Append(typeof(PlugInAttribute).Name);
				message.Append(" attribute in class ");
				message.Append(plugInType.Name);
				System.Diagnostics.Trace.WriteLine(message);
				throw new PlugInException(message.ToString());
			}
			else
			{
				return null;
			}
		}
		private bool CopyApplicationPlugInInfoToConfiguration(XmlReader configurationFile, string configurationName, out string warningDescription)
		{
			warningDescription = string.Empty;
			bool hadError = false;

			XmlDocument configDoc = new XmlDocument();
			configDoc.Load(configurationFile);
			// Takes the first PlugIns element anywhere in the file. If there is none, an empty
			// Configuration with the requested name is created, so the load yields zero items
			// instead of failing.
			XmlNode root = configDoc.SelectSingleNode("descendant::" + XmlTags.PlugIns);
			if (root == null)
			{
				root = configDoc.CreateElement(XmlTags.PlugIns);
				configDoc.LastChild.AppendChild(root);
				XmlElement configurationNode = configDoc.CreateElement(XmlTags.Configuration);
				root.AppendChild(configurationNode);
				XmlAttribute nameAttribute = configDoc.CreateAttribute(XmlTags.Name);
				nameAttribute.Value = configurationName;
				configurationNode.Attributes.Append(nameAttribute);
			}
			// The working document is replaced, keeping every configuration in the file, not
			// only the requested one. Its root becomes the PlugIns element.
			this.m_configurationXmlDocument.RemoveAll();
			this.m_configurationXmlDocument.AppendChild(m_configurationXmlDocument.ImportNode(root, true));
			root = this.m_configurationXmlDocument.SelectSingleNode("descendant::" + XmlTags.PlugIns + "/"
							+ XmlTags.Configuration + "[@" + XmlTags.Name + "='" + configurationName + "']");

			try
			{
				if(this.m_hostApplicationPlugInConfiguration != null)
				{
					XmlDocument otherConfigDoc = new XmlDocument();
					otherConfigDoc.Load(m_hostApplicationPlugInConfiguration);
					XmlElement hostRoot = otherConfigDoc.DocumentElement;
					XmlNodeList otherPlugInItems = hostRoot.SelectNodes("PlugIns/Configuration/PlugInItem");

					foreach(XmlNode itemNode in otherPlugInItems)
					{
						XmlAttribute fileNameAttribute = (XmlAttribute)itemNode.Attributes.GetNamedItem("Assembly");
						string [] plugInFiles = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileNameAttribute.Value);

						if(plugInFiles.Length > 0)
						{
							XmlElement plugInsRoot = this.m_configurationXmlDocument.DocumentElement;

							XmlNode systemPlugInListing = plugInsRoot.SelectSingleNode("PlugInItem[attribute::Assembly='"
								+ fileNameAttribute.Value+ "']");

							if(systemPlugInListing == null)
							{
								XmlNode importedNode = this.m_configurationXmlDocument.ImportNode(itemNode, true);
								root.AppendChild(importedNode);
							}
						}
					}
				}
			}
			catch(Exception exc)
			{
				warningDescription = warningDescription + "Error creating sytemplugin information: " + exc.Message;
				System.Diagnostics.Trace.WriteLine("Exception when creating systemplugin information: " + exc.Message);
				hadError = true;
			}
			return hadError;

		}
		
        #region For internal inter-class communication
        /// <summary>
        /// The working document shared with PlugInItem. Its content is replaced whenever
        /// LoadConfiguration runs.
        /// </summary>
        internal XmlDocument ConfigurationXmlDocument
        {
            get { return m_configurationXmlDocument; }
        }

		/// <summary>
		/// Handlers run synchronously on the calling thread, and an exception in a handler reaches
		/// the caller. With no subscribers, nothing happens.
		/// </summary>
		internal void FirePlugInEnabled(PlugInItem plugIn)
		{
			if (PlugInEnabled != null) PlugInEnabled(this, plugIn);
		}
		internal void FirePlugInDisabled(PlugInItem plugIn)
		{
			if (PlugInDisabled != null) PlugInDisabled(this, plugIn);
		}
		internal void FirePlugInActivated(PlugInItem plugIn)
		{
			if (PlugInActivated != null) PlugInActivated(this, plugIn);
		}
		internal void FirePlugInDeactivated(PlugInItem plugIn)
		{
			if (PlugInDeactivated != null) PlugInDeactivated(this, plugIn);
		}
		internal void FirePlugInCreated(PlugInItem plugIn, object instance)
		{
			if (PlugInCreated != null) PlugInCreated(this, plugIn, instance);
		}
		internal void FirePlugInLaunchError(PlugInItem plugIn, string errorDescription)
		{
			if (PlugInLaunchError != null) PlugInLaunchError(this, plugIn, errorDescription);
		}
        #endregion
    }
}

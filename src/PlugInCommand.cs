namespace Nokia.RD.PlugIn
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml;

    using Nokia.RD.PlugIn.Automation;

    /// <summary>
    /// Represents PlugInCommands that exist within PlugIns
    /// </summary>
    public class PlugInCommand : Command
    {
        #region Fields (3) 

        MethodInfo m_methodInfo = null;
        PlugInItem m_plugInItem = null;
        bool m_uiThreadRequired = false;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Construct a new Plug-in Command
        /// </summary>
        public PlugInCommand(PlugInItem plugInItem, MethodInfo methodInfo)
        {
            if (plugInItem == null)
            {
                throw new ArgumentNullException("plugInItem");
            }

            if (methodInfo == null)
            {
                throw new ArgumentNullException("methodInfo");
            }

            // Inherited attributes are not considered, so an override without its own
            // CommandAttribute is rejected.
            object[] attrs = methodInfo.GetCustomAttributes(typeof(CommandAttribute),
                                                            false);

            // Zero matches, or more than one, throws below; exactly one attribute is required.
            if (attrs.Length == 1)
            {
                // The MethodInfo class has a Name property, this takes the
                // method name as default.
                // This can be overriden by a CommandAttribute name.
                try
                {
                    CommandAttribute attr = attrs[0] as CommandAttribute;

                    // We take user-defined name if it is defined, method name otherwise
                    if (attr.Name == null || attr.Name == String.Empty)
                    {
                        Name = methodInfo.Name;
                    }
                    else
                    {
                        Name = attr.Name;
                    }

                    // CommandAttribute declaration has higher precedence when
                    // if comes to the group assignement
                    Group = attr.Group;

                    // CommandAttribute declaration has higher precedence when
                    // if comes to the description
                    Description = attr.Description;

                    m_uiThreadRequired = attr.UIThreadRequired;

                    m_plugInItem = plugInItem;
                    m_methodInfo = methodInfo;

                    GenerateParameterTypes();
                }
                catch (Exception aEx)
                {
                    // Name may still be unset here if the failure came before it was assigned.
                    Trace.WriteLine("Error constructing PlugInCommand: " + Name + ". "
                                    + aEx.ToString());
                    throw;
                }
            }
            else
            {
                throw new Exception("PlugIn method doesn't have a CommandAttribute declaration");
            }
        }

        #endregion Constructors 

        #region Properties (5) 

        /// <summary>
        /// The plug-in method invoked by this command.
        /// </summary>
        public MethodInfo MethodInfo
        {
            get
            {
                return m_methodInfo;
            }
        }

        /// <summary>
        /// Returns the command's return type
        /// </summary>
        public Type ReturnType
        {
            get
            {
                return m_methodInfo.ReturnType;
            }
        }

        /// <summary>
        /// Used internally to identify command methods within PlugIn assemblies.
        /// </summary>
        public override string FullName
        {
            get
            {
                System.Text.StringBuilder fullName = new System.Text.StringBuilder();
                fullName.Append(Name);

                ParameterInfo[] paramInfos = MethodInfo.GetParameters();
                if (paramInfos.Length > 0)
                {
                    fullName.Append(" (");
                    foreach (ParameterInfo paramInfo in paramInfos)
                    {
                        fullName.Append(paramInfo.Name);
                        fullName.Append(", ");
                    }

                    // Drops the trailing ", " left after the last parameter; this runs only when
                    // at least one parameter was appended. For Add(a, b) the result is "Add (a,
                    // b)".
                    fullName.Remove(fullName.Length - 2, 2);
                    fullName.Append(")");
                }

                return fullName.ToString();
            }
        }

        /// <summary>
        /// Name without white spaces, used in command file for identifying command
        /// </summary>
        public string MangledName
        {
            get
            {
                System.Text.StringBuilder commandName = new System.Text.StringBuilder();

                commandName.Append(m_methodInfo.Name);
                ParameterInfo[] paramInfos = m_methodInfo.GetParameters();

                if (paramInfos.Length > 0)
                {
                    commandName.Append('(');
                    for (int i = 0; i < paramInfos.Length; i++)
                    {
                        commandName.Append(paramInfos[i].ParameterType.FullName);

                        // The comma is written between type names only, never after the last one.
                        if (i + 1 != paramInfos.Length)
                        {
                            commandName.Append(',');
                        }
                    }

                    commandName.Append(')');
                }

                return commandName.ToString();
            }
        }

        /// <summary>
        /// PlugIn that owns this PlugInCommand
        /// </summary>
        public PlugInItem PlugInItem
        {
            get
            {
                return m_plugInItem;
            }
        }
        #endregion Properties 

        #region Methods (7) 

        // Public methods (3) 

        /// <summary>
        /// Invoke the method of this command
        /// </summary>
        /// <param name="inputParameters"> Parameters which are send to the plugin.
        ///   Includes only [in] parameters.
        /// </param>
        /// <param name="outputParameters"> Parameters which are send to command invoker.
        ///   Includes return value and [out] parameters. First element is return value.
        /// </param>
        public override void Invoke(object[] inputParameters, out object[] outputParameters)
        {
            if (m_uiThreadRequired)
            {
                // UI thread marshalling needs a Control owned by that thread, so the plug-in
                // instance itself must be a Control when UIThreadRequired is set.
                Control ctrl = m_plugInItem.Instance as Control;

                if (ctrl == null)
                {
                    throw new PlugInException("Cannot synchronize with UI thread because "
                                              + "plug-in " + m_plugInItem.Name
                                              + " does not inherit from"
                                              + " System.Windows.Forms.Control. Invoke of "
                                              + Name + " aborted.");
                }

                // check if we need to call Invoke to sync with UI thread
                if (ctrl.InvokeRequired == true)
                {
                    UISyncCommandInvokeEventHandler invokeHandler
                        = new UISyncCommandInvokeEventHandler(this.DoInvoke);
                    // The out argument must be assigned before the method returns, so a
                    // placeholder array is created; DoInvoke replaces it on the UI thread.
                    outputParameters = new object[1];
                    object[] invokeArgs = new object[2] { inputParameters, outputParameters };
                    ctrl.Invoke(invokeHandler, invokeArgs);

                    // the out parameter is written back into the argument array
                    outputParameters = invokeArgs[1] as object[];

                    return;
                }
            }

            DoInvoke(inputParameters, out outputParameters);
        }

        /// <summary>
        /// Invokes the PlugInCommand method.
        /// </summary>
        /// <param name="inputParameters"> Parameters which are send to plugin method.
        ///  "[In]"-parameters
        ///</param>
        /// <param name="outputParameters"> Parameters which are returned.
        /// First element is return value. Rest are "[Out]"-parameters from method signature.</param>
        /// <exception cref="Exception">When create MethodInfo failed or methodexecution failed</exception>
        private void DoInvoke(object[] inputParameters, out object[] outputParameters)
        {
            object[] mergedParameterValues = MergeInputAndOutputParameters(inputParameters);

            // Exceptions thrown by the plug-in method come back wrapped in
            // TargetInvocationException by MethodInfo.Invoke.
            object returnValue = m_methodInfo.Invoke(m_plugInItem.Instance,
                                                     mergedParameterValues);
            outputParameters = GetOutputParameters(mergedParameterValues, returnValue);
        }

        /// <summary>
        /// Load the configuration information of this command
        /// </summary>
        /// <param name="parentNode"> Node who is parent of command data
        /// </param>
        public override void LoadConfiguration(XmlNode parentNode)
        {
        }

        /// <summary>
        /// Save the reference to this PlugInCommand to the configuration file
        /// </summary>
        /// <param name="parentNode"> This is interface's main node that
        /// will contain all the serialized data necessary to identify the interface
        /// in the configuration and ordering files.
        /// </param>
        public override void SaveConfiguration(XmlNode parentNode)
        {
            if (parentNode == null)
            {
                throw new ArgumentNullException("parentNode");
            }

            // Create a new PlugInCommand node
            XmlNode commandNode = parentNode.OwnerDocument.CreateElement("PlugInCommand");

            // Populate appropriate attributes for the command
            XmlAttribute attrAssembly = parentNode.OwnerDocument.CreateAttribute("Assembly");
            attrAssembly.Value = m_plugInItem.Filename;
            commandNode.Attributes.Append(attrAssembly);

            XmlAttribute attrClass = parentNode.OwnerDocument.CreateAttribute("Class");
            attrClass.Value = m_plugInItem.PlugInType.FullName;
            commandNode.Attributes.Append(attrClass);

            XmlAttribute attrMethod = parentNode.OwnerDocument.CreateAttribute("Method");
            // The mangled name goes into this attribute, so together with Assembly and Class it
            // identifies the exact overload in the configuration file.
            attrMethod.Value = MangledName;
            commandNode.Attributes.Append(attrMethod);

            // Append node to our parentNode
            parentNode.AppendChild(commandNode);
        }

        // Private methods (3) 

        private void GenerateParameterTypes()
        {
            System.Reflection.ParameterInfo[] parameters = this.MethodInfo.GetParameters();

            System.Collections.ArrayList inputParameters = new System.Collections.ArrayList();
            System.Collections.ArrayList outputParameters = new System.Collections.ArrayList();

            // generate input parameter and output parameter lists
            foreach (System.Reflection.ParameterInfo parameter in parameters)
            {
                if (parameter.IsOut == false)
                {
                    // input parameter
                    inputParameters.Add(parameter);
                }
                else
                {
                    // out parameter
                    outputParameters.Add(parameter);
                }
            }

            // These arrays are declared outside this class; splitting them here by IsOut fixes the
            // input and output order that Invoke callers must follow.
            this.m_inputParameterInfo = new System.Reflection.ParameterInfo[inputParameters.Count];
            inputParameters.CopyTo(this.m_inputParameterInfo);
            this.m_outputParameterInfo = new System.Reflection.ParameterInfo[outputParameters.Count];
            outputParameters.CopyTo(this.m_outputParameterInfo);
        }

        private object[] MergeInputAndOutputParameters(object[] inputParameterValues)
        {
            System.Reflection.ParameterInfo[] parameters
                = this.MethodInfo.GetParameters();

            object[] mergedParameterValues
                = new object[parameters.Length];

            int iInputParameter = 0;
            int iCurrentParameters = 0;

            foreach (System.Reflection.ParameterInfo parameter in parameters)
            {
                // Ref parameters have IsOut false, so they are taken from the inputs and their
                // updated values are not copied to the outputs.
                if (parameter.IsOut == false)
                {
                    // inputParameterValues must hold exactly the non-out parameters in declaration
                    // order; too few values makes this index throw, while extra values are
                    // ignored.
                    mergedParameterValues[iCurrentParameters++] = inputParameterValues[iInputParameter++];
                }
                else
                {
                    // Out slots start as null; reflection writes the value the method assigns into
                    // this same array slot after the call.
                    mergedParameterValues[iCurrentParameters++] = null;
                }
            }
            return mergedParameterValues;
        }

        private object[] GetOutputParameters(object[] mergedParameterValues, object returnValue)
        {
            // get output parameters from method parameter list
            System.Reflection.ParameterInfo[] parameters
                = this.MethodInfo.GetParameters();

            // One slot more than the out parameters, because index 0 holds the return value. For
            // M(int a, out string b, out int c) the result is [return, b, c].
            object[] outputParameterValues
                = new object[(this.m_outputParameterInfo.Length + 1)];

            // first output value is always return value from method
            outputParameterValues[0] = returnValue;

            int iOutputParameter = 1;
            int iParameter = 0;

            foreach (System.Reflection.ParameterInfo parameter in parameters)
            {
                if (parameter.IsOut == true)
                {
                    // out parameter
                    outputParameterValues[iOutputParameter++] = mergedParameterValues[iParameter];
                }
                ++iParameter;
            }

            return outputParameterValues;
        }

        #endregion Methods 

        #region Delegates and Events (1) 

        private delegate void UISyncCommandInvokeEventHandler(object[] inputParameters, out object[] outputParameters);

        #endregion Delegates and Events 
    }
}

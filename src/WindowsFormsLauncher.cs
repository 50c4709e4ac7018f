namespace Nokia.RD.PlugIn
{
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using Nokia.RD.PlugIn.Attributes;
    
    /// <summary>
    /// WindowsFormsLauncher launches plug-ins which support the Windows Forms Framework
    /// </summary>
    public class WindowsFormsLauncher : PlugInLauncher
    {
        private Form m_mainApplicationForm = null;

        
        public WindowsFormsLauncher(Form mainApplicationForm, PlugInManager plugInManager) : base(plugInManager)
        {
            m_mainApplicationForm = mainApplicationForm;
        }

       
        protected Form MainApplicationForm
        {
            get {return m_mainApplicationForm;}
        }
         
        ////////////////////////////////////////////////////////
        // Launch Definitions. One for each visual style ///////
        ////////////////////////////////////////////////////////
        /// <summary>
        /// A modeless dialog is hosted in a Form window and is not modal. 
        /// It is owned by a hosting application. The Form window will be disposed when 
        /// the plug-in has been closed.
        /// </summary>
        protected override void StartModelessDialog(PlugInItem plugInItem)
        {
            object instance = null;
            // Any other creation mode leaves the instance null, so TryMakeForm returns null and a
            // PlugInException is thrown.
            if (plugInItem.GetCreationMode() == PlugInCreationMode.SingleInstance)
            {
                // Get the same instance of a plug-in
                instance = plugInItem.Instance; 
            }
            else if (plugInItem.GetCreationMode() == PlugInCreationMode.MultiInstance)
            {
                // Always create a new instance of a plug-in
                instance = plugInItem.CreateInstance(); 
            }
            
            Form form = TryMakeForm(plugInItem, instance);
            if (form != null) 
            {
                form.StartPosition = FormStartPosition.CenterScreen;
                // A single-instance form that is still open is brought forward instead of being
                // shown a second time.
                if (form.Visible) 
                {
                    //already shown - bring to front
                    form.BringToFront();               
                }
                else
                {
                    // The owner is set only before the first Show, so the dialog stays above the
                    // main window and is minimised with it.
                    form.Owner = this.MainApplicationForm;
                    form.Show();
                }
            }
            else
            {
                throw new PlugInException("Cannot launch Plug-in: " + plugInItem.Name 
                    + " as Modeless dialog. Plug-in doesn't inherit from System.Windows.Form");                
            }
        }


        /// <summary>
        /// A modal dialog is hosted in a Form window and is modal. 
        /// By default, when the plug-in has been closed the Form window will be disposed.
        /// </summary>
        protected override void StartModalDialog(PlugInItem plugInItem)
        {
            // A modal dialog always gets a new instance, whatever its creation mode.
            object instance = plugInItem.CreateInstance();
            Form form = TryMakeForm(plugInItem, instance); 
            if (form != null) 
            {
                // CenterParent centres the dialog on the owner passed to ShowDialog.
                form.StartPosition = FormStartPosition.CenterParent;
                
                // NOTE: Form.Showdialog is modal by default
                form.ShowDialog(MainApplicationForm);
                // A closed modal form is not disposed by itself; a wrapper of a control is
                // disposed here, while the instance is disposed through the plug-in item.
                if (form != instance)
                {
                    form.Dispose();
                }
            }
            else
            {
                throw new PlugInException("Cannot launch Plug-in: " + plugInItem.Name 
                    + " as Modal dialog. Plug-in doesn't inherit from System.Windows.Form");                
            }
        }

        ////////////////////////////////////////////////////////
        // Embed Definitions. One for each visual style /////////
        ////////////////////////////////////////////////////////

        /// <summary>
        /// A view window. It is hosted in a Form window and is not modal. 
        /// It is owned by a Plug-in Manager. The Form window will be disposed
        /// when the plug-in has been closed.
        /// </summary>
        protected override void StartView(PlugInItem plugInItem)
        {
            // A view is the same as a modeless dialog
            StartModelessDialog(plugInItem);
        }
        
        /// <summary>
        /// A docking window. It is hosted in a Form window and is not modal. 
        /// It is owned by a Plug-in Manager. The Form window will be disposed
        /// when the plug-in has been closed.
        /// </summary>
        protected override void StartDockingView(PlugInItem plugInItem)
        {
            // A docking view is the same as a modeless dialog
            StartModelessDialog(plugInItem);
        }

        /// <summary>
        /// Stops a plug-in by terminating its main window. The main window is the parent of a Control
        /// or the Form that the plug-in instance inherits.        
        /// </summary>
        /// <param name="plugInItem">The plug-in definition of a plug-in.</param>
        protected override void StopPlugIn(PlugInItem plugInItem)
        {
            if (plugInItem.HasInstance)
            {
                IDisposable disposable = plugInItem.Instance as IDisposable;
                // Only disposable instances not owned by the hosting application are closed here;
                // a control's wrapper form is found through its Parent, and a plug-in that is
                // itself a Form is closed directly.
                if (disposable != null && !plugInItem.IsOwnedByHostingApplication)
                {
                    Control control = plugInItem.Instance as Control;
                    if (control != null)
                    {
                        Form parentForm = (control as Form) ?? (control.Parent as Form);
                        if (parentForm != null)
                        {
                            // The Closed handler is detached first, so closing here does not also
                            // run the deactivate-and-dispose path of OnPlugInForm_Closed.
                            parentForm.Closed -= new EventHandler(OnPlugInForm_Closed);
                            parentForm.Close();   // Disposes the parent form                                                      
                        }
                    }
                }
            }
            else 
            {
                // The call is ignored without an instance, and only a trace line is written.
                Trace.WriteLine("StopPlugIn. Should have an instance when this method is called");
            }
        }
        
        protected Form TryMakeForm(PlugInItem plugInItem, object plugIn)
        {
            Form form = plugIn as Form;
            if (form == null)
            {
                Control control = plugIn as Control;
                if (control != null)
                {
                    form = control.FindForm();
                    // A new wrapper is built only when the control has no live form, so a control
                    // already inside an open window keeps its existing form.
                    if ((form == null) || form.IsDisposed)
                    {    
                        // A disposed control cannot be re-hosted, so a fresh instance takes its
                        // place for the new window.
                        if (control.IsDisposed)
                        {
                            plugInItem.DisposeInstance(plugInItem.FindInstanceData(plugIn));
                            plugIn = control = plugInItem.CreateInstance() as Control;
                        }

                        form = new Form(); 
                        form.ShowInTaskbar = false;

                        // Note that Form.ClientSize != Form.Size because of the window border
                        form.ClientSize = control.ClientSize;         

                        if (control.Text != null && control.Text != String.Empty)
                        {
                            // InstanceNameNumber is appended so that several windows of one
                            // plug-in get different titles.
                            form.Text = control.Text + plugInItem.InstanceNameNumber;
                        }
                        else
                        {
                            form.Text = plugInItem.Name + plugInItem.InstanceNameNumber;                        
                        }
                        // The title keeps following the control's Text after creation through
                        // OnPlugInControl_TextChanged.
                        control.TextChanged += new EventHandler(OnPlugInControl_TextChanged);
                                            
                        form.Icon = plugInItem.Icon;
                        control.Dock = DockStyle.Fill;
                        form.Controls.Add(control);    
                    }
                }
            }
            else
            {
                // A single-instance form that was closed is disposed, so a new one takes its place
                // before it is shown again.
                if (form.IsDisposed)
                {
                    plugInItem.DisposeInstance(plugInItem.FindInstanceData(plugIn));
                    plugIn = form = plugInItem.CreateInstance() as Form;
                }
                if ((form.Text == null) || (form.Text == String.Empty))
                {
                    form.Text = plugInItem.Name; 
                }
            }

            // Reached when the instance is neither a Form nor a Control; the callers turn null
            // into a PlugInException.
            if (form == null)
            {
                return null;
            }
            
            // Removing before adding keeps exactly one Closed and one Closing handler on a form
            // that is reused, because removing a handler that is not attached does nothing.
            // Without it, reopening a single-instance form would stack handlers and dispose the
            // instance more than once.
            form.Closed -= new EventHandler(OnPlugInForm_Closed);
            form.Closing -= new CancelEventHandler(OnPlugInForm_Closing);
            form.Closed += new EventHandler(OnPlugInForm_Closed);
            form.Closing += new CancelEventHandler(OnPlugInForm_Closing);
            // The Tag carries the instance data that the Closing and Closed handlers read back to
            // find the owning plug-in item and the instance to dispose.
            form.Tag = plugInItem.FindInstanceData(plugIn);
            return form;
        }
        
        private void OnPlugInControl_TextChanged(object sender, EventArgs e)
        {
            Control control = sender as Control;
            // Only a control whose direct parent is a Form updates the title, and the instance
            // number is not appended on later changes.
            Form form = control.Parent as Form;
            if (form != null)
            {
                form.Text = control.Text;
            }
        }

        private void OnPlugInForm_Closing(object sender, CancelEventArgs e)
        {
            Form form = (sender as Form);
            // This assumes TryMakeForm has set the Tag, because instanceData is used without a
            // null check.
            PlugInInstanceData instanceData = form.Tag as PlugInInstanceData;
            PlugInItem plugInItem = instanceData.Owner;
            if (plugInItem != null 
                && plugInItem.HasInstance 
                && plugInItem.Instance != form 
                && plugInItem.Instance is Control
                && form.Controls.Count == 1
                && form.Controls[0] == instanceData.Instance)
            {
                // The hosted control is detached before the wrapper form closes, because closing
                // disposes the form together with its child controls.
                form.Controls.Remove(instanceData.Instance as Control);
            }        
        }
        
        private void OnPlugInForm_Closed(object sender, EventArgs e)
        {
            Form form = sender as Form;
            if (form != null)
            {
                PlugInInstanceData instanceData = form.Tag as PlugInInstanceData;
                if (instanceData != null)
                {
                    PlugInItem plugInItem = instanceData.Owner;
                    if (plugInItem != null)
                    {
                        // CurrentInstance is pointed at this form's instance only while Active is
                        // set to false, so the right instance is deactivated, and is then cleared
                        // before disposal.
                        plugInItem.CurrentInstance = instanceData;
                        
                        // Sets the instance of a plug-in inactive
                        plugInItem.Active = false;
                        plugInItem.CurrentInstance = null;

                        // Disposes an instance of a plug-in
                        plugInItem.DisposeInstance(instanceData);
                    }
                }
            }
        }
        
        protected override PlugInVisualStyle GetDefaultVisualStyle(PlugInItem plugInItem)
        {
            PlugInVisualStyle visualStyle;

            // Only the direct base type is checked, so a class derived straight from Object has no
            // window, while deeper hierarchies are judged by their immediate base.
            if (plugInItem.PlugInType.BaseType == typeof(Object))
            {
                visualStyle = PlugInVisualStyle.None ;
            }
            else if (typeof(UserControl).IsAssignableFrom(plugInItem.PlugInType.BaseType))
            {
                visualStyle = PlugInVisualStyle.Embedded; 
            }
            else if (typeof(Form).IsAssignableFrom(plugInItem.PlugInType.BaseType))
            {
                visualStyle = PlugInVisualStyle.ModelessDialog; 
            }
            else
            {
                visualStyle = PlugInVisualStyle.None ;
            }

            return visualStyle;
        }

        protected override PlugInCreationMode GetDefaultCreationMode(PlugInItem plugInItem)
        {

            PlugInCreationMode creationMode;

            switch(GetVisualStyle(plugInItem))
            {
                case PlugInVisualStyle.None:
                    creationMode = PlugInCreationMode.SingleInstance;
                    break;

                case PlugInVisualStyle.ModelessDialog:
                    creationMode = PlugInCreationMode.SingleInstance;
                    break;

                case PlugInVisualStyle.ModalDialog: 
                    creationMode = PlugInCreationMode.SingleInstance;
                    break;

                // Embedded controls are the only style that gets a new instance each time, and
                // every window style shares one instance.
                case PlugInVisualStyle.Embedded:
                    creationMode = PlugInCreationMode.MultiInstance;
                    break;                                   

                case PlugInVisualStyle.DockingView:
                    creationMode = PlugInCreationMode.SingleInstance;
                    break;

                // Window embedded into a launcher
                case PlugInVisualStyle.WindowEmbeddedIntoPlugIn:
                    creationMode = PlugInCreationMode.SingleInstance;
                    break;

                // Window embedded into a Plug-in Manager
                case PlugInVisualStyle.WindowEmbeddedIntoPlugInManager:
                    creationMode = PlugInCreationMode.SingleInstance;
                    break;
                
                // An embedded main window
                case PlugInVisualStyle.EmbeddedMainWindow:
                    creationMode = PlugInCreationMode.SingleInstance;
                    break; 

                // A modeless windows
                case PlugInVisualStyle.ModelessWindow:
                    creationMode = PlugInCreationMode.SingleInstance;
                    break;

                // A visual style added later has to get a case here, otherwise resolving the
                // creation mode throws.
                default:
                    throw new PlugInException("Plug-in: " + plugInItem.Name + " has an unknown visual style");
            }

            return creationMode;
        }
    }
}

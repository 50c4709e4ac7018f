/*
 * Hosts plug-in views inside a given container control instead of a main form, so the base
 * launcher receives null as its form. StartView resolves the plug-in object from its creation mode
 * and hands it to TryMakeUserControl. That method returns a UserControl docked to fill, which is
 * added to the hosting control's Controls. The public StartPlugIn overload swaps the stored host
 * before calling StartPlugIn(plugInItem).
 */
using System.Windows.Forms;

using Nokia.RD.PlugIn.Attributes;

namespace Nokia.RD.PlugIn
{
    /// <summary>
    /// Responsible for launching applications inside a hosting control.
    /// </summary>
    public class UserControlApplicationLauncher : WindowsFormsLauncher
    {
        private Control m_hostingControl;

        public UserControlApplicationLauncher(Control hostingControl, PlugInManager plugInManager) :
            base(null, plugInManager)
        {
            m_hostingControl = hostingControl;
        }

        public void StartPlugIn(Control hostingControl, PlugInItem plugInItem)
        {
            // The host field is overwritten and not restored, so later launches without a host
            // argument also go to this control.
            m_hostingControl = hostingControl;
            StartPlugIn(plugInItem);
        }


        protected override void StartView(PlugInItem plugInItem)
        {
            object plugIn = null;

            // Any other creation mode leaves plugIn null, which makes TryMakeUserControl return
            // null and StartView throw.
            if (plugInItem.CreationMode == PlugInCreationMode.Once)
            {
                plugIn = plugInItem.Instance;
            }
            else if (plugInItem.CreationMode == PlugInCreationMode.WhenActivated || plugInItem.CreationMode == PlugInCreationMode.PerCall)
            {
                // CreateInstance runs only when no instance exists; otherwise the existing one is
                // reused, even in PerCall mode.
                if (plugInItem.Instance == null)
                {
                    plugIn = plugInItem.CreateInstance();
                }
                else
                {
                    plugIn = plugInItem.Instance;
                }
            }

            UserControl userControl = TryMakeUserControl(plugInItem, plugIn);
            if (userControl != null)
            {
                m_hostingControl.Controls.Add(userControl);
            }
            else throw new PlugInException("Cannot launch Plug-in: " + plugInItem.Name + " as View.");
        }

        protected UserControl TryMakeUserControl(PlugInItem plugInItem, object plugIn)
        {
            UserControl userControl = null;

            // A UserControl plug-in is returned as it is, only docked to fill; unlike the wrapper
            // below, it gets no Tag.
            UserControl pluginAsUserControl = plugIn as UserControl;
            if (pluginAsUserControl != null)
            {
                pluginAsUserControl.Dock = DockStyle.Fill;
                return pluginAsUserControl;
            }

            // Anything that is not a Control yields null. Other controls are wrapped in a new
            // UserControl sized to the plug-in's client area, docked to fill and tagged with the
            // item.
            Control pluginAsControl = plugIn as Control;
            if (pluginAsControl == null)
            {
                return null;
            }
            userControl = new UserControl();
            userControl.ClientSize = pluginAsControl.ClientSize;
            userControl.Dock = DockStyle.Fill;
            userControl.Controls.Add(pluginAsControl);
            userControl.Tag = plugInItem;

            return userControl;
        }

    }
}

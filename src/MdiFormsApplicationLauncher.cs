/*
 * Shows a plug-in view as a child window inside the main application form. StartView picks the
 * plug-in object by creation mode and passes it to the inherited TryMakeForm. A form that is
 * already visible is only brought to the front; otherwise it is made an MDI child of the main form
 * and then shown.
 */
using System.Windows.Forms;

using Nokia.RD.PlugIn.Attributes;

namespace Nokia.RD.PlugIn
{
    public class MdiFormsApplicationLauncher : WindowsFormsLauncher
    {
        public MdiFormsApplicationLauncher(Form mainApplicationForm, PlugInManager plugInManager) :
            base(mainApplicationForm, plugInManager)
        {
        }

        /// <summary>
        /// Method starts form and shows it.
        /// </summary>
        protected override void StartView(PlugInItem plugInItem)
        {
            object plugIn = null;

            // Any other creation mode leaves plugIn null, and it is passed to TryMakeForm as null.
            if (plugInItem.GetCreationMode() == PlugInCreationMode.Once)
            {
                plugIn = plugInItem.Instance;
            }
            else if (plugInItem.GetCreationMode() == PlugInCreationMode.PerCall)
            {
                plugIn = plugInItem.CreateInstance();
            }

            Form form = TryMakeForm(plugInItem, plugIn);

            if (form != null)
            {
                if (form.Visible == true)
                {
                    form.BringToFront();
                }
                else
                {
                    // MdiParent is set before Show so the form opens inside the main form's client
                    // area rather than as a separate top-level window.
                    form.MdiParent = this.MainApplicationForm;
                    form.Show();
                }
            }
            else throw new PlugInException("Cannot launch Plug-in: " + plugInItem.Name + " as View. Plug-in doesn't inherit from System.Windows.Form");
        }
    }
}

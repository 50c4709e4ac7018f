/*
 * Tests of the launchers that turn activating a plug-in item into a window. WindowsFormsLauncher
 * shows forms owned by the main form and wraps controls in owned forms.
 * MdiFormsApplicationLauncher makes views MDI children, and UserControlApplicationLauncher docks
 * views into a host control. The tests also cover default creation modes, reporting through
 * PlugInLaunchError when a plug-in cannot be shown, and how deactivating or closing a window ends
 * an instance.
 */
using System.Windows.Forms;
using Nokia.RD.PlugIn.Attributes;
using Xunit;

namespace Nokia.RD.PlugIn.Tests
{
    public class LauncherTests
    {
        [Fact]
        public void WindowsFormsLauncherLaunchesEachVisualStyle()
        {
            using (Form main = new Form())
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Calculator), "<Enable>True</Enable>"),
                Config.Item(typeof(Viewer), "<Enable>True</Enable>"), Config.Item(typeof(Dialog), "<Enable>True</Enable>"),
                Config.Item(typeof(ModalDialog), "<Enable>True</Enable>")))
            using (new WindowsFormsLauncher(main, manager))
            {
                string error = null;
                // Any launch error is captured here, and the test ends by expecting none.
                manager.PlugInLaunchError += delegate(PlugInManager sender, PlugInItem item, string description) { error = description; };
                main.Show();
                PlugInItem dialog = manager.PlugIns.Find(typeof(Dialog));
                dialog.Active = true;
                // A second activation of an already active item creates no second instance.
                dialog.Active = true;
                Form form = (Form)dialog.Instance;
                Assert.True(form.Visible);
                Assert.Same(main, form.Owner);
                Assert.Single(dialog.Instances);

                PlugInItem viewer = manager.PlugIns.Find(typeof(Viewer));
                viewer.Active = true;
                // The viewer is a control, so it is shown inside a wrapper form titled with the
                // plug-in's name and owned by main.
                Form wrapper = ((Control)viewer.Instance).FindForm();
                Assert.Same(main, wrapper.Owner);
                Assert.Equal("Viewer", wrapper.Text);

                // TimesShown is static, so it is reset before the count is checked.
                ModalDialog.TimesShown = 0;
                PlugInItem modal = manager.PlugIns.Find(typeof(ModalDialog));
                modal.Active = true;
                Assert.Equal(1, ModalDialog.TimesShown);
                // Activation returns after the modal dialog has been shown once and closed,
                // leaving the item inactive.
                Assert.False(modal.Active);

                PlugInItem calculator = manager.PlugIns.Find(typeof(Calculator));
                calculator.Active = true;
                // Activating Calculator creates an instance without raising a launch error.
                Assert.True(calculator.HasInstance);
                Assert.Null(error);
            }
        }

        /// <summary>
        /// An application's launcher that creates a new instance on each launch by default.
        /// </summary>
        class MultipleInstancesLauncher : WindowsFormsLauncher
        {
            public MultipleInstancesLauncher(Form main, PlugInManager manager) : base(main, manager)
            {
            }

            /// <summary>
            /// Items whose CreationMode is left at Default get this mode, so each activation
            /// creates a new instance.
            /// </summary>
            protected override PlugInCreationMode GetDefaultCreationMode(PlugInItem plugInItem)
            {
                return PlugInCreationMode.MultipleInstances;
            }
        }

        [Fact]
        public void DefaultStyleFollowsTheBaseClassAndDefaultCreationModeTheLauncher()
        {
            using (Form main = new Form())
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Ticker), "<Enable>True</Enable>"),
                Config.Item(typeof(SubDialog), "<Enable>True</Enable>")))
            using (new MultipleInstancesLauncher(main, manager))
            {
                PlugInItem ticker = manager.PlugIns.Find(typeof(Ticker));
                ticker.Active = true;
                ticker.Active = true;
                // Two activations give two instances because this launcher's default creation mode
                // is MultipleInstances.
                Assert.Equal(2, ticker.Instances.Count);

                PlugInItem dialog = manager.PlugIns.Find(typeof(SubDialog));
                dialog.Active = true;
                // SubDialog is shown as a visible form, its default style following its Form base
                // class.
                Assert.True(((Form)dialog.Instance).Visible);
            }
        }

        [Fact]
        public void PlugInThatCannotBeLaunchedIsSwitchedOffAndReported()
        {
            using (Form main = new Form())
            using (PlugInManager manager = Config.Load(Config.Item(typeof(NoWindow), "<Enable>True</Enable>")))
            using (new WindowsFormsLauncher(main, manager))
            {
                string error = null;
                manager.PlugInLaunchError += delegate(PlugInManager sender, PlugInItem item, string description) { error = item.Name + ": " + description; };

                manager.PlugIns[0].Active = true;

                Assert.False(manager.PlugIns[0].Active);
                // NoWindow is set to show as a modeless dialog but is no Form, so the launch
                // fails: the item is switched back off and the handler gets the message.
                Assert.Equal("NoWindow: Cannot launch Plug-in: NoWindow as Modeless dialog. Plug-in doesn't inherit from System.Windows.Form", error);
            }
        }

        [Fact]
        public void MdiLauncherOpensViewsAsMdiChildren()
        {
            using (Form main = new Form())
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Editor), "<Enable>True</Enable>")))
            using (new MdiFormsApplicationLauncher(main, manager))
            {
                // Main becomes an MDI container before the item is activated, since an MDI child
                // needs one as its parent.
                main.IsMdiContainer = true;
                main.Show();
                manager.PlugIns[0].Active = true;

                // The view control sits inside a form whose MdiParent is main.
                Assert.Same(main, ((Control)manager.PlugIns[0].Instance).FindForm().MdiParent);
            }
        }

        [Fact]
        public void UserControlLauncherDocksViewsIntoTheHostControl()
        {
            using (Panel host = new Panel())
            using (Panel other = new Panel())
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Calculator), "<Enable>True</Enable>"),
                Config.Item(typeof(Viewer), "<Enable>True</Enable>")))
            using (UserControlApplicationLauncher launcher = new UserControlApplicationLauncher(host, manager))
            {
                PlugInItem viewer = manager.PlugIns.Find(typeof(Viewer));
                viewer.Active = true;
                Control control = (Control)viewer.Instance;
                Assert.Same(host, control.Parent);
                Assert.Equal(DockStyle.Fill, control.Dock);

                // StartPlugIn moves the existing control into the other container instead of
                // creating a new one.
                launcher.StartPlugIn(other, viewer);
                Assert.Same(other, control.Parent);
            }
        }

        [Fact]
        public void DeactivatingClosesTheWrapperAndClosingTheWindowDisposesTheInstance()
        {
            using (Form main = new Form())
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Calculator), "<Enable>True</Enable>"),
                Config.Item(typeof(Viewer), "<Enable>True</Enable>"), Config.Item(typeof(Dialog), "<Enable>True</Enable>")))
            using (new WindowsFormsLauncher(main, manager))
            {
                PlugInItem item = manager.PlugIns.Find(typeof(Viewer));
                item.Active = true;
                Viewer viewer = (Viewer)item.Instance;
                Form wrapper = viewer.FindForm();
                item.Active = false;
                Assert.True(wrapper.IsDisposed);
                // Deactivating disposes only the wrapper form; the viewer control lives on and is
                // wrapped again on the next activation.
                Assert.False(viewer.IsDisposed);

                item.Active = true;
                // The settings are changed on the running instance to check that closing the
                // window writes them back.
                viewer.Settings.InnerText = "kept";
                viewer.FindForm().Close();

                Assert.False(item.Active);
                Assert.True(viewer.IsDisposed);
                Assert.False(item.HasInstance);
                // Closing the wrapper directly disposes the viewer and drops the instance, unlike
                // deactivating, and its custom settings end up in the item's configuration XML.
                Assert.Equal("kept", item.ConfigurationXml.SelectSingleNode("CustomSettings").InnerText);

                PlugInItem dialog = manager.PlugIns.Find(typeof(Dialog));
                dialog.Active = true;
                Form first = (Form)dialog.Instance;
                dialog.Active = false;
                // A Form plug-in is itself the window, so deactivating disposes it, and the next
                // activation must create a new form.
                Assert.True(first.IsDisposed);
                dialog.Active = true;
                Form second = (Form)dialog.Instance;
                Assert.True(second.Visible);
                // The form's Tag holds its instance data, linking the window back to its instance.
                Assert.Same(second, ((PlugInInstanceData)second.Tag).Instance);
                dialog.Active = false;
                Assert.True(second.IsDisposed);

                dialog.Active = true;
                ((Form)dialog.Instance).Close();
                Assert.False(dialog.Active);
                // Closing the dialog directly also deactivates the item and removes its instance.
                Assert.False(dialog.HasInstance);
            }
        }
    }
}

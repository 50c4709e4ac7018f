using System.Windows.Forms;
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
                manager.PlugInLaunchError += delegate(PlugInManager sender, PlugInItem item, string description) { error = description; };
                main.Show();
                PlugInItem dialog = manager.PlugIns.Find(typeof(Dialog));
                dialog.Active = true;
                dialog.Active = true;
                Form form = (Form)dialog.Instance;
                Assert.True(form.Visible);
                Assert.Same(main, form.Owner);
                Assert.Single(dialog.Instances);

                PlugInItem viewer = manager.PlugIns.Find(typeof(Viewer));
                viewer.Active = true;
                Form wrapper = ((Control)viewer.Instance).FindForm();
                Assert.Same(main, wrapper.Owner);
                Assert.Equal("Viewer", wrapper.Text);

                ModalDialog.TimesShown = 0;
                PlugInItem modal = manager.PlugIns.Find(typeof(ModalDialog));
                modal.Active = true;
                Assert.Equal(1, ModalDialog.TimesShown);
                Assert.False(modal.Active);

                PlugInItem calculator = manager.PlugIns.Find(typeof(Calculator));
                calculator.Active = true;
                Assert.True(calculator.HasInstance);
                Assert.Null(error);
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
                Assert.Equal("NoWindow: None", error);
            }
        }

        [Fact]
        public void MdiLauncherOpensViewsAsMdiChildren()
        {
            using (Form main = new Form())
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Editor), "<Enable>True</Enable>")))
            using (new MdiFormsApplicationLauncher(main, manager))
            {
                main.IsMdiContainer = true;
                main.Show();
                manager.PlugIns[0].Active = true;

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

                launcher.StartPlugIn(other, viewer);
                Assert.Same(other, control.Parent);
            }
        }

        [Fact]
        public void DeactivatingClosesTheWrapperAndClosingTheWindowDisposesTheInstance()
        {
            using (Form main = new Form())
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Calculator), "<Enable>True</Enable>"),
                Config.Item(typeof(Viewer), "<Enable>True</Enable>")))
            using (new WindowsFormsLauncher(main, manager))
            {
                PlugInItem item = manager.PlugIns.Find(typeof(Viewer));
                item.Active = true;
                Viewer viewer = (Viewer)item.Instance;
                Form wrapper = viewer.FindForm();
                item.Active = false;
                Assert.True(wrapper.IsDisposed);
                Assert.False(viewer.IsDisposed);

                item.Active = true;
                viewer.Settings.InnerText = "kept";
                viewer.FindForm().Close();

                Assert.False(item.Active);
                Assert.True(viewer.IsDisposed);
                Assert.False(item.HasInstance);
                Assert.Equal("kept", item.ConfigurationXml.SelectSingleNode("CustomSettings").InnerText);
            }
        }
    }
}

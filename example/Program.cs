using System;
using System.IO;
using System.Windows.Forms;
using Nokia.RD.PlugIn;

namespace Example
{
    /// <summary>
    /// Adds a menu item for each enabled plug-in that wants one; clicking it launches the plug-in.
    /// </summary>
    class PlugInMenu : PlugInMenuMerger
    {
        private PlugInManager m_plugInManager;
        private ToolStripMenuItem m_menu;

        public PlugInMenu(PlugInManager plugInManager, ToolStripMenuItem menu) : base(plugInManager)
        {
            m_plugInManager = plugInManager;
            m_menu = menu;
        }

        public override void AddMenuItem(PlugInItem plugInItem)
        {
            // Settings handed to a plug-in's constructor are enabled as items outside PlugIns.
            if (m_plugInManager.PlugIns.Contains(plugInItem))
            {
                ToolStripMenuItem menuItem = new ToolStripMenuItem(plugInItem.MenuText);
                menuItem.Click += delegate { plugInItem.Active = true; };
                m_menu.DropDownItems.Add(menuItem);
                plugInItem.Tag = menuItem;
            }
        }

        public override void RemoveMenuItem(PlugInItem plugInItem)
        {
            ToolStripMenuItem menuItem = plugInItem.Tag as ToolStripMenuItem;
            if (menuItem != null)
            {
                m_menu.DropDownItems.Remove(menuItem);
            }
        }
    }

    public class MainForm : Form
    {
        private string m_configurationFile = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "PlugIns.xml");
        private PlugInManager m_plugInManager = new PlugInManager();

        public MainForm()
        {
            Text = "Plug-in host";
            IsMdiContainer = true;
            ClientSize = new System.Drawing.Size(640, 420);
            MenuStrip menuStrip = new MenuStrip();
            ToolStripMenuItem plugInsMenu = new ToolStripMenuItem("Plug-ins");
            menuStrip.Items.Add(plugInsMenu);
            MainMenuStrip = menuStrip;
            Controls.Add(menuStrip);

            new MdiFormsApplicationLauncher(this, m_plugInManager);
            new PlugInMenu(m_plugInManager, plugInsMenu);
            m_plugInManager.PlugInLaunchError += delegate(PlugInManager sender, PlugInItem plugInItem, string errorDescription)
            {
                MessageBox.Show(this, "Cannot launch " + plugInItem.Name + ": " + errorDescription, Text);
            };
        }

        protected override void OnShown(EventArgs e)
        {
            // Loaded once the main window is shown, so that auto-started plug-ins open above it.
            base.OnShown(e);
            string warning;
            m_plugInManager.LoadConfiguration(m_configurationFile, "Example", out warning);
            if (warning != string.Empty)
            {
                MessageBox.Show(this, warning, Text);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The plug-ins are disposed while their windows are open, so that their instance
            // settings and auto-start state are saved.
            m_plugInManager.DisposePlugIns();
            m_plugInManager.SaveConfiguration(m_configurationFile, "Example");
            m_plugInManager.Dispose();
            base.OnFormClosing(e);
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}

/*
 * Runs the example host twice in a row. The first run checks that the Plug-ins menu lists Notes
 * and Clock in order, and that clicking opens Notes as an MDI child and Clock as an owned form.
 * The second run checks that the note typed before closing is restored from the saved
 * configuration.
 */
using System;
using System.Windows.Forms;
using Example;
using Xunit;

namespace Nokia.RD.PlugIn.Tests
{
    public class ExampleTests
    {
        static MainForm StartHost()
        {
            MainForm host = new MainForm();
            host.Show();
            // Pumping messages lets OnShown run, which loads the configuration and auto-starts
            // plug-ins.
            Application.DoEvents();
            return host;
        }

        static TextBox NotesText(MainForm host)
        {
            // The first MDI child wraps the Notes control, whose first child is its text box,
            // added before the label.
            return (TextBox)host.MdiChildren[0].Controls[0].Controls[0];
        }

        [Fact]
        public void ExampleHostListsOpensAndKeepsItsPlugIns()
        {
            // A GUID makes the note differ from any text saved by an earlier run.
            string text = "note " + Guid.NewGuid();
            using (MainForm host = StartHost())
            {
                ToolStripItemCollection menu = ((ToolStripMenuItem)host.MainMenuStrip.Items[0]).DropDownItems;
                Assert.Equal(new[] { "Notes", "Clock..." }, new[] { menu[0].Text, menu[1].Text });
                menu[0].PerformClick();
                menu[1].PerformClick();

                Assert.Single(host.MdiChildren);
                Assert.IsType<Clock>(Assert.Single(host.OwnedForms));
                NotesText(host).Text = text;
                host.Close();
            }
            using (MainForm host = StartHost())
            {
                Assert.Equal(text, NotesText(host).Text);
                host.Close();
            }
        }
    }
}

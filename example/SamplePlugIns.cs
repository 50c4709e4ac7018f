/*
 * Three sample plug-ins for the example host: a word counter with no window or menu item, a Notes
 * view, and a clock dialog. Notes gets the counter and its own settings element through its
 * constructor. It writes each text change back into that element, so the text the host saves from
 * it comes back as the starting text. The word count label is refreshed from the counter on the
 * same event.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Nokia.RD.PlugIn.Attributes;
using Nokia.RD.PlugIn.Automation;

namespace Example
{
    /// <summary>
    /// A plug-in with no window, used by Notes; it has no menu item.
    /// </summary>
    [PlugIn(Name = "Word counter", MenuVisible = false)]
    public class WordCounter
    {
        [Command(Description = "Counts the words of a text")]
        public int CountWords(string text)
        {
            // Empty entries are dropped, so runs of separators count once: "a  b\n" splits into
            // "a" and "b", giving 2, and a blank text gives 0.
            return text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }
    }

    /// <summary>
    /// A view whose text is kept in its settings, so it comes back after a restart.
    /// </summary>
    [PlugIn(Name = "Notes", VisualStyle = PlugInVisualStyle.View, CreationMode = PlugInCreationMode.SingleInstance)]
    public class Notes : UserControl
    {
        public Notes(WordCounter wordCounter, XmlElement settings)
        {
            TextBox text = new TextBox();
            text.Multiline = true;
            text.Dock = DockStyle.Fill;
            // Starting the box from the element's InnerText is what restores the saved note.
            text.Text = settings.InnerText;
            Label words = new Label();
            words.Dock = DockStyle.Bottom;
            words.Text = wordCounter.CountWords(text.Text) + " words";
            text.TextChanged += delegate
            {
                // The element is updated on every change, not only at closing, so it is current
                // whenever the host saves.
                settings.InnerText = text.Text;
                words.Text = wordCounter.CountWords(text.Text) + " words";
            };
            Controls.Add(text);
            Controls.Add(words);
            Size = new System.Drawing.Size(320, 200);
        }
    }

    [PlugIn(Name = "Clock", MenuText = "Clock...", VisualStyle = PlugInVisualStyle.ModelessDialog)]
    public class Clock : Form
    {
        public Clock()
        {
            Label time = new Label();
            time.Dock = DockStyle.Fill;
            time.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            time.Text = "Opened at " + DateTime.Now.ToLongTimeString();
            Controls.Add(time);
            ClientSize = new System.Drawing.Size(200, 80);
        }
    }
}

/*
 * Provides the helpers and sample plug-in classes that the item tests load. Config builds
 * configuration XML for items of this test assembly and loads it into a new manager, asserting
 * that the load reports no warning. Each sample class exercises one feature: constructor
 * parameters filled as dependencies, host objects or settings; PlugIn attribute options for visual
 * style, menu visibility and launching when enabled; Command methods; and static counters that
 * tests read after disposal or display.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Nokia.RD.PlugIn.Attributes;
using Nokia.RD.PlugIn.Automation;
using Xunit;

namespace Nokia.RD.PlugIn.Tests
{
    /// <summary>
    /// Writes configurations that name this test assembly and loads them into a new manager.
    /// </summary>
    static class Config
    {
        /// <summary>
        /// The Name attribute is the short type name and Class is the full name. The settings text
        /// is inserted as raw inner XML, for example "&lt;Enable&gt;False&lt;/Enable&gt;".
        /// </summary>
        public static string Item(Type type, string settings)
        {
            return "<PlugInItem Assembly='Nokia.RD.PlugIn.Tests.dll' Class='" + type.FullName + "' Name='" + type.Name + "'>"
                + settings + "</PlugInItem>";
        }

        /// <summary>
        /// With no items this yields an empty named configuration, which the dispose test uses as a
        /// file to save into.
        /// </summary>
        public static string Document(string name, params string[] items)
        {
            return "<Settings><PlugIns><Configuration Name='" + name + "'>" + string.Concat(items) + "</Configuration></PlugIns></Settings>";
        }

        /// <summary>
        /// The configuration is always named "Test", the same name Load asks for.
        /// </summary>
        public static XmlReader Reader(params string[] items)
        {
            return new XmlTextReader(new StringReader(Document("Test", items)));
        }

        public static PlugInManager Load(params string[] items)
        {
            PlugInManager manager = new PlugInManager();
            string warning;
            manager.LoadConfiguration(Reader(items), "Test", out warning);
            // Load fails at once if the manager reports any warning for the configuration.
            Assert.Equal(string.Empty, warning);
            return manager;
        }

        public static string TempFile(string content)
        {
            // GetTempFileName creates an empty file, and the content then overwrites it.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, content);
            return path;
        }
    }

    /// <summary>
    /// "Calculate" is the menu text the recording merger logs, and Disposed counts Dispose calls
    /// across every instance.
    /// </summary>
    [PlugIn(MenuText = "Calculate")]
    public class Calculator : IDisposable
    {
        public static int Disposed;

        [Command(Description = "Adds two numbers")]
        public int Add(int a, int b, out string text)
        {
            text = a + " + " + b;
            return a + b;
        }

        public void Dispose()
        {
            Disposed++;
        }
    }

    /// <summary>
    /// A single-instance control whose style comes from the launcher.
    /// </summary>
    [PlugIn]
    public class Viewer : UserControl
    {
        public readonly Calculator Calculator;
        public readonly XmlElement Settings;

        /// <summary>
        /// The arguments are kept in fields so tests can check which objects the manager passed in.
        /// </summary>
        public Viewer(Calculator calculator, XmlElement settings)
        {
            Calculator = calculator;
            Settings = settings;
        }

        [Command(UIThreadRequired = true)]
        public int ThreadId()
        {
            return Thread.CurrentThread.ManagedThreadId;
        }
    }

    /// <summary>
    /// View is the default style, and saved instance settings can override it.
    /// </summary>
    [PlugIn(VisualStyle = PlugInVisualStyle.View)]
    public class Editor : UserControl
    {
        public readonly XmlElement Settings;

        public Editor(XmlElement settings)
        {
            Settings = settings;
        }
    }

    /// <summary>
    /// MenuVisible false keeps this class away from the menu merger.
    /// </summary>
    [PlugIn(VisualStyle = PlugInVisualStyle.ModelessDialog, MenuVisible = false)]
    public class Dialog : Form
    {
    }

    [PlugIn]
    public class SubDialog : Dialog
    {
    }

    [PlugIn]
    public class Ticker : System.ComponentModel.Component
    {
    }

    [PlugIn(VisualStyle = PlugInVisualStyle.ModalDialog)]
    public class ModalDialog : Form
    {
        public static int TimesShown;

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            TimesShown++;
            BeginInvoke(new MethodInvoker(Close));
        }
    }

    /// <summary>
    /// Declares a dialog style on a class that is not a Form.
    /// </summary>
    [PlugIn(VisualStyle = PlugInVisualStyle.ModelessDialog)]
    public class NoWindow
    {
        [Command(UIThreadRequired = true)]
        public void Run()
        {
        }
    }

    [PlugIn(LaunchWhenEnabled = true)]
    public class Starter
    {
    }

    /// <summary>
    /// Takes an object that the host registers, and its own settings.
    /// </summary>
    [PlugIn]
    public class Hosted
    {
        public readonly Form Host;
        public readonly CustomPlugInSettings Settings;

        public Hosted(Form host, CustomPlugInSettings settings)
        {
            Host = host;
            Settings = settings;
        }
    }

    [PlugIn]
    public class CircleA
    {
        public CircleA(CircleB b)
        {
        }
    }

    [PlugIn]
    public class CircleB
    {
        public CircleB(CircleA a)
        {
        }
    }
}

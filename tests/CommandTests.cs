/*
 * Tests of the commands the manager collects from enabled plug-ins. Invoking a command returns the
 * method's return value followed by its out parameters. A command can be saved as a reference
 * naming its assembly, class and method signature. A command that needs the UI thread runs on the
 * plug-in control's thread, or is refused with PlugInException when the plug-in is no control.
 */
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Nokia.RD.PlugIn.Tests
{
    public class CommandTests
    {
        [Fact]
        public void InvokeReturnsTheReturnValueAndOutParameters()
        {
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Calculator), "<Enable>True</Enable>"),
                Config.Item(typeof(Viewer), "<Enable>True</Enable>")))
            {
                PlugInCommand[] commands = manager.GetAllCommands();
                // Commands of all enabled plug-ins come back in one array, and FullName lists
                // every parameter name, the by-reference string included.
                Assert.Equal(new[] { "Add (a, b, text)", "ThreadId" }, System.Array.ConvertAll(commands, c => c.FullName));
                // The array holds the same command objects as the item's own Commands list.
                Assert.Same(commands[0], manager.PlugIns.Find(typeof(Calculator)).Commands[0]);

                object[] output;
                commands[0].Invoke(new object[] { 2, 3 }, out output);
                // Inputs 2 and 3 give the return value 5 first, then the out text "2 + 3".
                Assert.Equal(new object[] { 5, "2 + 3" }, output);

                XmlDocument document = new XmlDocument();
                document.AppendChild(document.CreateElement("Commands"));
                commands[0].SaveConfiguration(document.DocumentElement);
                // The method is named by its parameter types, with & marking the by-reference
                // string; the XML writes it as &amp;.
                Assert.Equal("<Commands><PlugInCommand Assembly=\"Nokia.RD.PlugIn.Tests.dll\" Class=\"Nokia.RD.PlugIn.Tests.Calculator\""
                    + " Method=\"Add(System.Int32,System.Int32,System.String&amp;)\" /></Commands>", document.OuterXml);
            }
        }

        [Fact]
        public void UIThreadRequiredCommandRunsOnThePlugInControlsThread()
        {
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Calculator), "<Enable>True</Enable>"),
                Config.Item(typeof(Viewer), "<Enable>True</Enable>")))
            {
                PlugInItem viewer = manager.PlugIns.Find(typeof(Viewer));
                // Reading Handle creates the control's window on this thread, so the control has a
                // thread to be invoked on.
                Assert.NotEqual(System.IntPtr.Zero, ((Control)viewer.Instance).Handle);
                object[] output = null;
                Thread worker = new Thread(() => viewer.Commands[0].Invoke(new object[0], out output));
                worker.Start();
                // Pumping messages between short joins lets work posted to this thread run while
                // the worker waits; a plain Join would block both threads.
                while (!worker.Join(10))
                {
                    Application.DoEvents();
                }

                // The worker reports this thread's id, proving the command ran on the control's
                // thread and not on the worker.
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, output[0]);
            }
        }

        [Fact]
        public void UIThreadRequiredCommandOfNonControlIsPlugInException()
        {
            using (PlugInManager manager = Config.Load(Config.Item(typeof(NoWindow), "<Enable>True</Enable>")))
            {
                object[] output;
                // The command needs the UI thread, but NoWindow has no control to invoke on, so
                // Invoke throws PlugInException.
                Assert.Throws<PlugInException>(() => manager.PlugIns[0].Commands[0].Invoke(new object[0], out output));
            }
        }
    }
}

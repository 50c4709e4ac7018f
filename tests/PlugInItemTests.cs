/*
 * Exercises plug-in items through managers loaded from inline XML configurations. The tests cover
 * enabling and disabling with constructor dependencies, the order of enable and disable events,
 * menu merging, per-instance saved settings, direct creation of classes, circular dependencies,
 * and disposal followed by saving and reloading. Most tests build their manager with Config.Load,
 * so every item starts from the settings string given here and is then found by type or by index.
 * A recording subclass of the menu merger logs menu calls, or fails them, so that tests can
 * compare exact call sequences.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Nokia.RD.PlugIn.Attributes;
using Xunit;

namespace Nokia.RD.PlugIn.Tests
{
    public class PlugInItemTests
    {
        /// <summary>
        /// Logs each menu add as "+" and each remove as "-", followed by the item's menu text, so
        /// tests can compare call order; setting Fail makes adds throw instead.
        /// </summary>
        class RecordingMenuMerger : PlugInMenuMerger
        {
            public List<string> Calls = new List<string>();
            public bool Fail;

            public RecordingMenuMerger(PlugInManager manager) : base(manager)
            {
            }

            public override void AddMenuItem(PlugInItem plugInItem)
            {
                // The throw comes before the Calls.Add, so a failed add leaves no record in Calls.
                if (Fail)
                {
                    throw new InvalidOperationException("menu is full");
                }
                Calls.Add("+" + plugInItem.MenuText);
            }

            public override void RemoveMenuItem(PlugInItem plugInItem)
            {
                Calls.Add("-" + plugInItem.MenuText);
            }
        }

        /// <summary>
        /// Viewer's constructor needs a Calculator and an XmlElement, so enabling viewer is
        /// expected to hand it the calculator instance already enabled here, plus its settings
        /// element named CustomSettings.
        /// </summary>
        [Fact]
        public void EnableResolvesDependenciesAndCountsReferences()
        {
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Calculator), "<Enable>False</Enable>"),
                Config.Item(typeof(Viewer), "<Enable>False</Enable>"), Config.Item(typeof(Starter), "<Enable>False</Enable>")))
            {
                List<string> events = new List<string>();
                manager.PlugInEnabled += delegate(PlugInManager sender, PlugInItem item) { events.Add("+" + item.Name); };
                manager.PlugInDisabled += delegate(PlugInManager sender, PlugInItem item) { events.Add("-" + item.Name); };
                PlugInItem calculator = manager.PlugIns.Find(typeof(Calculator));
                PlugInItem viewer = manager.PlugIns.Find(typeof(Viewer));

                calculator.Enable();
                viewer.Enable();
                Viewer instance = (Viewer)viewer.Instance;
                // Disabling viewer leaves calculator enabled, as the next asserts show. The
                // expected events put an item named XmlElement inside viewer's enable and disable
                // pairs, with calculator's own disable last.
                viewer.Disable(false);

                Assert.Same(calculator.Instance, instance.Calculator);
                Assert.Equal("CustomSettings", instance.Settings.Name);
                Assert.True(calculator.IsEnable);
                calculator.Disable(false);
                Assert.False(calculator.IsEnable);
                Assert.Equal(new[] { "+Calculator", "+XmlElement", "+Viewer", "-XmlElement", "-Viewer", "-Calculator" }, events);

                // Starter's attribute sets LaunchWhenEnabled, so Enable alone is expected to make
                // it Active.
                PlugInItem starter = manager.PlugIns.Find(typeof(Starter));
                starter.Enable();
                Assert.True(starter.Active);
            }
        }

        /// <summary>
        /// The Form registered through the three-argument PlugInItem constructor is expected to
        /// fill Hosted's Form parameter. The CustomSettings element "3" is expected to arrive
        /// wrapped in CustomPlugInSettings, readable through its Xml.
        /// </summary>
        [Fact]
        public void EnableResolvesHostObjectsAndCustomSettings()
        {
            using (Form host = new Form())
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Hosted), "<Enable>False</Enable><CustomSettings>3</CustomSettings>")))
            {
                manager.PlugIns.Add(new PlugInItem(manager, host, true));
                PlugInItem item = manager.PlugIns.Find(typeof(Hosted));
                item.Enable();

                Hosted hosted = (Hosted)item.Instance;
                Assert.Same(host, hosted.Host);
                Assert.Equal("3", hosted.Settings.Xml.InnerText);
            }
        }

        /// <summary>
        /// Dialog's attribute sets MenuVisible to false, so only Calculator's "Calculate" text
        /// should reach the merger. Once the merger is disposed, re-enabling calculator adds
        /// nothing more, which leaves one add and one remove.
        /// </summary>
        [Fact]
        public void MenuMergerIsCalledForMenuVisibleItems()
        {
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Calculator), "<Enable>False</Enable>"),
                Config.Item(typeof(Dialog), "<Enable>False</Enable>")))
            {
                RecordingMenuMerger merger = new RecordingMenuMerger(manager);
                PlugInItem calculator = manager.PlugIns.Find(typeof(Calculator));
                calculator.Enable();
                manager.PlugIns.Find(typeof(Dialog)).Enable();
                calculator.Disable(false);
                merger.Dispose();
                calculator.Enable();

                Assert.Equal(new[] { "+Calculate", "-Calculate" }, merger.Calls);
            }
        }

        /// <summary>
        /// With Fail set, the merger's exception is expected to come back wrapped in
        /// PlugInException, and the item is expected to stay disabled.
        /// </summary>
        [Fact]
        public void MenuMergerFailureIsPlugInException()
        {
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Calculator), "<Enable>False</Enable>")))
            {
                RecordingMenuMerger merger = new RecordingMenuMerger(manager);
                merger.Fail = true;
                PlugInItem calculator = manager.PlugIns[0];

                PlugInException exception = Assert.Throws<PlugInException>(() => calculator.Enable());
                Assert.IsType<InvalidOperationException>(exception.InnerException);
                Assert.False(calculator.IsEnable);
            }
        }

        /// <summary>
        /// Each CreateInstance call is expected to take the next saved Instance element in order,
        /// so first gets "one" and second gets "two". The first instance's saved ModelessDialog
        /// style overrides Editor's attribute style View. PlugInCreated fires once per instance, in
        /// creation order.
        /// </summary>
        [Fact]
        public void CreateInstanceUsesTheSavedSettingsOfEachInstance()
        {
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Editor), "<Enable>True</Enable><Instances>"
                + "<Instance><CustomSettings>one</CustomSettings><VisualStyle>ModelessDialog</VisualStyle></Instance>"
                + "<Instance><CustomSettings>two</CustomSettings></Instance></Instances>")))
            {
                List<object> created = new List<object>();
                manager.PlugInCreated += delegate(PlugInManager sender, PlugInItem item, object instance) { created.Add(instance); };
                PlugInItem editor = manager.PlugIns[0];

                Editor first = (Editor)editor.CreateInstance();
                Editor second = (Editor)editor.CreateInstance();

                Assert.Equal("one", first.Settings.InnerText);
                Assert.Equal("two", second.Settings.InnerText);
                Assert.Equal(PlugInVisualStyle.ModelessDialog, editor.FindInstanceData(first).VisualStyle);
                Assert.Equal(new object[] { first, second }, created);
                Assert.Equal(created, editor.Instances);
            }
        }

        /// <summary>
        /// Classes are built from a Type or from an assembly file and class name, and the manager's
        /// item list is expected to stay empty.
        /// </summary>
        [Fact]
        public void CreateInstanceOfBuildsClassesByTypeAndByName()
        {
            using (PlugInManager manager = new PlugInManager())
            {
                Assert.IsType<Starter>(manager.CreateInstanceOf(typeof(Starter)));
                Assert.IsType<Calculator>(manager.CreateInstanceOf("Nokia.RD.PlugIn.Tests.dll", "Nokia.RD.PlugIn.Tests.Calculator"));
                Assert.Empty(manager.PlugIns);
            }
        }

        /// <summary>
        /// CircleA needs a CircleB and CircleB needs a CircleA, so resolving the first instance is
        /// expected to fail, with CircularDependencyException as the innermost exception.
        /// </summary>
        [Fact]
        public void CircularDependencyIsPlugInException()
        {
            using (PlugInManager manager = Config.Load(Config.Item(typeof(CircleA), "<Enable>False</Enable>"),
                Config.Item(typeof(CircleB), "<Enable>True</Enable>")))
            {
                PlugInException exception = Assert.Throws<PlugInException>(() => manager.PlugIns[0].Instance);
                Assert.IsType<CircularDependencyException>(exception.GetBaseException());
            }
        }

        [Fact]
        public void DisposeDisposesInstancesOnceAndKeepsTheirSettings()
        {
            // Disposed is static and shared by every Calculator, so it is reset before counting.
            Calculator.Disposed = 0;
            // The file starts as an empty "Test" configuration that SaveConfiguration later writes
            // to.
            string file = Config.TempFile(Config.Document("Test"));
            // There is no using block here, because the test disposes the manager explicitly and
            // still saves from it afterwards.
            PlugInManager manager = Config.Load(Config.Item(typeof(Calculator), "<Enable>True</Enable>"),
                Config.Item(typeof(Editor), "<Enable>True</Enable>"));
            PlugInItem calculator = manager.PlugIns.Find(typeof(Calculator));
            calculator.Active = true;
            Assert.NotNull(calculator.Instance);
            ((Editor)manager.PlugIns.Find(typeof(Editor)).CreateInstance()).Settings.InnerText = "kept";

            // DisposePlugIns followed by Dispose is expected to dispose the calculator exactly
            // once and to deactivate it. Saving afterwards is still expected to keep the
            // auto-start state and the editor's "kept" settings for the reloaded manager.
            manager.DisposePlugIns();
            manager.Dispose();
            manager.SaveConfiguration(file, "Test");

            Assert.Equal(1, Calculator.Disposed);
            Assert.False(calculator.Active);
            using (PlugInManager restarted = new PlugInManager())
            {
                string warning;
                restarted.LoadConfiguration(file, "Test", out warning);
                Assert.True(restarted.PlugIns.Find(typeof(Calculator)).ShouldAutoStart);
                Assert.Equal("kept", ((Editor)restarted.PlugIns.Find(typeof(Editor)).CreateInstance()).Settings.InnerText);
            }
        }
    }
}

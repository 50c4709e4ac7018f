/*
 * Tests of loading, merging, saving and scanning plug-in configurations, built through the Config
 * helpers. Loading reports entries that cannot be loaded in the warning text instead of failing.
 * It also enables plug-ins that enabled ones depend on and starts those marked AutoStart. Saving
 * rewrites only the named configuration in a shared file. Scanning a folder lists plug-in classes
 * from its assemblies and records load failures in ScanError and ScanErrorInfo.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;
using Nokia.RD.PlugIn.Attributes;
using Xunit;

namespace Nokia.RD.PlugIn.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void LoadConfigurationFromFileAppliesSettingsAndEnablesDependencies()
        {
            // The file mixes an entry whose class does not exist, a disabled Calculator with menu
            // settings, and an enabled, auto-started Viewer.
            string file = Config.TempFile(Config.Document("Test",
                "<PlugInItem Assembly='Nokia.RD.PlugIn.Tests.dll' Class='Nokia.RD.PlugIn.Tests.Missing' Name='Lost'><Enable>True</Enable></PlugInItem>",
                Config.Item(typeof(Calculator), "<Enable>False</Enable><MenuPath>Tools</MenuPath><MenuGroup>Maths</MenuGroup><Visibility>Enabled</Visibility>"),
                Config.Item(typeof(Viewer), "<Enable>True</Enable><AutoStart>True</AutoStart><VisualStyle>None</VisualStyle>")));
            using (PlugInManager manager = new PlugInManager())
            {
                string warning;
                manager.LoadConfiguration(file, "Test", out warning);

                // The bad entry becomes one warning line naming its Name, file and class, and is
                // left out of PlugIns, hence a count of 2.
                Assert.Equal("Cannot load the following plug-ins:\nLost from file Nokia.RD.PlugIn.Tests.dll. Class : Nokia.RD.PlugIn.Tests.Missing", warning);
                Assert.Equal(2, manager.PlugIns.Count);
                PlugInItem calculator = manager.PlugIns.Find(typeof(Calculator));
                Assert.Equal("Tools", calculator.MenuPath);
                Assert.Equal("Maths", calculator.MenuGroup);
                Assert.Equal(PlugInVisibility.Enabled, calculator.Visibility);
                // Calculator is saved as disabled yet ends up enabled and not a root, switched on
                // only because the enabled Viewer needs it.
                Assert.True(calculator.IsEnable);
                Assert.False(calculator.IsRoot);
                PlugInItem viewer = manager.PlugIns.Find(typeof(Viewer));
                Assert.True(viewer.IsRoot);
                // AutoStart True activates Viewer during loading, and the configured VisualStyle
                // is applied to the item.
                Assert.True(viewer.Active);
                Assert.Equal(PlugInVisualStyle.None, viewer.VisualStyle);
            }
        }

        [Fact]
        public void LoadConfigurationOfMissingFileThrowsArgumentException()
        {
            string warning;
            // A missing file surfaces as ArgumentException, not as a warning.
            Assert.Throws<ArgumentException>(() => new PlugInManager().LoadConfiguration("no such file.xml", "Test", out warning));
        }

        [Fact]
        public void HostApplicationPlugInsJoinTheLoadedConfiguration()
        {
            using (PlugInManager manager = new PlugInManager())
            {
                // The host configuration is set before loading, so its Starter entry, kept under
                // its own name System, joins the loaded Test configuration.
                manager.HostApplicationPlugInConfiguration = new XmlTextReader(new StringReader(
                    Config.Document("System", Config.Item(typeof(Starter), "<Enable>True</Enable>"))));
                string warning;
                manager.LoadConfiguration(Config.Reader(Config.Item(typeof(Calculator), "<Enable>True</Enable>")), "Test", out warning);

                // An empty warning, not null, means every entry loaded.
                Assert.Equal(string.Empty, warning);
                Assert.True(manager.PlugIns.Find(typeof(Calculator)).IsEnable);
                // Starter comes from the host configuration, not the loaded one, yet is active
                // after loading.
                Assert.True(manager.PlugIns.Find(typeof(Starter)).Active);
            }
        }

        [Fact]
        public void AppendConfigurationKeepsSettingsOfConfiguredItems()
        {
            // Calculator is configured first with the group Primary, so the appended entry for it
            // meets an existing item.
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Calculator), "<Enable>True</Enable><MenuGroup>Primary</MenuGroup>")))
            {
                string warning;
                manager.AppendConfiguration(Config.Reader(
                    Config.Item(typeof(Calculator), "<Enable>True</Enable><MenuGroup>System</MenuGroup>"),
                    Config.Item(typeof(Starter), "<Enable>True</Enable><MenuGroup>System</MenuGroup>")), "Test", out warning);

                // The already configured Calculator keeps Primary; only Starter, new to the
                // manager, takes the appended System group.
                Assert.Equal("Primary", manager.PlugIns.Find(typeof(Calculator)).MenuGroup);
                Assert.Equal("System", manager.PlugIns.Find(typeof(Starter)).MenuGroup);
            }
        }

        [Fact]
        public void SaveConfigurationReplacesOnlyItsConfiguration()
        {
            // Two configurations share the file, and only the one named Test may change.
            string file = Config.TempFile("<Settings><PlugIns><Configuration Name='Other'><Kept/></Configuration>"
                + "<Configuration Name='Test'><Old/></Configuration></PlugIns></Settings>");
            using (PlugInManager manager = Config.Load(Config.Item(typeof(Calculator), "<Enable>True</Enable><AutoStart>True</AutoStart><VisualStyle>None</VisualStyle>")))
            {
                // AutoStart created the instance during loading, so a running plug-in is saved.
                Assert.NotNull(manager.PlugIns[0].Instance);
                manager.SaveConfiguration(file, "Test");
            }

            XmlDocument saved = new XmlDocument();
            saved.Load(file);
            Assert.NotNull(saved.SelectSingleNode("//Configuration[@Name='Other']/Kept"));
            // Old disappears because the whole Test configuration is rewritten, while Other and
            // its Kept child survive.
            Assert.Null(saved.SelectSingleNode("//Old"));
            // The rewritten configuration carries Version 2 and holds the Calculator item.
            XmlNode item = saved.SelectSingleNode("//Configuration[@Name='Test' and @Version='2']/PlugInItem");
            Assert.Equal("Nokia.RD.PlugIn.Tests.Calculator", item.Attributes["Class"].Value);
            Assert.Equal("True", item.SelectSingleNode("Enable").InnerText);
            // AutoStart and VisualStyle are written back as they were loaded.
            Assert.Equal("True", item.SelectSingleNode("AutoStart").InnerText);
            Assert.Equal("None", item.SelectSingleNode("VisualStyle").InnerText);
        }

        [Fact]
        public void ScanFindsPlugInClassesAndSkipsOtherFiles()
        {
            // A new folder named by a GUID keeps unrelated files out of the scan.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.Copy(typeof(Calculator).Assembly.Location, Path.Combine(folder, "PlugIns.dll"));
            // A .dll file that is no assembly must be skipped without setting ScanError, as the
            // assertion below expects.
            File.WriteAllText(Path.Combine(folder, "readme.dll"), "not an assembly");
            using (PlugInManager manager = new PlugInManager())
            {
                manager.PlugInScanPath = folder;
                manager.Scan();

                Assert.False(manager.ScanError);
                PlugInItem item = manager.PlugIns.Find(typeof(Calculator));
                // Scan builds a configuration entry for each class found, with its Name and full
                // class name as attributes.
                Assert.Equal("Calculator", item.ConfigurationXml.Attributes["Name"].Value);
                Assert.Equal("Nokia.RD.PlugIn.Tests.Calculator", item.ConfigurationXml.Attributes["Class"].Value);
            }
        }

        [Fact]
        public void ScanOfBrokenAssemblySetsScanError()
        {
            // A type carrying two PlugIn attributes, which the compiler would refuse.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // AssemblyBuilderAccess.Save lets the built assembly be written into the scan folder
            // as Broken.dll.
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Broken"), AssemblyBuilderAccess.Save, folder);
            TypeBuilder type = assembly.DefineDynamicModule("Broken", "Broken.dll").DefineType("Twice", TypeAttributes.Public);
            CustomAttributeBuilder attribute = new CustomAttributeBuilder(typeof(PlugInAttribute).GetConstructor(Type.EmptyTypes), new object[0]);
            type.SetCustomAttribute(attribute);
            type.SetCustomAttribute(attribute);
            type.CreateType();
            assembly.Save("Broken.dll");
            using (PlugInManager manager = new PlugInManager())
            {
                manager.PlugInScanPath = folder;
                manager.Scan();

                // The scan goes on past the broken file but flags it, names it in ScanErrorInfo
                // and adds no plug-in.
                Assert.True(manager.ScanError);
                Assert.Contains("Broken.dll", manager.ScanErrorInfo);
                Assert.Empty(manager.PlugIns);
            }
        }
    }
}

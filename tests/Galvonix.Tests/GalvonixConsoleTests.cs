/*
 * Tests the Galvonix console in two ways. Some tests start GalvonixConsole.exe under mono from a
 * copy of its build output with a registry folder of its own, then watch its log file and exit
 * code. Others build an IntegrationContainer inside the test process, start its integrations
 * through a private method by reflection, and drive the tray menu and the forms it opens.
 * ConsoleConfig and Integration write the configuration XML. Field reads private fields by name,
 * so the assertions see the tray menu and the integration list as the console holds them.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using ZenlaDex.Galvonix.GalvonixConsole;
using ZenlaDex.Galvonix.GalvonixFramework;

namespace ZenlaDex.Galvonix.Tests
{
    /// <summary>
    /// GalvonixConsole.exe on GalvonixFramework.dll.
    /// </summary>
    public class GalvonixConsoleTests
    {
        private const string ConsolePart = "ZenlaDex.Galvonix.GalvonixConsole";

        /// <summary>
        /// log4net writes every message at DEBUG and above to GalvonixConsole.log, a relative file
        /// name that ends up in the console's folder, where Log reads it.
        /// </summary>
        private static string ConsoleConfig(string integrations)
        {
            return "<Configuration><log4net><appender name=\"LogFile\" type=\"log4net.Appender.FileAppender\">" +
                "<file value=\"GalvonixConsole.log\" /><layout type=\"log4net.Layout.SimpleLayout\" /></appender>" +
                "<root><level value=\"DEBUG\" /><appender-ref ref=\"LogFile\" /></root></log4net>" +
                "<Integrations>" + integrations + "</Integrations></Configuration>";
        }

        /// <summary>
        /// Values go into the attributes unescaped, so they must hold no quotes, ampersands or
        /// angle brackets.
        /// </summary>
        private static string Integration(string type, string id, string name, string version, string config)
        {
            return "<Integration type=\"" + type + "\" id=\"" + id + "\" name=\"" + name + "\" version=\"" + version +
                "\" config=\"" + config + "\" />";
        }

        private static T Field<T>(object owner, string name)
        {
            // A wrong field name makes GetField return null, and the call then throws
            // NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static Menu.MenuItemCollection TrayMenu(IntegrationContainer console)
        {
            return Field<NotifyIcon>(Field<SysTrayView>(console, "m_SysTrayView"), "m_NotifyIcon").ContextMenu.MenuItems;
        }

        private static void Click(IntegrationContainer console, string item)
        {
            // Single throws unless exactly one entry has this text, so a renamed or duplicated
            // menu entry fails the test here.
            TrayMenu(console).Cast<MenuItem>().Single(m => m.Text == item).PerformClick();
        }

        /// <summary>A console in this test process, on a GalvonixConsole.xml beside it, its integrations started.</summary>
        private static IntegrationContainer StartedConsole()
        {
            // The in-process console reads its configuration from the test assembly's folder.
            // Types GII+GALVONIX, GALVONIX and GII give Alpha, Beta and Gamma, which the tray test
            // expects shown as loaded, not loaded and loaded.
            File.WriteAllText(Path.Combine(TestHost.OutputDir, "GalvonixConsole.xml"), ConsoleConfig(
                Integration("GII+GALVONIX", "A", "Alpha", "1.1", "ExampleIntegration.xml") +
                Integration("GALVONIX", "B", "Beta", "2.2", "ExampleIntegration.xml") +
                Integration("GII", "C", "Gamma", "3.3", "ExampleIntegration.xml")));
            IntegrationContainer console = new IntegrationContainer();
            // Invoked by reflection because the method is not public. The console comes back with
            // its integrations already started.
            typeof(IntegrationContainer).GetMethod("StartFrameWorkAndIntegrations", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(console, null);
            return console;
        }

        private static T OpenForm<T>() where T : Form
        {
            // Last picks the most recently opened form of the type, which is the one the click
            // just opened, even if one opened earlier is still around.
            return Application.OpenForms.OfType<T>().Last();
        }

        /// <summary>A console in a folder of its own, with its shipped GalvonixConsole.xml and example integration.</summary>
        private static string ConsoleCopy()
        {
            string dir = TestHost.CopyOfPart(ConsolePart);
            // Two folders above the build output is the part's project folder, where these files
            // live. CopyOfPart copies only .exe, .dll, .config and .so files, so the XML files are
            // added here.
            string shipped = Path.GetDirectoryName(Path.GetDirectoryName(TestHost.PartOutput(ConsolePart)));
            foreach (string file in new[] { "GalvonixConsole.xml", "ExampleIntegration.xml" })
            {
                File.Copy(Path.Combine(shipped, file), Path.Combine(dir, file));
            }
            return dir;
        }

        private static string Log(string dir)
        {
            string log = Path.Combine(dir, "GalvonixConsole.log");
            if (!File.Exists(log))
            {
                return "";
            }
            // The running console may still hold the log open for writing, so it is shared for
            // ReadWrite. A missing log reads as empty, so polling can start before the console
            // creates it.
            using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void Start_MergesGIIPluginsAndLoadsEachIntegration()
        {
            // A plug-ins folder as HKCR\ZenlaDex\shell\open\command points to it, with one GII plug-in.
            string client = TestHost.NewDir("client");
            Directory.CreateDirectory(Path.Combine(client, "IMPAX Client Plugins", "GII_Test"));
            // The registry command names client/IMPAX Client/AppStart.exe, and the test expects
            // the console to find this plug-in in the IMPAX Client Plugins folder beside it.
            File.WriteAllText(Path.Combine(client, "IMPAX Client Plugins", "GII_Test", "GII_Test.xml"),
                "<PLUGIN id=\"GII_Test\" name=\"Test plug-in\" version=\"4.0\"><GALVONIX /></PLUGIN>");
            string registry = TestHost.RegistryFolder("ClassesRoot", "ZenlaDex\\shell\\open\\command",
                "<value name=\"\" type=\"string\">\"" + client + "/IMPAX Client/AppStart.exe\"</value>");
            string dir = ConsoleCopy();
            string config = Path.Combine(dir, "GalvonixConsole.xml");
            // GII_Gone's config file does not exist. After the run, the saved configuration must
            // list the found GII_Test instead, followed by Example.
            File.WriteAllText(config, ConsoleConfig(Integration("GII", "GII_Gone", "Gone", "1.0", "/nowhere/GII_Gone.xml") +
                Integration("GII+GALVONIX", "Example", "Example", "1.0.0", "ExampleIntegration.xml")));

            using (Process console = TestHost.StartMono(Path.Combine(dir, "GalvonixConsole.exe"), "", registry))
            {
                try
                {
                    // The trailing newline from SimpleLayout makes the match end at the name
                    // Example.
                    TestHost.WaitFor(() => Log(dir).Contains("Loaded integration for Example\n"), 60, "the integrations to load");
                    Assert.Contains("Loaded integration for Test plug-in", Log(dir));
                }
                finally
                {
                    // The console does not end by itself, so it is killed before the saved
                    // configuration is read.
                    console.Kill();
                }
            }
            XmlDocument saved = new XmlDocument();
            saved.Load(config);
            Assert.Equal(new[] { "GII_Test", "Example" },
                saved.SelectNodes("/Configuration/Integrations/Integration/@id").Cast<XmlNode>().Select(n => n.Value).ToArray());
        }

        [Fact]
        public void Start_CommandOutsideAClientFolder_LoadsWithoutPlugins()
        {
            // A command path with no client folder around it. The console must keep running and
            // load Example without plug-ins.
            string registry = TestHost.RegistryFolder("ClassesRoot", "ZenlaDex\\shell\\open\\command",
                "<value name=\"\" type=\"string\">/opt/viewer/AppStart.exe</value>");
            string dir = ConsoleCopy();
            using (Process console = TestHost.StartMono(Path.Combine(dir, "GalvonixConsole.exe"), "", registry))
            {
                try
                {
                    // The wait also ends if the console exits, so an early exit fails at the
                    // assertion below instead of after the full 60 seconds.
                    TestHost.WaitFor(() => console.HasExited || Log(dir).Contains("Loaded integration for Example"), 60, "the console to start");
                    Assert.False(console.HasExited, "the console ended at its start");
                }
                finally
                {
                    if (!console.HasExited)
                    {
                        console.Kill();
                    }
                }
            }
        }

        [Fact]
        public void Start_MissingOrNonXmlConfigurationEndsWithItsExitCode()
        {
            string dir = ConsoleCopy();
            string exe = Path.Combine(dir, "GalvonixConsole.exe");
            string registry = TestHost.NewDir("registry");
            File.Delete(Path.Combine(dir, "GalvonixConsole.xml"));
            // Exit code 254 is expected for a missing configuration and 253 for one that is not
            // XML. Both runs use the same empty registry folder.
            Assert.Equal(254, TestHost.RunMono(exe, "", registry));
            File.WriteAllText(Path.Combine(dir, "GalvonixConsole.xml"), "this is not XML");
            Assert.Equal(253, TestHost.RunMono(exe, "", registry));
        }

        [Fact]
        public void Tray_ShowsWhichIntegrationTypesLoaded()
        {
            using (IntegrationContainer console = StartedConsole())
            {
                // The integration entries keep the configuration's order, and a separator comes
                // before About, Configure and Exit.
                Assert.Equal(new[] { "Alpha (loaded)", "Beta (not loaded)", "Gamma (loaded)", "-", "About", "Configure", "Exit" },
                    TrayMenu(console).Cast<MenuItem>().Select(m => m.Text).ToArray());
            }
        }

        [Fact]
        public void About_ShowsEachIntegrationWithItsVersion()
        {
            using (IntegrationContainer console = StartedConsole())
            {
                Click(console, "About");
                AboutForm about = OpenForm<AboutForm>();
                ListView list = (ListView)about.Controls["listIntegrations"];
                Assert.Equal(new[] { "Alpha 1.1", "Beta 2.2", "Gamma 3.3" },
                    list.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + " " + i.SubItems[1].Text).ToArray());
                // The console label must end with the version of the assembly that holds
                // IntegrationContainer.
                Assert.EndsWith(" " + typeof(IntegrationContainer).Assembly.GetName().Version, about.Controls["labelConsole"].Text);
                about.Close();
            }
        }

        [Fact]
        public void Configure_SavesTheChangedConfiguration()
        {
            using (IntegrationContainer console = StartedConsole())
            {
                Click(console, "Configure");
                ConfigureForm configure = OpenForm<ConfigureForm>();
                TextBox text = (TextBox)configure.Controls["textConfig"];
                Assert.Contains("name=\"Beta\"", text.Text);
                text.Text = text.Text.Replace("name=\"Beta\"", "name=\"Delta\"");
                ((Button)configure.Controls["buttonSave"]).PerformClick();
                configure.Close();
                Assert.Contains("name=\"Delta\"", File.ReadAllText(Path.Combine(TestHost.OutputDir, "GalvonixConsole.xml")));
            }
        }

        [Fact]
        public void Exit_UnloadsEveryIntegration()
        {
            using (IntegrationContainer console = StartedConsole())
            {
                Click(console, "Exit");
                // After Exit, each integration in the private list must report a null Name.
                Assert.All(Field<ArrayList>(console, "m_Integrations").Cast<IIntegration>(), i => Assert.Null(i.Name));
            }
        }

        [Fact]
        public void ExitArgument_EndsTheRunningConsoleAndItself()
        {
            // The consoles run on a copy of the runtime named after the console, as the README's start does.
            string dir = ConsoleCopy();
            string launcher = Path.Combine(dir, "GalvonixConsole");
            // /proc/self/exe is the runtime running these tests. Copied under the console's name
            // and made executable, it runs each console as a process named GalvonixConsole instead
            // of mono.
            File.Copy("/proc/self/exe", launcher);
            Process.Start("chmod", "+x \"" + launcher + "\"").WaitForExit();
            string registry = TestHost.NewDir("registry");
            // Every start shares one folder and one registry folder, so each instance sees the
            // same configuration and log.
            Func<string, Process> start = args => TestHost.Start(launcher, "GalvonixConsole.exe " + args, dir, registry);

            using (Process running = start(""))
            {
                try
                {
                    TestHost.WaitFor(() => Log(dir).Contains("Loaded integration for Example"), 60, "the console to start");
                    using (Process second = start(""))
                    {
                        Assert.True(second.WaitForExit(60000));
                        // A second plain start while a console runs must end by itself with exit
                        // code 255.
                        Assert.Equal(255, second.ExitCode);
                    }
                    using (Process exit = start("-exit"))
                    {
                        Assert.True(exit.WaitForExit(60000));
                        // Starting with -exit must end with exit code 250, and the running console
                        // must then end within 10 seconds.
                        Assert.Equal(250, exit.ExitCode);
                    }
                    Assert.True(running.WaitForExit(10000));
                }
                finally
                {
                    if (!running.HasExited)
                    {
                        running.Kill();
                    }
                }
            }
        }
    }
}

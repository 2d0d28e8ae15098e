using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Configuration;
using System.Xml;
using System.Xml.XPath;
using Xunit;
using ZenlaDex.Galvonix.AutoUpdate.ActionInterfaces;
using ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication;
using ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference;
using ZenlaDex.Galvonix.Stubs;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenlaDex.Galvonix.Tests
{
    /// <summary>
    /// AutoUpdateApplication.exe with its plug-in Actions.dll.
    /// </summary>
    public class AutoUpdateApplicationTests
    {
        private const string AppPart = "ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication";
        /// <summary>
        /// This is the machine name as Dns reports it; the filter, unknown-cmd and report tests
        /// match transactions and reported clients against it.
        /// </summary>
        private static readonly string Host = Dns.GetHostName();

        private static string Cmds(string version, string install, params string[] transactions)
        {
            return "<updatecmds><version>" + version + "</version><flag install=\"" + install + "\" /><updates>" +
                string.Concat(transactions) + "</updates></updatecmds>";
        }

        private static string Transaction(string filter, params string[] actions)
        {
            return "<transaction><machinefilter>" + filter + "</machinefilter>" + string.Concat(actions) + "</transaction>";
        }

        /// <summary>
        /// Every action built here starts with pending="true", so a run that completes it shows up
        /// in Pending as "false"; actions meant as already done are written out by hand.
        /// </summary>
        private static string Action(string attributes)
        {
            return "<action " + attributes + " pending=\"true\" />";
        }

        /// <summary>
        /// Returns the pending attribute of every action element in document order across all
        /// transactions, with an empty string for an action that lacks it.
        /// </summary>
        private static string[] Pending(string cmdsFile)
        {
            XmlDocument document = new XmlDocument();
            document.Load(cmdsFile);
            return document.SelectNodes("//action").Cast<XmlElement>().Select(a => a.GetAttribute("pending")).ToArray();
        }

        /// <summary>
        /// Parses one action element and lets UpdateAction pick its IActionCmd, so a single action
        /// can be executed without starting the application.
        /// </summary>
        private static IActionCmd Create(string actionXml)
        {
            XPathNavigator node = new XPathDocument(new StringReader(actionXml)).CreateNavigator().SelectSingleNode("/action");
            return new UpdateAction(node).GetActionCmd();
        }

        /// <summary>The application in a folder of its own, its registry pointing at a stand-in server's folder.</summary>
        private sealed class AppRun : IDisposable
        {
            internal readonly string App = TestHost.CopyOfPart(AppPart);
            internal readonly string Served = TestHost.NewDir("served");
            internal readonly string Registry;
            private readonly UpdateServer m_Server;

            /// <summary>
            /// One port is picked and used both by the server and in UpdateUri, so the application
            /// fetches UpdateCmds.xml and files beside it from the Served folder.
            /// </summary>
            internal AppRun()
            {
                int port = TestHost.FreePort();
                m_Server = new UpdateServer(Served, port);
                m_Server.Start();
                Registry = TestHost.RegistryFolder("LocalMachine", TestHost.ClientKey,
                    "<value name=\"UpdateUri\" type=\"string\">http://localhost:" + port + "/UpdateCmds.xml</value>");
            }

            internal string Local
            {
                get { return Path.Combine(App, "LocalUpdateCmds.xml"); }
            }

            /// <summary>
            /// Runs the copied executable under Mono with no arguments, against this run's registry
            /// folder, and returns the process exit code.
            /// </summary>
            internal int Run()
            {
                return TestHost.RunMono(Path.Combine(App, "AutoUpdateApplication.exe"), "", Registry);
            }

            /// <summary>
            /// Only the server is closed here; the copied application and the folders stay on disk.
            /// </summary>
            public void Dispose()
            {
                m_Server.Dispose();
            }
        }

        [Fact]
        public void NewRemoteCommandFile_IsSavedAsLocalCopyAndRestartAsked()
        {
            // A released remote file with actions, and no local copy yet, is saved as
            // LocalUpdateCmds.xml with its action still pending. The run then asks for a restart
            // instead of executing the action. The expected 255 is the -1 exit code seen as an
            // 8-bit process status.
            using (AppRun run = new AppRun())
            {
                File.WriteAllText(Path.Combine(run.Served, "UpdateCmds.xml"),
                    Cmds("2.0.0.1", "true", Transaction("*", Action("cmd=\"run\" src=\"/bin/true\""))));

                // RequestRestart cannot open the service's event under Mono and ends the run with -1.
                Assert.Equal(255, run.Run());
                Assert.Contains("<version>2.0.0.1</version>", File.ReadAllText(run.Local));
                Assert.Equal(new[] { "true" }, Pending(run.Local));
            }
        }

        [Fact]
        public void RemoteNotReleasedOrOfTheSameVersion_IsNotCopied()
        {
            using (AppRun run = new AppRun())
            {
                string remote = Path.Combine(run.Served, "UpdateCmds.xml");
                File.WriteAllText(remote, Cmds("2.0.0.1", "false"));
                Assert.Equal(0, run.Run());
                Assert.False(File.Exists(run.Local));

                string done = Cmds("2.0.0.1", "true", Transaction("*", "<action cmd=\"run\" src=\"/bin/false\" pending=\"false\" />"));
                File.WriteAllText(run.Local, done);
                File.WriteAllText(remote, Cmds("2.0.0.1", "true", Transaction("*", Action("cmd=\"run\" src=\"/bin/true\""))));
                Assert.Equal(0, run.Run());
                Assert.Equal(new[] { "false" }, Pending(run.Local));
            }
        }

        [Fact]
        public void LocalCommandFile_RunsPendingActionsInOrderUntilOneFails()
        {
            using (AppRun run = new AppRun())
            {
                // A newer Actions.dll beside UpdateCmds.xml replaces the application's own.
                byte[] newerActions = File.ReadAllBytes(Path.Combine(run.App, "Actions.dll")).Concat(new byte[16]).ToArray();
                // The served copy differs from the application's own by 16 trailing zero bytes, so
                // the last assertion shows whether the file was replaced.
                File.WriteAllBytes(Path.Combine(run.Served, "Actions.dll"), newerActions);
                File.WriteAllText(run.Local, Cmds("1.0.0.0", "true",
                    Transaction("*", Action("cmd=\"run\" src=\"/bin/true\""), Action("cmd=\"run\" src=\"/bin/false\""),
                        Action("cmd=\"run\" src=\"/bin/true\""))));

                // The first /bin/true succeeds and is marked done. /bin/false fails and stops the
                // transaction, so it and the third action stay pending, giving false, true, true.
                // The run still exits with 0.
                Assert.Equal(0, run.Run());
                Assert.Equal(new[] { "false", "true", "true" }, Pending(run.Local));
                Assert.Equal(newerActions, File.ReadAllBytes(Path.Combine(run.App, "Actions.dll")));
            }
        }

        [Fact]
        public void FlagOtherThanTrue_DeletesLocalFileAndKeepsActionsDll()
        {
            using (AppRun run = new AppRun())
            {
                byte[] actions = File.ReadAllBytes(Path.Combine(run.App, "Actions.dll"));
                File.WriteAllText(run.Local, Cmds("1.0.0.0", "no", Transaction("*", Action("cmd=\"run\" src=\"/bin/true\""))));

                // The flag "no" counts as not released: the local copy is deleted without running
                // its action, and Actions.dll is left byte for byte as it was.
                Assert.Equal(0, run.Run());
                Assert.False(File.Exists(run.Local));
                Assert.Equal(actions, File.ReadAllBytes(Path.Combine(run.App, "Actions.dll")));

                // A command file without a flag is not released either.
                File.WriteAllText(run.Local, Cmds("1.0.0.0", "true").Replace("<flag install=\"true\" />", ""));
                Assert.Equal(0, run.Run());
                Assert.False(File.Exists(run.Local));
            }
        }

        [Fact]
        public void RegistryPathsWithoutTheExpectedNames_RunLocalActionsWithTheOwnActionsDll()
        {
            using (AppRun run = new AppRun())
            {
                File.WriteAllText(run.Local, Cmds("1.0.0.0", "true", Transaction("*", Action("cmd=\"run\" src=\"/bin/true\""))));
                // An empty UpdateUri, and a client command outside an "IMPAX Client" folder.
                string registry = TestHost.RegistryFolder("LocalMachine", TestHost.ClientKey, "<value name=\"UpdateUri\" type=\"string\"></value>");
                // The key zenladex\shell\open\command under ClassesRoot is laid out as nested
                // directories beside LocalMachine. Its value with the empty name, the key's
                // default value, holds the client command.
                string command = Path.Combine(registry, "ClassesRoot", "zenladex", "shell", "open", "command");
                Directory.CreateDirectory(command);
                File.WriteAllText(Path.Combine(command, "values.xml"), "<values><value name=\"\" type=\"string\">/opt/viewer/AppStart.exe</value></values>");

                // This run uses its own registry folder instead of run.Registry, so the server
                // that AppRun started is never asked. The action from the local copy still runs,
                // with the application's own Actions.dll.
                Assert.Equal(0, TestHost.RunMono(Path.Combine(run.App, "AutoUpdateApplication.exe"), "", registry));
                Assert.Equal(new[] { "false" }, Pending(run.Local));
            }
        }

        [Fact]
        public void UnknownCmd_EndsItsTransactionOnly()
        {
            using (AppRun run = new AppRun())
            {
                File.WriteAllText(run.Local, Cmds("1.0.0.0", "true",
                    Transaction("*", Action("cmd=\"frobnicate\""), Action("cmd=\"run\" src=\"/bin/true\"")),
                    Transaction(Host, Action("cmd=\"run\" src=\"/bin/true\""))));

                // The unknown cmd frobnicate ends the first transaction, so it and the run after
                // it stay pending. The second transaction, filtered to this host, still runs,
                // giving true, true, false.
                Assert.Equal(0, run.Run());
                Assert.Equal(new[] { "true", "true", "false" }, Pending(run.Local));
            }
        }

        /// <summary>
        /// {0} is replaced by this host's name and {1} by its first letter, e.g. "zzq1,{1}*"
        /// matches names starting with that letter. The cases use commas to list names, * as a
        /// wildcard, ^ to negate the entry it precedes and brackets to group entries. "{0}x" shows
        /// that a name must match whole.
        /// </summary>
        [Theory]
        [InlineData("*", true)]
        [InlineData("zzq1,{0}", true)]
        [InlineData("zzq1", false)]
        [InlineData("zzq1,^{0}", false)]
        [InlineData("zzq*", false)]
        [InlineData("zzq1,{1}*", true)]
        [InlineData("zzq1,^{1}*", false)]
        [InlineData("{0}x", false)]
        [InlineData("zzq1,[zzq2,{0}]", true)]
        [InlineData("zzq1,^[zzq2,{0}]", false)]
        public void MachineFilter_DecidesWhetherTransactionRunsHere(string filter, bool runsHere)
        {
            // The first transaction names another machine; the second is decided by its own filter.
            string xml = Cmds("1.0.0.0", "true", Transaction("zzq9"), Transaction(string.Format(filter, Host, Host.Substring(0, 1))));
            // Clone gives each UpdateTransaction a navigator of its own fixed at its transaction,
            // since the iterator's Current moves on with the next MoveNext.
            XPathNodeIterator transactions = new XPathDocument(new StringReader(xml)).CreateNavigator().Select("//transaction");
            transactions.MoveNext();
            Assert.False(new UpdateTransaction(transactions.Current.Clone()).IsUpdateForMyMachine());
            transactions.MoveNext();
            Assert.Equal(runsHere, new UpdateTransaction(transactions.Current.Clone()).IsUpdateForMyMachine());
        }

        [Fact]
        public void Download_WritesSourceToDestinationWithPlaceholdersReplaced()
        {
            string served = TestHost.NewDir("served");
            File.WriteAllText(Path.Combine(served, "payload.txt"), "payload");
            int port = TestHost.FreePort();
            // The download action is expected to replace [UPDATE_URI] with the folder of this
            // UpdateUri, where the server serves payload.txt.
            TestHost.SetUpdateUri("http://localhost:" + port + "/UpdateCmds.xml");
            // dst places payload.txt with a '\' separator under a folder named new that is not
            // created beforehand; the file is read back by the same path after the server is
            // closed.
            string dst = Path.Combine(TestHost.NewDir("download"), "new") + "\\payload.txt";
            using (UpdateServer server = new UpdateServer(served, port))
            {
                server.Start();
                IActionCmd cmd = Create("<action cmd=\"download\" src=\"[UPDATE_URI]/payload.txt\" dst=\"" + dst + "\" />");
                Assert.Equal(0, cmd.Execute());
            }
            Assert.Equal("payload", File.ReadAllText(dst));
        }

        [Fact]
        public void Download_EmptySourceGives2AndFailureLeavesNoFile()
        {
            // An empty src gives 2, the value IActionCmd documents as asking for a restart. A src
            // the server answers with 404 gives 1, and neither case leaves a file at dst.
            string dst = TestHost.NewDir("download") + "\\payload.txt";
            Assert.Equal(2, Create("<action cmd=\"download\" src=\"\" dst=\"" + dst + "\" />").Execute());

            int port = TestHost.FreePort();
            using (UpdateServer server = new UpdateServer(TestHost.NewDir("served"), port))
            {
                server.Start();
                IActionCmd missing = Create("<action cmd=\"download\" src=\"http://localhost:" + port + "/missing.txt\" dst=\"" + dst + "\" />");
                Assert.Equal(1, missing.Execute());
            }
            Assert.False(File.Exists(dst));
        }

        [Fact]
        public void Run_ReturnsTheProgramsExitCode()
        {
            // The &quot; entities make the cmdlineparams attribute -c "exit 3", so sh exits with 3
            // and Execute passes that code back unchanged.
            Assert.Equal(3, Create("<action cmd=\"run\" src=\"/bin/sh\" cmdlineparams=\"-c &quot;exit 3&quot;\" />").Execute());
        }

        [Fact]
        public void Inform_ClosesItselfAfterItsDurationWithNo()
        {
            // With messageduration="1" the yes/no question closes by itself when no one answers,
            // and the test expects 1 for the No it closes with.
            IActionCmd cmd = Create("<action cmd=\"inform\" messagetype=\"question\" messagetitle=\"Install now?\" " +
                "messagetext=\"Install the update?\" messageoptions=\"yesno\" messageduration=\"1\" />");
            Assert.Equal(1, cmd.Execute());
        }

        [Fact]
        public void ReportUpdate_PutsTheUpdateForThisHost()
        {
            // The stand-in listens where AutoUpdateApplication's config sends the report.
            ClientSection client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            Uri address = client.Endpoints[0].Address;
            using (UpdateServer server = new UpdateServer(TestHost.NewDir("served"), address.Port))
            {
                server.Start();
                // The action reports updateid, name and version for the client named by this host.
                IActionCmd cmd = Create("<action cmd=\"reportupdate\" updateid=\"UPD-7\" name=\"Update seven\" version=\"7.0\" />");
                Assert.Equal(0, cmd.Execute());

                InstalledUpdatesClient installed = new InstalledUpdatesClient();
                // This host must appear exactly once among the clients. Its one integration must
                // carry the three attributes of the action in the order Id, Name, Version.
                Client reported = installed.GetInstalledUpdates().Clients.Single(c => c.Id == Host);
                installed.Close();
                Integration update = reported.Integrations.Single();
                Assert.Equal(new[] { "UPD-7", "Update seven", "7.0" }, new[] { update.Id, update.Name, update.Version });
            }
        }
    }
}

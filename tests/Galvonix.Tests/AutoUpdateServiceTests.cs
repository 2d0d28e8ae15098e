using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ZenlaDex.Galvonix.Tests
{
    /// <summary>
    /// Job 8: AutoUpdateService.exe run by mono-service.
    /// </summary>
    public class AutoUpdateServiceTests
    {
        private static bool Runs(string pid)
        {
            return File.Exists("/proc/" + pid + "/cmdline") && File.ReadAllText("/proc/" + pid + "/cmdline").Contains("AutoUpdateApplication");
        }

        [Fact]
        public void Job8_Service_LaunchesUpdaterAndRelaunchesItAfterTheInterval()
        {
            // The updater installed under ProgramFiles, kept busy by a run action that notes the updater's pid.
            string programFiles = TestHost.NewDir("ProgramFiles");
            string appDir = Path.Combine(programFiles, "Quatenex", "GALVONIXClient", "AutoUpdateApplication");
            Directory.CreateDirectory(Path.GetDirectoryName(appDir));
            Directory.Move(TestHost.CopyOfPart("002_ZenlaDexGalvonixAutoUpdateAutoUp"), appDir);
            string launches = Path.Combine(programFiles, "launches.txt");
            File.WriteAllText(Path.Combine(appDir, "LocalUpdateCmds.xml"), "<updatecmds><version>1.0</version><flag install=\"true\" />" +
                "<updates><transaction><action cmd=\"run\" src=\"/bin/sh\" pending=\"true\" cmdlineparams=\"-c &quot;echo $PPID >> " +
                launches + "; exec sleep 20&quot;\" /></transaction></updates></updatecmds>");
            string registry = TestHost.RegistryFolder("LocalMachine", TestHost.ClientKey,
                "<value name=\"RestartAfterInSeconds\" type=\"int\">3</value>");
            string service = Path.Combine(TestHost.PartOutput("003_ZenlaDexGalvonixAutoUpdateAutoUp"), "AutoUpdateService.exe");

            Process host = TestHost.Start("mono-service", "--no-daemon -l:" + Path.Combine(programFiles, "lock") + " -d:" + programFiles +
                " " + service, programFiles, registry, "ProgramFiles", programFiles);
            try
            {
                Func<string[]> pids = () => File.Exists(launches) ? File.ReadAllLines(launches) : new string[0];
                TestHost.WaitFor(() => pids().Length >= 2, 30, "a relaunch");
                Assert.False(Runs(pids()[0]));

                // Stopping the service ends the updater that runs.
                Process.Start("kill", host.Id.ToString()).WaitForExit();
                Assert.True(host.WaitForExit(30000));
                string last = pids().Last();
                TestHost.WaitFor(() => !Runs(last), 10, "the updater to end");
            }
            finally
            {
                if (!host.HasExited)
                {
                    host.Kill();
                }
            }
        }
    }
}

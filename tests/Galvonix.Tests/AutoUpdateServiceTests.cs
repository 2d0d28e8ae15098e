/*
 * Runs the auto-update service under mono-service with a throwaway ProgramFiles folder. Through
 * /proc and a file the updater's run action writes, the tests check that the service launches the
 * updater, relaunches it after the 3-second interval and ends it on stop, and that it pauses
 * rather than spins when no updater exists. StartService builds the registry folder and
 * environment both tests share. Runs tells from a pid's /proc cmdline whether that pid is still an
 * updater. Each test kills the host in finally, so a failed assertion leaves no service running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ZenlaDex.Galvonix.Tests
{
    /// <summary>
    /// AutoUpdateService.exe run by mono-service.
    /// </summary>
    public class AutoUpdateServiceTests
    {
        private static bool Runs(string pid)
        {
            // A pid whose /proc entry is gone counts as not running, and so does one reused by
            // another program, because the cmdline must name the updater.
            return File.Exists("/proc/" + pid + "/cmdline") && File.ReadAllText("/proc/" + pid + "/cmdline").Contains("AutoUpdateApplication");
        }

        /// <summary>The service under mono-service, with ProgramFiles at the folder given and a relaunch interval of 3 s.</summary>
        private static Process StartService(string programFiles)
        {
            // RestartAfterInSeconds is set to 3 under the client key in LocalMachine, so a second
            // launch comes well inside the 30-second wait.
            string registry = TestHost.RegistryFolder("LocalMachine", TestHost.ClientKey,
                "<value name=\"RestartAfterInSeconds\" type=\"int\">3</value>");
            string service = Path.Combine(TestHost.PartOutput("ZenlaDex.Galvonix.AutoUpdate.AutoUpdateService"), "AutoUpdateService.exe");
            // --no-daemon keeps mono-service in the foreground, so the returned Process is the
            // service host and kill reaches it. The lock file stays inside the test's folder.
            return TestHost.Start("mono-service", "--no-daemon -l:" + Path.Combine(programFiles, "lock") + " -d:" + programFiles +
                " " + service, programFiles, registry, "ProgramFiles", programFiles);
        }

        [Fact]
        public void Service_LaunchesUpdaterAndRelaunchesItAfterTheInterval()
        {
            // The updater installed under ProgramFiles, kept busy by a run action that notes the updater's pid.
            string programFiles = TestHost.NewDir("ProgramFiles");
            string appDir = Path.Combine(programFiles, "Quatenex", "GALVONIXClient", "AutoUpdateApplication");
            // Directory.Move does not create a missing parent, so the folder above the updater's
            // path is made first.
            Directory.CreateDirectory(Path.GetDirectoryName(appDir));
            Directory.Move(TestHost.CopyOfPart("ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication"), appDir);
            string launches = Path.Combine(programFiles, "launches.txt");
            // The shell appends its $PPID, which is the updater's pid, to launches.txt and then
            // execs sleep 20. Each launch therefore adds one line and keeps the updater busy far
            // past the 3-second interval.
            File.WriteAllText(Path.Combine(appDir, "LocalUpdateCmds.xml"), "<updatecmds><version>1.0</version><flag install=\"true\" />" +
                "<updates><transaction><action cmd=\"run\" src=\"/bin/sh\" pending=\"true\" cmdlineparams=\"-c &quot;echo $PPID >> " +
                launches + "; exec sleep 20&quot;\" /></transaction></updates></updatecmds>");

            Process host = StartService(programFiles);
            try
            {
                Func<string[]> pids = () => File.Exists(launches) ? File.ReadAllLines(launches) : new string[0];
                TestHost.WaitFor(() => pids().Length >= 2, 30, "a relaunch");
                // Once a second launch is recorded, the first recorded updater must no longer be
                // running.
                Assert.False(Runs(pids()[0]));

                // Stopping the service ends the updater that runs.
                Process.Start("kill", host.Id.ToString()).WaitForExit();
                Assert.True(host.WaitForExit(30000));
                string last = pids().Last();
                // The newest pid is the updater started last. Its ending shows that stopping the
                // service also ends the running updater, not just the host.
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

        [Fact]
        public void Service_WaitsTheIntervalWhenTheUpdaterCannotBeStarted()
        {
            // No updater is installed under ProgramFiles.
            string programFiles = TestHost.NewDir("ProgramFiles");
            Process host = StartService(programFiles);
            // Mono answers 0 for the processor time of a child process: its user and system ticks
            // (1/100 s) are read from /proc.
            Func<TimeSpan> busy = () =>
            {
                // After the ')' that closes the command name, the split yields an empty string and
                // then state at index 1. So index k is /proc stat field k+2, and indexes 12 and 13
                // are utime and stime.
                string[] stat = File.ReadAllText("/proc/" + host.Id + "/stat").Split(')')[1].Split(' ');
                // At 1/100 s per tick, 250 user ticks plus 50 system ticks give 3 seconds.
                return TimeSpan.FromSeconds((long.Parse(stat[12]) + long.Parse(stat[13])) / 100.0);
            };
            try
            {
                // The first sample comes after 3 s so startup work is left out. The next 3 s span
                // at least one interval.
                Thread.Sleep(3000);
                TimeSpan started = busy();
                Thread.Sleep(3000);
                // A service that retried at once would burn most of the 3 s span in CPU time, so
                // less than 1 s means it waited between attempts.
                Assert.True(busy() - started < TimeSpan.FromSeconds(1), "the service retries without a pause");

                Process.Start("kill", host.Id.ToString()).WaitForExit();
                Assert.True(host.WaitForExit(30000));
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

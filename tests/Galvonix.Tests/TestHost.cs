using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;

namespace ZenlaDex.Galvonix.Tests
{
    /// <summary>
    /// What the tests share: temporary folders, the built programs, a registry of their own and child processes.
    /// </summary>
    internal static class TestHost
    {
        internal const string ClientKey = "Software\\Quatenex\\Healthcare\\GALVONIXClient";

        static TestHost()
        {
            // What an earlier run left goes; this test process keeps its registry in a folder of its own.
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewDir("registry"));
        }

        private static string Root
        {
            get { return Path.Combine(Path.GetTempPath(), "galvonix-tests"); }
        }

        internal static string OutputDir
        {
            get { return Path.GetDirectoryName(typeof(TestHost).Assembly.Location); }
        }

        /// <summary>The build output of a part, e.g. "ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication".</summary>
        internal static string PartOutput(string part)
        {
            string dir = OutputDir;
            while (!File.Exists(Path.Combine(dir, "Galvonix.slnx")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, part, "bin", Path.GetFileName(OutputDir));
        }

        internal static string NewDir(string name)
        {
            string dir = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A copy of a part's build output (not what its runs left there) in a new folder.</summary>
        internal static string CopyOfPart(string part)
        {
            string dir = NewDir(part);
            foreach (string file in Directory.GetFiles(PartOutput(part)))
            {
                if (Array.IndexOf(new[] { ".exe", ".dll", ".config", ".so" }, Path.GetExtension(file)) >= 0)
                {
                    File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
                }
            }
            return dir;
        }

        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static void SetUpdateUri(string uri)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ClientKey))
            {
                key.SetValue("UpdateUri", uri);
            }
        }

        /// <summary>Writes a registry folder for MONO_REGISTRY_PATH, as the README's examples do.</summary>
        internal static string RegistryFolder(string hive, string key, string values)
        {
            string dir = NewDir("registry");
            string keyDir = Path.Combine(dir, hive, key.ToLowerInvariant().Replace('\\', '/'));
            Directory.CreateDirectory(keyDir);
            File.WriteAllText(Path.Combine(keyDir, "values.xml"), "<values>" + values + "</values>");
            return dir;
        }

        /// <summary>
        /// Starts a program with MONO_IOMAP=all, the registry folder given and the other environment
        /// variables given as name, value pairs.
        /// </summary>
        internal static Process Start(string program, string args, string workingDirectory, string registry, params string[] env)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, args);
            info.UseShellExecute = false;
            info.WorkingDirectory = workingDirectory;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            for (int i = 0; i < env.Length; i += 2)
            {
                info.EnvironmentVariables[env[i]] = env[i + 1];
            }
            return Process.Start(info);
        }

        /// <summary>Starts a managed program under mono in its own folder.</summary>
        internal static Process StartMono(string exe, string args, string registry)
        {
            return Start("mono", "\"" + exe + "\" " + args, Path.GetDirectoryName(exe), registry);
        }

        internal static int RunMono(string exe, string args, string registry)
        {
            using (Process process = StartMono(exe, args, registry))
            {
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException(exe + " did not end");
                }
                return process.ExitCode;
            }
        }

        internal static void WaitFor(Func<bool> condition, int seconds, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("Timed out waiting for " + what);
                }
                System.Threading.Thread.Sleep(100);
            }
        }
    }
}

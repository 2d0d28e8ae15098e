/*
 * Runs one update pass on a worker thread that builds an UpdateProcessor and starts it, while Main
 * waits for that thread to finish.
 */
using System;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication
{
    static class AutoUpdateApp
    {
        private static void UpDaterThread()
        {
            UpdateProcessor up = new UpdateProcessor();
            up.Start();
        }

        [STAThread]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "args", Justification = "These may be used for future parameter transfer between AutoUpdateApplication and Actions.dll")]
        static void Main(string[] args)
        {
            Thread t = new Thread(new ThreadStart(UpDaterThread));
            t.Start();
            // Blocks Main until the update pass ends, so Main returns only after the whole run
            // completes.
            t.Join();
        }
    }
}

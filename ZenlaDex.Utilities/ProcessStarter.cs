using System;
using System.Diagnostics;
using System.IO;

namespace ZenlaDex.Utilities
{
    /// <summary>
    /// Starts a program and keeps the process that it started, so that it can be waited for and stopped.
    /// </summary>
    public sealed class ProcessStarter : IDisposable
    {
        private string m_ProcessName;
        private string m_ProcessPath;
        private Process m_Process;

        /// <summary>
        /// The name of the process, the program's file name without its extension.
        /// </summary>
        public string ProcessName
        {
            get { return m_ProcessName; }
            set { m_ProcessName = value; }
        }

        /// <summary>
        /// The full path of the program to start.
        /// </summary>
        public string ProcessPath
        {
            get { return m_ProcessPath; }
            set { m_ProcessPath = value; }
        }

        /// <summary>
        /// Starts the program at ProcessPath. There is no UAC to pass here, so it is a plain start.
        /// The path's '\' separators are taken as this system's own, so that the program finds the
        /// files beside it.
        /// </summary>
        public void StartProcessAndBypassUAC()
        {
            Dispose();
            ProcessStartInfo startInfo = new ProcessStartInfo(m_ProcessPath.Replace('\\', Path.DirectorySeparatorChar));
            startInfo.UseShellExecute = false;
            m_Process = Process.Start(startInfo);
        }

        /// <summary>
        /// Ends the process that was started, if it still runs.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (m_Process != null && !m_Process.HasExited)
                {
                    m_Process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
                // it has ended in the meantime
            }
        }

        /// <summary>
        /// Waits until the process that was started has ended.
        /// </summary>
        public void WaitForExit()
        {
            if (m_Process != null)
            {
                m_Process.WaitForExit();
            }
        }

        public void Dispose()
        {
            if (m_Process != null)
            {
                m_Process.Dispose();
                m_Process = null;
            }
        }
    }
}

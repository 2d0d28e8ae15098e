using System;
using System.Reflection;
using System.Net;
using System.IO;
using System.Collections.Generic;

using log4net;

using ZenlaDex.Galvonix.AutoUpdate.ActionInterfaces;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using ZenlaDex.Utilities;

namespace ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication
{
    /// <summary>
    /// Executes and manages the state of update actions on this machine.
    /// </summary>
    class UpdateProcessor
    {
        private const string UPDATERSETTINGSURIKEY = "UpdateUri";
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string LOCALUPDATECOMMANDS = @"LocalUpdateCmds.xml";

        private InstallerUpdateCommands mUpdateCommandsRemote;
        private InstallerUpdateCommands mUpdateCommandsLocal;
        private GalvonixRegistry mRegistry = new GalvonixRegistry();


        public void Start()
        {
            log.Info("Trying to run as system");
            RunUpdater();
        }

        /// <summary>
        /// Main entry function to automatic update processing
        /// </summary>
        private void RunUpdater()
        {
            log.Info("UpdateProcessor: Start run");

            // 1. Is there a pending update already being executed?
            mUpdateCommandsLocal = GetLocalUpdateCommands();
            mUpdateCommandsRemote = GetRemoteUpdateCommands();

            if (mUpdateCommandsLocal != null)
            {
                ProcessLocalCmdsFile();
                if (!IsLocalCmdProcessingComplete())
                {
                    log.Info("UpdateProcessor: Not all local cmds processed successfully");
                    return;
                }
                else
                {
                    log.Info("UpdateProcessor: All local cmds processed successfully");
                }
            }

            // 2. Check remote cmds file for newer release than local version
            if (mUpdateCommandsRemote == null)
            {
                log.Info("UpdateProcessor: No remote update cmds file available");
                return;
            }

            // I know this is dirty but if we don't have a local file or it isn't the right version and the remote was available, go for it
            if ((mUpdateCommandsLocal == null) ||
                (mUpdateCommandsLocal.GetVersion().ToString() != mUpdateCommandsRemote.GetVersion().ToString()))
            {
                // 3. Copy remote to local cmds file and set reboot required
                if (mUpdateCommandsRemote.GetReleaseFlag())
                {
                    log.Info("UpdateProcessor: copying remote to local cmds file");
                    
                    mUpdateCommandsLocal = new InstallerUpdateCommands(mUpdateCommandsRemote.AsXmlString());
                    mUpdateCommandsLocal.SaveToFile(GetLocalUpdateCmdsFilePath());
                    RequestRestart();
                }
            }

            log.Info("UpdateProcessor: End of this run");
        }

        private bool IsLocalCmdProcessingComplete()
        {
            return mUpdateCommandsLocal.IsLocalCmdProcessingComplete();
        }

        private void ProcessLocalCmdsFile()
        {
            log.Info("UpdateProcessor: Start processing cmds from local file");

            // download newer Actions.dll if present
            DownloadActionsDll();

            // exit here if this cmd is not supposed to install packets (false == release)
            if (!IsUpdateAllowed())
            {
                File.Delete(GetLocalUpdateCmdsFilePath());
                Environment.Exit(0);
            }

            log.Info("UpdateProcessor: Getting all transactions");
            bool needRestart = false;
            IList<UpdateTransaction> transactionList = mUpdateCommandsLocal.GetTransactions();

            foreach (UpdateTransaction transaction in transactionList)
            {
                if (!transaction.IsUpdateForMyMachine())
                {
                    continue;
                }
                
                UpdateAction action = null;
                /*
                 * This method returns the currently first pending action cmd or null.
                 * if there is a pending action it will try and execute it.
                 * the return code will signal wether a restart is required or not
                 * on success the action will be marked as done
                 * the file will be saved
                 * if the return code requested to be supposed to restart after this the loop will be interrupted
                 */
                do
                {
                    action = transaction.GetFirstPendingAction();
                    if (action == null)
                    {
                        break;
                    }

                    IActionCmd cmd = action.GetActionCmd();
                    if (null == cmd)
                    {
                        log.Error("UpdateProcessor: Unknown cmd, transaction ended.");
                        break; // next transaction please
                    }
                    else
                    {
                        log.Info("UpdateProcessor: About to execute cmd " + cmd.GetName() + ".");
                        int result = cmd.Execute();

                        if (0 == result)
                        {
                            log.Info("UpdateProcessor: Successfully executed cmd " + cmd.GetName() + "." + cmd.GetCmdSummary());
                            action.MarkAsDone();
                            mUpdateCommandsLocal.SaveToFile(GetLocalUpdateCmdsFilePath());
                        }
                        else
                        {
                            log.Error("UpdateProcessor: Failure to execute cmd " + cmd.GetName() + "." + cmd.GetCmdSummary());
                            bool isRunCmd = (String.Compare(cmd.GetName(), "run", true) == 0);
                            if ((isRunCmd) && (result != 0))
                            {
                                log.Error("UpdateProcessor: Executed run cmd but the process exit code was non-zero.");
                                break; // break out here, because the "run" command would otherwise be run a second time
                            }

                            if (result == 2) // has bearing on whether we request restart below or not, default is no restart
                            {
                                // we mark needRestart as sticky, meaning several commands requiring restart in this single configuration will only result in one restart after
                                // all commands have been executed
                                log.Info("UpdateProcessor: Executed cmd " + cmd.GetName() + ". The return code indicated a restart request.");
                                needRestart = true;
                                break; // next transaction please
                            }
                            break; // next transaction please
                        }
                    }
                }
                while (action != null);
            }
            if (needRestart)
            {
                RequestRestart();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We allow any exception to be handled here")]
        private static void RequestRestart()
        {
            log.Info("UpdateProcessor: Asking to restart now");
            try
            {
                EventWaitHandle waitHandle = EventWaitHandle.OpenExisting("Global\\WaitForUpdaterRestartEvent");
                waitHandle.Set();
            }
            catch (Exception)
            {
                log.Error("UpdateProcessor: Error during RequestRestart");
                Environment.Exit(-1);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any exception causes lack of update for the Actions.dll")]
        private void DownloadActionsDll()
        {
            string dllUri = GetActionsDllUri();
            if (null == dllUri)
                return;

            BinaryHttpDownloader httpDownloader = new BinaryHttpDownloader();
            string dll = Assembly.GetExecutingAssembly().Location;
            dll = dll.Substring(0, dll.IndexOf("AutoUpdateApplication.exe", StringComparison.OrdinalIgnoreCase)) + "Actions.dll";
            string tmpDll = dll + ".tmp";

            FileStream fileStream = new FileStream(tmpDll, FileMode.Create, FileAccess.Write);
            try
            {
                using (fileStream)
                {
                    httpDownloader.Download(dllUri, fileStream);
                    fileStream.Flush();
                    fileStream.Close();
                }
            }
            catch (Exception e)
            {
                // make sure there wasn't any problem whilst downloading => just keep the older version but kill this one
                File.Delete(tmpDll);
                log.Info("UpdateProcessor: failed to get new Actions.dll, keeping older version. The exception was:" + e.Message);
                return;
            }

            // remove the old dll and move the new one to the executing directory
            File.Delete(dll);
            File.Move(tmpDll, dll);

            log.Info("UpdateProcessor: successfully downloaded: " + dll);
        }

        private bool IsUpdateAllowed()
        {
            return mUpdateCommandsLocal.GetReleaseFlag();
        }

        /// <summary>
        /// Returns the version of the update packet that will be installed
        /// </summary>
        /// <returns>Version to install</returns>
        public Version GetVersionToInstall()
        {
            Version version = null;
            if (mUpdateCommandsLocal != null)
            {
                version = mUpdateCommandsLocal.GetVersion();
            }
            return version;
        }

        /// <summary>
        /// Retrieves the Uri of the remote update command file from the registry.
        /// </summary>
        /// <returns></returns>
        public string GetUpdateSettingsUri()
        {
            string updateUri = mRegistry.GetRegValue(UPDATERSETTINGSURIKEY);
            return updateUri;
        }

        /// <summary>
        /// gets the dll from the directory of the command file
        /// </summary>
        /// <returns></returns>
        public string GetActionsDllUri()
        {
            string updateUri = GetUpdateSettingsUri();
            if (null == updateUri)
                return updateUri;

            // use the Actions.dll that is accessible from the updateUri location; without the command file's name there is none
            int index = updateUri.IndexOf(@"UpdateCmds.xml", StringComparison.OrdinalIgnoreCase);
            if (-1 == index)
                return null;
            updateUri = updateUri.Substring(0, index);
            updateUri = updateUri + @"Actions.dll";

            return updateUri;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Inability to parse the file should always lead to trying the next file.")]
        public InstallerUpdateCommands GetRemoteUpdateCommands()
        {
            string updateUri = GetUpdateSettingsUri();
            if (null == updateUri || updateUri.Length == 0)
            {
                log.Info("UpdateProcessor: No update uri found ");
                return null;
            }

            try
            {
                if (updateUri.StartsWith("http", StringComparison.OrdinalIgnoreCase)) // http download required
                {
                    HttpWebRequest request = MakeRequest(updateUri);
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                    InstallerUpdateCommands remoteCmds = null;
                    using (Stream stream = response.GetResponseStream())
                    {
                        remoteCmds = new InstallerUpdateCommands(stream);
                    }
                    return remoteCmds;
                }
                else
                {
                    using (FileStream fs = new FileStream(updateUri, FileMode.Open, FileAccess.Read))
                    {
                        InstallerUpdateCommands remoteCmds = new InstallerUpdateCommands(fs);
                        return remoteCmds;
                    }
                }
            }
            catch (Exception)
            {
                log.Info("UpdateProcessor: No remote cmds file found on uri " + updateUri);
                return null;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Inability to parse the file should always lead to trying the next file.")]
        public static InstallerUpdateCommands GetLocalUpdateCommands()
        {
            InstallerUpdateCommands localCmds = null;
            try
            {
                using (FileStream fs = new FileStream(GetLocalUpdateCmdsFilePath(), FileMode.Open, FileAccess.Read))
                {
                    localCmds = new InstallerUpdateCommands(fs);
                }
            }
            catch (Exception)
            {
                log.Info("UpdateProcessor: No local cmds file found");
                localCmds = null;
            }
            return localCmds;
        }

        private static string GetLocalUpdateCmdsFilePath()
        {
            string executionPath = Assembly.GetExecutingAssembly().Location;
            executionPath = executionPath.Substring(0,
                executionPath.IndexOf("AutoUpdateApplication.exe", StringComparison.OrdinalIgnoreCase)) +
                LOCALUPDATECOMMANDS;
            return executionPath;
        }

        private static HttpWebRequest MakeRequest(string fullUrl)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(fullUrl);
            request.Method = "GET";
            request.ContentType = "application/octet-stream";
            return request;
        }
    }
}

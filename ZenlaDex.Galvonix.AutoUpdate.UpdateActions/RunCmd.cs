/*
 * Defines an update action that launches a program through the shell, optionally elevated, and
 * waits up to MaxWaitSeconds for it to end. The constructor resolves placeholders in src only.
 * Execute builds the start info from src, cmdlineparams and runasadmin, then starts the process.
 * The result is the program's own exit code if it ends in time; otherwise the process is killed
 * and the action returns 1. If starting or waiting throws, the action also returns 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using ZenlaDex.Galvonix.AutoUpdate.ActionInterfaces;
using System.Text;
using System.Xml.XPath;
using System.Reflection;
using log4net;

namespace ZenlaDex.Galvonix.AutoUpdate.UpdateActions {
    /// <summary>
    /// Action to run a program and wait a limited time for it to exit
    /// </summary>
    public class RunCmd : IActionCmd {
        private const String idAttribute = "id";
        private const String cmdAttribute = "cmd";
        private const String srcAttribute = "src";
        private const String runAsAdminAttribute = "runasadmin";
        private const String cmdLineParamsAttribute = "cmdlineparams";
        private const String pendingAttribute = "pending";
        // To avoid freezing the client, wait max this amound of seconds for a process to exit.
        // if exceeded cancel this run.
        private static int MaxWaitSeconds = 600;

        /// <summary>
        /// Each key is filled once in the constructor, with an empty string for any missing
        /// attribute.
        /// </summary>
        Dictionary<String, String> mCmdParameters = new Dictionary<String, String>();

        public RunCmd(XPathNavigator actionNode) {
            mCmdParameters.Add(idAttribute, actionNode.Clone().GetAttribute(idAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(cmdAttribute, actionNode.Clone().GetAttribute(cmdAttribute, actionNode.NamespaceURI));

            String src = actionNode.Clone().GetAttribute(srcAttribute, actionNode.NamespaceURI);
            // Only src is expanded; cmdlineparams is passed to the process exactly as written.
            String replacedSource = Placeholders.ReplacePlaceholders(src);
            mCmdParameters.Add(srcAttribute, replacedSource);

            mCmdParameters.Add(cmdLineParamsAttribute, actionNode.Clone().GetAttribute(cmdLineParamsAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(runAsAdminAttribute, actionNode.Clone().GetAttribute(runAsAdminAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(pendingAttribute, actionNode.Clone().GetAttribute(pendingAttribute, actionNode.NamespaceURI));
        }

        // Log
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region IActionCmd Members

        ///-----------------------------------------------
        /// This is the only custom code in this class
        ///-----------------------------------------------
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public int Execute() {
            log.Info("Executing command run");
            log.Info(GetCmdSummary());

            // Execute command
            Process p = new Process();
            // With shell execution, src may also name a document or a program found through the
            // search path, not only a full executable path.
            p.StartInfo.FileName = Source();
            p.StartInfo.Arguments = CommandLineParams();
            // The runas verb takes effect only with shell execution; with it, Windows shows an
            // elevation prompt.
            p.StartInfo.UseShellExecute = true;
            if (MustRunAsAdmin()) {
                // asks for elevation
                p.StartInfo.Verb = "runas";
            }
            try {
                // A declined elevation prompt or a missing file makes Start throw, and the catch
                // reports that as 1.
                p.Start();
                // start to work and wait for a result
                Boolean exited = p.WaitForExit(MaxWaitSeconds * 1000);
                if (exited) {
                    // Process completed within our alloted time
                    int iRetVal = p.ExitCode;
                    log.Info("Execute run completed within the alloted time of " + MaxWaitSeconds + " seconds. The executed process returned the exit code: " + iRetVal);
                    p.Close();
                    // The exit code becomes the action's result unchanged: 0 reads as success, and
                    // a program that exits with 1 reports the same code as a timeout.
                    return iRetVal;
                }
                else {
                    // Process has ran too long, kill it.
                    log.Error("Execute run failed to complete in " + MaxWaitSeconds + " seconds.");
                    // Kill stops the started process, and Close releases its handle before the
                    // method returns 1.
                    p.Kill();
                    p.Close();
                }
                return 1;
            }
            catch (Exception ex) {
                log.Error("Execute run failed with this message:" + ex.Message);
                // Close also runs on this path, releasing what the Process object holds even when
                // Start did not succeed.
                p.Close();
                return 1;
            }
        }

        public string GetName() {
            return mCmdParameters[cmdAttribute];
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so a caller's edits change what Execute
        /// reads.
        /// </summary>
        public Dictionary<String, String> GetCmdParameters() {
            return mCmdParameters;
        }

        public string GetCmdSummary() {
            // Log
            StringBuilder sb = new StringBuilder();
            sb.Append("    Command Details: ");
            sb.Append(cmdAttribute);
            sb.Append(" = ");
            sb.Append(GetName());
            sb.Append(", ");
            sb.Append(srcAttribute);
            sb.Append(" = ");
            sb.Append(Source());
            sb.Append(", ");
            sb.Append(cmdLineParamsAttribute);
            sb.Append(" = ");
            sb.Append(CommandLineParams().Length > 0 ? CommandLineParams() : "not specified");
            sb.Append(", ");
            sb.Append(runAsAdminAttribute);
            sb.Append(" = ");
            sb.Append(RunAsAdmin().Length > 0 ? RunAsAdmin() : "not specified(false)");
            return sb.ToString();
        }

        #endregion

        private String Source() {
            return mCmdParameters[srcAttribute];
        }

        private String CommandLineParams() {
            return mCmdParameters[cmdLineParamsAttribute];
        }

        private String RunAsAdmin() {
            return mCmdParameters[runAsAdminAttribute];
        }

        /// <summary>
        /// Only the exact lowercase string true requests elevation; True or 1 start the program
        /// normally.
        /// </summary>
        private Boolean MustRunAsAdmin() {
            return RunAsAdmin() == "true";
        }
    }
}

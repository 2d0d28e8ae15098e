/*
 * Defines an update action that reports to the installed-updates service which update this machine
 * now has. The constructor copies the attributes into a dictionary and resolves placeholders only
 * in dst. Execute logs the summary, builds an Integration record from updateid, name and version,
 * and sends it with the host name through a service client. On success it closes the client and
 * returns 0; on any exception it aborts the client and returns 1.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

using ZenlaDex.Galvonix.AutoUpdate.ActionInterfaces;
using ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication;
using ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication.InstalledUpdatesReference;
using System.Text;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Reflection;
using log4net;

namespace ZenlaDex.Galvonix.AutoUpdate.UpdateActions {
    /// <summary>
    /// Action to report an installed update to the update service
    /// </summary>
    public class ReportUpdateCmd : IActionCmd {
        /// <summary>
        /// The attribute names are also the dictionary keys, so GetCmdParameters exposes values
        /// under the names used in the action element.
        /// </summary>
        private const string idAttribute = "id";
        private const string cmdAttribute = "cmd";
        private const string updateIdAttribute = "updateid";
        private const string nameAttribute = "name";
        private const string versionAttribute = "version";
        private const string dstAttribute = "dst";
        private const string retryAttribute = "retry";
        private const string runAsAdminAttribute = "runasadmin";
        private const string cmdLineParamsAttribute = "cmdlineparams";
        private const string pendingAttribute = "pending";

        /// <summary>
        /// Each key is added once in the constructor with a non-null value, because GetAttribute
        /// returns an empty string for a missing attribute.
        /// </summary>
        Dictionary<String, String> mCmdParameters = new Dictionary<String, String>();

        public ReportUpdateCmd(XPathNavigator actionNode) {
            mCmdParameters.Add(idAttribute, actionNode.Clone().GetAttribute(idAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(cmdAttribute, actionNode.Clone().GetAttribute(cmdAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(updateIdAttribute, actionNode.Clone().GetAttribute(updateIdAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(nameAttribute, actionNode.Clone().GetAttribute(nameAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(versionAttribute, actionNode.Clone().GetAttribute(versionAttribute, actionNode.NamespaceURI));
            
            String dst = actionNode.Clone().GetAttribute(dstAttribute, actionNode.NamespaceURI);
            // dst is the only attribute of this action that goes through placeholder expansion.
            String replacedDestination = Placeholders.ReplacePlaceholders(dst);
            mCmdParameters.Add(dstAttribute, replacedDestination);

            mCmdParameters.Add(retryAttribute, actionNode.Clone().GetAttribute(retryAttribute, actionNode.NamespaceURI));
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
            // The summary is logged before the service is contacted, so the attempted values
            // appear in the log even when the call fails.
            log.Info("Executing command report update." + GetCmdSummary());
 
            // Execute command
            String dst = Destination();
            // Declared outside the try block so that the catch block can abort a client created
            // before the failure.
            InstalledUpdatesClient client = null;

            try {
                // get this computers name
                String myName = Dns.GetHostName();

                client = new InstalledUpdatesClient();

                Integration installedUpdate = new Integration();
                installedUpdate.Id = UpdateId();
                installedUpdate.Name = UpdateName();
                installedUpdate.Version = Version();

                // The update id is sent twice, once inside the record and once as a separate
                // argument.
                client.PutInstalledUpdate(myName, UpdateId(), installedUpdate);
                // Close ends the session gracefully, and it is reached only after the call
                // succeeded.
                client.Close();
                log.Info("Execute reportupdate succeeded.");
                return 0;
            }
            catch(Exception e) {
                log.Error("Execute reportupdate failed with this message:" + e.Message);
                if (client != null) {
                    // Abort tears the channel down at once; calling Close on a faulted channel
                    // would throw again inside this handler.
                    client.Abort();
                }
                return 1;
            }
        }
        
        public string GetName() {
            return mCmdParameters[cmdAttribute];
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so a caller's edits affect later calls.
        /// </summary>
        Dictionary<String, String> IActionCmd.GetCmdParameters() {
            return mCmdParameters;
        }

        /// <summary>
        /// Unlike Execute, the summary also includes dst and retry.
        /// </summary>
        public string GetCmdSummary() {
            // Log
            StringBuilder sb = new StringBuilder();
            sb.Append("    Command Details: ");
            sb.Append(cmdAttribute);
            sb.Append(" = ");
            sb.Append(GetName());
            sb.Append(", ");
            sb.Append(updateIdAttribute);
            sb.Append(" = ");
            sb.Append(UpdateId());
            sb.Append(", ");
            sb.Append(nameAttribute);
            sb.Append(" = ");
            sb.Append(UpdateName());
            sb.Append(", ");
            sb.Append(versionAttribute);
            sb.Append(" = ");
            sb.Append(Version());
            sb.Append(", ");
            sb.Append(dstAttribute);
            sb.Append(" = ");
            sb.Append(Destination());
            sb.Append(", ");
            sb.Append(retryAttribute);
            sb.Append(" = ");
            sb.Append(Retries());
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

        private String UpdateName() {
            return mCmdParameters[nameAttribute];
        }

        private String UpdateId() {
            return mCmdParameters[updateIdAttribute];
        }

        private String Version() {
            return mCmdParameters[versionAttribute];
        }

        private String Destination() {
            return mCmdParameters[dstAttribute];
        }

        private String CommandLineParams() {
            return mCmdParameters[cmdLineParamsAttribute];
        }

        private String RunAsAdmin() {
            return mCmdParameters[runAsAdminAttribute];
        }

        private Boolean MustRunAsAdmin() {
            return RunAsAdmin() == "true";
        }

        /// <summary>
        /// How many times retry the command before aborting
        /// </summary>
        private int Retries() {
            // An empty retry attribute means 0 retries; any other text goes through Int32.Parse,
            // so 3 gives 3.
            if (mCmdParameters[retryAttribute].Length == 0) {
                return 0;
            }
            return Int32.Parse(mCmdParameters[retryAttribute]);
        }
    }
}

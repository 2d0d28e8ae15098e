/*
 * Defines an update action that copies a resource from a source to a local file path. The
 * constructor reads the action element's attributes into a dictionary keyed by attribute name, and
 * resolves placeholders in src and dst once, at that point. Execute later reads the values back
 * through the private getters, creates the destination folder and streams the download into a
 * newly created file. It turns the outcome into a status code: 0 for success, 1 for any failure
 * and 2 for an empty source.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ZenlaDex.Galvonix.AutoUpdate.ActionInterfaces;
using System.Windows.Forms;
using System.Text;
using System.Xml.XPath;
using ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication;
using System.Reflection;
using log4net;

namespace ZenlaDex.Galvonix.AutoUpdate.UpdateActions {
    /// <summary>
    /// Action to copy a file from a local folder or an HTTP URL to a local filesystem 
    /// </summary>
    public class DownloadCmd : IActionCmd {

        /// <summary>
        /// The attribute names double as dictionary keys, so GetCmdParameters exposes each value
        /// under the same name the action element uses.
        /// </summary>
        private const String idAttribute = "id";
        private const String cmdAttribute = "cmd";
        private const String srcAttribute = "src";
        private const String dstAttribute = "dst";
        private const String runAsAdminAttribute = "runasadmin";
        private const String cmdLineParamsAttribute = "cmdlineparams";
        private const String pendingAttribute = "pending";

        /// <summary>
        /// XPathNavigator.GetAttribute returns an empty string for an absent attribute, so after
        /// construction every key is present with a non-null value, and the getters index without
        /// checking.
        /// </summary>
        Dictionary<String, String> mCmdParameters = new Dictionary<String, String>();

        public DownloadCmd(XPathNavigator actionNode) {
            mCmdParameters.Add(idAttribute, actionNode.Clone().GetAttribute(idAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(cmdAttribute, actionNode.Clone().GetAttribute(cmdAttribute, actionNode.NamespaceURI));
            
            // Placeholder tokens are resolved here rather than in Execute, so the registry lookups
            // happen once per action and the summary shows the resolved text.
            String src = actionNode.Clone().GetAttribute(srcAttribute, actionNode.NamespaceURI);
            String replacedSource = Placeholders.ReplacePlaceholders(src);
            mCmdParameters.Add(srcAttribute, replacedSource);

            String dst = actionNode.Clone().GetAttribute(dstAttribute, actionNode.NamespaceURI);
            String replacedDestination = Placeholders.ReplacePlaceholders(dst);
            mCmdParameters.Add(dstAttribute, replacedDestination);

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
            log.Info("Executing command download");

            BinaryHttpDownloader downloader = new BinaryHttpDownloader();
            FileInfo outFile = null;

            // Execute command
            String dst = Destination();
            String uri = Source();

            // An absent src attribute arrives as an empty string, which ends the action with code
            // 2 before any file is created or truncated.
            if (uri.Length == 0) {
                log.Error("Download not started, URI not specified or empty");
                return 2;
            }

            try {
                // ensure destination directory exist (a plain file name has none)
                string dir = dst.Substring(0, Math.Max(0, dst.LastIndexOfAny(new char[] { '\\', '/' })));
                // For C:\temp\a.zip the last separator is at index 7, giving C:\temp. For a.zip
                // the search yields -1, which Math.Max clamps to 0, giving an empty folder that is
                // skipped.
                if (dir.Length > 0 && !Directory.Exists(dir)) {
                    Directory.CreateDirectory(dir);
                }
                // FileMode.Create truncates an existing file, so a rerun overwrites the previous
                // download rather than appending to it.
                FileStream fs = new FileStream(dst, FileMode.Create, FileAccess.Write);
                using (fs) {
                    // The uri and the open stream go to the downloader, and Flush runs before the
                    // using block disposes the stream.
                    downloader.Download(uri, fs);
                    fs.Flush();
                }
                log.Info("Download successfull");
                return 0;

            } catch (Exception e) {
                // Every exception lands here, including one raised while opening the file. A
                // partially written file is removed so that later steps do not find a truncated
                // download.
                outFile = new FileInfo(dst);     //cleanup
                if (outFile.Exists) {
                    outFile.Delete();
                }
                log.Error("Download failed, message = " + e.Message);
                return 1;
            }
        }




        public string GetName() {
            return mCmdParameters[cmdAttribute];
        }

        /// <summary>
        /// Hands out the field itself, not a copy, so any edit a caller makes changes what Execute
        /// and the summary read later.
        /// </summary>
        Dictionary<String, String> IActionCmd.GetCmdParameters() {
            return mCmdParameters;
        }

        /// <summary>
        /// Builds one log line. Empty cmdlineparams and runasadmin values are shown as "not
        /// specified" text instead of blanks.
        /// </summary>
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
            sb.Append(dstAttribute);
            sb.Append(" = ");
            sb.Append(Destination());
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

        private String Destination() {
            return mCmdParameters[dstAttribute];
        }

        private String CommandLineParams() {
            return mCmdParameters[cmdLineParamsAttribute];
        }

        private String RunAsAdmin() {
            return mCmdParameters[runAsAdminAttribute];
        }

        /// <summary>
        /// Only the exact lowercase string true counts; True or 1 read as false.
        /// </summary>
        private Boolean MustRunAsAdmin() {
            return RunAsAdmin() == "true";
        }
    }
}

/*
 * Defines an update action that shows a modal message and turns the user's answer into a status
 * code. Attribute values are copied into a dictionary at construction with no placeholder
 * resolution. Execute maps messageoptions to a button set, messagetype to an icon and
 * messageduration to a timeout in seconds, then runs MessageForm as a dialog and restores the
 * thread's synchronization context afterwards. A No or Cancel result yields 1, whether the user
 * chose it, the timer expired or the window's close box was used; any other result yields 0.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using ZenlaDex.Galvonix.AutoUpdate.ActionInterfaces;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Reflection;
using log4net;

namespace ZenlaDex.Galvonix.AutoUpdate.UpdateActions {
    /// <summary>
    /// Action to inform user of various updates 
    /// usefull for asking approval to continue download/install
    /// </summary>
    class InformUserCmd : IActionCmd {
        /// <summary>
        /// The attribute names are also the dictionary keys, so GetCmdParameters exposes values
        /// under the names used in the action element.
        /// </summary>
        private const String idAttribute = "id";
        private const String cmdAttribute = "cmd";
        private const String messageTypeAttribute = "messagetype";
        private const String messageTitleAttribute = "messagetitle";
        private const String messageTextAttribute = "messagetext";
        private const String messageDurationAttribute = "messageduration";
        private const String messageOptionsAttribute = "messageoptions";
        private const String runAsAdminAttribute = "runasadmin";
        private const String cmdLineParamsAttribute = "cmdlineparams";
        private const String pendingAttribute = "pending";

        //Inform user defines
        private const String yesNo = "yesno";
        /// <summary>
        /// These are the values accepted in messageoptions. Anything else, including an empty
        /// attribute, falls back to a single OK button.
        /// </summary>
        private const String okCancel = "okcancel";
        private const String ok = "ok";

        /// <summary>
        /// These messagetype values are matched case-sensitively by the switch in
        /// GetIconFromMessageType, so Info or ERROR falls back to the default icon.
        /// </summary>
        private const String question = "question";
        private const String info = "info";
        private const String error = "error";
        private const String warning = "warning";
        private const String none = "none";
        private const String hand = "hand";
        private const String exclamation = "exclamation";

        /// <summary>
        /// Every key is filled in the constructor, and GetAttribute yields an empty string for a
        /// missing attribute, so the getters never hit a missing key.
        /// </summary>
        Dictionary<String, String> mCmdParameters = new Dictionary<String, String>();

        public InformUserCmd(XPathNavigator actionNode) {
            mCmdParameters.Add(idAttribute, actionNode.Clone().GetAttribute(idAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(cmdAttribute, actionNode.Clone().GetAttribute(cmdAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(messageTypeAttribute, actionNode.Clone().GetAttribute(messageTypeAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(messageTitleAttribute, actionNode.Clone().GetAttribute(messageTitleAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(messageTextAttribute, actionNode.Clone().GetAttribute(messageTextAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(messageDurationAttribute, actionNode.Clone().GetAttribute(messageDurationAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(messageOptionsAttribute, actionNode.Clone().GetAttribute(messageOptionsAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(cmdLineParamsAttribute, actionNode.Clone().GetAttribute(cmdLineParamsAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(runAsAdminAttribute, actionNode.Clone().GetAttribute(runAsAdminAttribute, actionNode.NamespaceURI));
            mCmdParameters.Add(pendingAttribute, actionNode.Clone().GetAttribute(pendingAttribute, actionNode.NamespaceURI));
        }

        // Log
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);


        ///-----------------------------------------------
        /// The rest of the methods are specific for this implmenetation
        ///-----------------------------------------------
        public int Execute() {
            // Execute command
            MessageBoxButtons buttons = GetButtonsFromMessageOptions();
            Icon icon = GetIconFromMessageType();
            // A value of -1 means MessageForm starts no timer, so the dialog stays open until the
            // user answers it.
            int timeToShow = MessageDuration();
            // The dialog leaves a Windows Forms synchronization context on this thread; it is put back
            // afterwards, so that the actions after this one (reportupdate's WCF call) do not wait on a
            // message loop that no longer runs.
            SynchronizationContext callerContext = SynchronizationContext.Current;
            MessageForm form = new MessageForm(MessageText(),
                                MessageTitle(),
                                buttons,
                                icon, 
                                timeToShow);
            // ShowDialog blocks until a button, the timer or the close box ends the dialog.
            // Closing through the close box leaves DialogResult set to Cancel.
            form.ShowDialog();
            // The result is read before Dispose, which releases the form along with its timer
            // container.
            DialogResult result = form.DialogResult;
            form.Dispose();
            SynchronizationContext.SetSynchronizationContext(callerContext);
            // In OK-only mode both the visible button and the timer produce OK. In that mode only
            // the close box leads to 1.
            if (result == DialogResult.No ||
                result == DialogResult.Cancel) {
                //No or cancel was selected, cancel update
                log.Error("Execute inform failed with will retry");
                // A nonzero return reports this step as not completed to whatever runs the action.
                return 1;
            }
            //OK or Yes was selected just exit, installation can continue
            log.Info("Execute inform succeeded.");
            return 0;
        }

        public string GetName() {
            return mCmdParameters[cmdAttribute];
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so a caller's edits change what Execute
        /// reads later.
        /// </summary>
        public Dictionary<String, String> GetCmdParameters() {
            return mCmdParameters;
        }

        /// <summary>
        /// Lists type, title, text and options as raw strings. The duration is left out, and empty
        /// cmdlineparams and runasadmin values are replaced with readable text.
        /// </summary>
        public string GetCmdSummary() {
            // Log
            StringBuilder sb = new StringBuilder();
            sb.Append("    Command Details: ");
            sb.Append(cmdAttribute);
            sb.Append(" = ");
            sb.Append(GetName());
            sb.Append(", ");
            sb.Append(messageTypeAttribute);
            sb.Append(" = ");
            sb.Append(MessageType());
            sb.Append(", ");
            sb.Append(messageTitleAttribute);
            sb.Append(" = ");
            sb.Append(MessageTitle());
            sb.Append(", ");
            sb.Append(messageTextAttribute);
            sb.Append(" = ");
            sb.Append(MessageText());
            sb.Append(", ");
            sb.Append(messageOptionsAttribute);
            sb.Append(" = ");
            sb.Append(MessageOptions());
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

        /// <summary>
        /// Starts from the application icon, so an empty or unrecognized messagetype produces the
        /// same icon as none.
        /// </summary>
        private Icon GetIconFromMessageType() {
            Icon retIcon = SystemIcons.Application;
            switch (MessageType()) {
                case InformUserCmd.info:
                    retIcon = SystemIcons.Information;
                    break;
                case InformUserCmd.error:
                    retIcon = SystemIcons.Error;
                    break;
                case InformUserCmd.question:
                    retIcon = SystemIcons.Question;
                    break;
                case InformUserCmd.warning:
                    retIcon = SystemIcons.Warning;
                    break;
                case InformUserCmd.none:
                    retIcon = SystemIcons.Application;
                    break;
                case InformUserCmd.hand:
                    retIcon = SystemIcons.Hand;
                    break;
                case InformUserCmd.exclamation:
                    retIcon = SystemIcons.Exclamation;
                    break;

            }
            return retIcon;
        }

        /// <summary>
        /// An empty or unknown messageoptions value yields a single OK, the same result as ok.
        /// </summary>
        private MessageBoxButtons GetButtonsFromMessageOptions() {
            MessageBoxButtons retButtons = MessageBoxButtons.OK;
            switch (MessageOptions()) {
                case yesNo:
                    retButtons = MessageBoxButtons.YesNo;
                    break;
                case okCancel:
                    retButtons = MessageBoxButtons.OKCancel;
                    break;
                case ok:
                    retButtons = MessageBoxButtons.OK;
                    break;
            }
            return retButtons;
        }

        /// <summary>
        /// Returns the duration in seconds, or -1 when the attribute is empty or not an integer.
        /// For example, 30 becomes a 30000 ms timer in MessageForm, while abc gives -1 and no
        /// timer.
        /// </summary>
        private int MessageDuration() {
            int retInt = -1;
            // TryParse sets retInt to 0 on failure, which is why the failure branch returns -1
            // explicitly instead of returning retInt.
            bool success = Int32.TryParse(mCmdParameters[messageDurationAttribute],out retInt);
            if (success) return retInt;
            else return -1;
        }

        private String RunAsAdmin() {
            return mCmdParameters[runAsAdminAttribute];
        }

        /// <summary>
        /// Only the exact lowercase string true counts as set.
        /// </summary>
        private Boolean MustRunAsAdmin() {
            return RunAsAdmin() == "true";
        }

        private String CommandLineParams() {
            return mCmdParameters[cmdLineParamsAttribute];
        }

        private String MessageType() {
            return mCmdParameters[messageTypeAttribute];
        }

        private String MessageTitle() {
            return mCmdParameters[messageTitleAttribute];
        }

        private String MessageText() {
            return mCmdParameters[messageTextAttribute];
        }
        private String MessageOptions() {
            return mCmdParameters[messageOptionsAttribute];
        }
    }
}

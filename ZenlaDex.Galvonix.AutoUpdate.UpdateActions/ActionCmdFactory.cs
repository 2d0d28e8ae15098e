/*
 * Reads the cmd attribute of an update action XML node and returns the matching command, each
 * built from that same node.
 */
#region

using System.Xml.XPath;
using ZenlaDex.Galvonix.AutoUpdate.ActionInterfaces;

#endregion

namespace ZenlaDex.Galvonix.AutoUpdate.UpdateActions
{
    public sealed class ActionCmdFactory : IActionCmdFactory
    {
        #region IActionCmdFactory Members

        public IActionCmd CreateActionCmd(XPathNavigator actionNode)
        {
            // A null node yields null, the same result as an unknown command.
            if(actionNode == null)
            {
                return null;
            }
            string attribute = actionNode.GetAttribute("cmd", actionNode.NamespaceURI);
            switch(attribute)
            {
                case "download":
                    return new DownloadCmd(actionNode);
                case "run":
                    return new RunCmd(actionNode);
                case "inform":
                    return new InformUserCmd(actionNode);
                case "reportupdate":
                    return new ReportUpdateCmd(actionNode);
            }
            // Matching is exact and case-sensitive, so a missing attribute or "Run" also falls
            // through to null, which callers must check.
            return null;
        }

        #endregion
    }
}

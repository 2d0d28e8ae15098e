using System;
using System.Xml.XPath;
using System.Diagnostics.CodeAnalysis;

using ZenlaDex.Galvonix.AutoUpdate.ActionInterfaces;

namespace ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication
{
    /// <summary>
    /// Represents a command within a transaction supposed to be executed on a client's machine.
    /// Right now this class only acts as a glue between the Action.dll AssemblyName library and the xml document representation.
    /// </summary>
    public class UpdateAction
    {
        private XPathNavigator mActionNode;

        public UpdateAction(XPathNavigator actionNode)
        {
            // The navigator is stored, not cloned, so moves made by the caller also affect this
            // action.
            mActionNode = actionNode;
        }

        /// <summary>
        /// Retrieves the action command that the factory of the Actions.dll creates for this action element.
        /// </summary>
        /// <returns>The action command.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "We are convinced that getting a method conveys the meaning better than get property asscessor.")]
        public IActionCmd GetActionCmd()
        {
            IActionCmdFactory factory = UpdateActionsLoader.Instance.ActionCmdFactory();
            IActionCmd cmd = factory.CreateActionCmd(mActionNode);
            return cmd;
        }

        /// <summary>
        /// Marks that action as having been executed within the xml document (the command file as represented within this process).
        /// </summary>
        public void MarkAsDone()
        {
            // The navigator stays on the "pending" attribute afterwards, so get the action command
            // before marking it done. The attribute is looked up in the element's own namespace
            // URI.
            mActionNode.MoveToAttribute("pending", mActionNode.NamespaceURI);
            // Writing needs an editable navigator, such as one created from an XmlDocument.
            mActionNode.SetValue("false");
        }
    }

}

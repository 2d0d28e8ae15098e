using System.Xml.XPath;

namespace ZenlaDex.Galvonix.AutoUpdate.ActionInterfaces
{
    /// <summary>
    /// Creates the update actions; the Actions.dll holds the class that implements it.
    /// </summary>
    public interface IActionCmdFactory
    {
        /// <summary>
        /// Creates the action for an action element of the command file.
        /// </summary>
        /// <returns>The action, or null when its cmd is not known.</returns>
        IActionCmd CreateActionCmd(XPathNavigator actionNode);
    }
}

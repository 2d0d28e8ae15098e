using System;
using System.Collections.Generic;

namespace ZenlaDex.Galvonix.AutoUpdate.ActionInterfaces
{
    /// <summary>
    /// An update action of a transaction, as the Actions.dll creates it from its element in the command file.
    /// </summary>
    public interface IActionCmd
    {
        /// <summary>
        /// Runs the action.
        /// </summary>
        /// <returns>0 on success; any other value is a failure (2 asks for a restart).</returns>
        int Execute();

        /// <summary>
        /// The name of the action, its cmd attribute.
        /// </summary>
        string GetName();

        /// <summary>
        /// The attributes of the action element, by name.
        /// </summary>
        Dictionary<String, String> GetCmdParameters();

        /// <summary>
        /// A one line description of the action for the log.
        /// </summary>
        string GetCmdSummary();
    }
}

using System;
using System.Reflection;

using ZenlaDex.Galvonix.AutoUpdate.ActionInterfaces;
using System.Diagnostics.CodeAnalysis;

namespace ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication
{
    /// <summary>
    /// A singleton that allows one to pass any assembly name (in the same assembly folder path) that contains a concrete instance
    /// of the factory IActionCmdFactory.
    /// It will then create this instance via reflection and return the factory.
    /// A call to the AssemblyName Actions.dll and execution of the ActionCmdFactory within, allows for example for the execution of the IActionCmd package xxx
    /// from within the xml snippet of the command file via this code snippet:
    /// UpdateActionsLoader.Instance.ActionCmdFactory().CreateActionCmd(mActionNode).
    /// </summary>
    public sealed class UpdateActionsLoader
    {
        private Assembly mPlugin;
        private IActionCmdFactory mFactory = null;

        private UpdateActionsLoader()
        {
            string dll = Assembly.GetExecutingAssembly().Location;
            dll = dll.Substring(0, dll.IndexOf("AutoUpdateApplication.exe", StringComparison.OrdinalIgnoreCase)) + "Actions.dll";
            mPlugin = Assembly.LoadFrom(dll);
            mFactory = (IActionCmdFactory)mPlugin.CreateInstance("ZenlaDex.Galvonix.AutoUpdate.UpdateActions.ActionCmdFactory");
        }

        public static UpdateActionsLoader Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new UpdateActionsLoader();
                    }
                }
                return instance;
            }
        }

        static volatile UpdateActionsLoader instance;
        static object syncRoot = new Object();

        /// <summary>
        /// Returns the factory of update actions.
        /// </summary>
        /// <returns>The factory in the Actions.dll.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Factory", Justification = "Not used to semantically relate to the Factory Pattern.")]
        public IActionCmdFactory ActionCmdFactory()
        {
            return mFactory;
        }
    }
}

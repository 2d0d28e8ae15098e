/*
 * Runs a single-instance Windows Forms tray application that reads an XML console configuration,
 * merges plug-in folders found on disk into that configuration, and starts each listed
 * integration. Main builds the container on the UI thread, where the constructor validates the
 * configuration file, sets up log4net from it, reads and checks the integration list, and wires
 * the tray menu. A worker thread then builds the framework's queues, adapters and command handlers
 * and loads each integration, while the main thread runs the message loop. m_Integrations is
 * shared by the forms, the worker thread and the exit handler. Fatal setup errors end the process
 * through Environment.Exit with one of the negative codes from Constants.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ZenlaDex.Galvonix.GalvonixFramework;
using log4net;
using log4net.Config;
using Microsoft.Win32;
using ZenlaDex.Utilities;


namespace ZenlaDex.Galvonix.GalvonixConsole
{
    /// <summary>
    /// The main class of the GALVONIX Console
    /// </summary>
    /// <remarks>
    /// The GALVONIX Console loads and manages all IMPAX-PACS integrations.  
    /// The GALVONIX Console is the data path engine.
    /// </remarks>
    public sealed class IntegrationContainer : IDisposable
    {
        /// <summary>
        /// Platform invoke declarations, kept in a nested class so the native entry point is
        /// reachable only from this container.
        /// </summary>
        internal static class NativeMethods
        {
            /// <summary>
            /// Returns a native icon handle taken from the given executable at the given zero-based
            /// icon index; AppIcon wraps the result with Icon.FromHandle.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr ExtractIcon(IntPtr hInst, String lpszExeFileName, UInt32 nIconIndex);
        }

        #region private members

        /// <summary>
        /// One static logger, named after this type, shared by the static and instance members; it
        /// only takes its settings from the console file once the constructor has called
        /// XmlConfigurator.
        /// </summary>
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// The tray menu handlers replace these two forms, so each field holds only the most
        /// recently created instance; Dispose releases that one.
        /// </summary>
        private AboutForm m_AboutForm;
        private ConfigureForm m_ConfigureForm;
        private SysTrayView m_SysTrayView;
        /// <summary>
        /// Static cache filled on first read of AppIcon, so the icon is extracted from the
        /// executable at most once per process.
        /// </summary>
        private static Icon m_AppIcon;

        /// <summary>
        /// Points to GalvonixConsole.xml beside the executable. That one file serves as the console
        /// configuration, as the log4net settings and as the file ConfigureForm edits.
        /// </summary>
        private FileInfo m_ConsoleConfigFile;
        /// <summary>
        /// Holds Integration objects built from the saved configuration; it is set in the
        /// constructor before the worker thread starts and is not reassigned afterwards.
        /// </summary>
        private ArrayList m_Integrations;
        
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private ModuleRegistrar m_ModuleRegistrar;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private TPSocketServer m_TPSocketServer;
        /// <summary>
        /// The framework objects are created together in StartGALVONIXFramework on the worker
        /// thread; the fields keep them referenced for the life of the container.
        /// </summary>
        private TPRequestQueue m_TPRequestQueue;
        private TPResponseQueue m_TPResponseQueue;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private TPProxyCommandHandler m_TPProxyCommandHandler;
        private ImpaxCSAdapter m_ImpaxCSAdapter;
        private PacsSocketAdapter m_PacsSocketAdapter;
        private PacsProxyCommandHandler m_PacsProxyCommandHandler;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private CommandProcessor m_CommandProcessor;
        #endregion

        #region construction / initialization

        /// <summary>
        /// Constructor
        /// </summary>
        public IntegrationContainer()
        {
            // Checked before anything else, so a second copy leaves with code -1 without reading,
            // rewriting or watching the configuration file.
            if (!Only1ProcessRunning)
            {
                Environment.Exit(Constants.ONLY_1_RUNNING);
            }
            
            // the configuration file must be named "GalvonixConsole.xml"
            m_ConsoleConfigFile = new FileInfo(Path.Combine(DirectoryContainingCallingAssembly, "GalvonixConsole.xml"));
            
            // log the process configuration
            LoadConsoleConfiguration(m_ConsoleConfigFile);
            // Runs after LoadConsoleConfiguration has confirmed that the file exists and parses,
            // so log4net never receives a missing or malformed file; the watch reloads the logging
            // settings when the file changes.
            XmlConfigurator.ConfigureAndWatch(m_ConsoleConfigFile);
                                
            // ensure that all integrations are valid
            FindAndCheckAllIntegrations();
            
            // construct the console's system tray icon
            m_SysTrayView = new SysTrayView(ProcessName, true, AppIcon);

            // construct the console's about form
            m_AboutForm = new AboutForm(ProcessName, GALVONIXVersion, m_Integrations);

            // construct the console's configuration form
            m_ConfigureForm = new ConfigureForm(ProcessName, m_ConsoleConfigFile);
            
            // handle the system tray icon's events
            m_SysTrayView.About += new SysTrayView.RunEventHandler(SysTrayView_About);
            // The tray handlers run on the UI thread once Run starts the message loop.
            m_SysTrayView.Exit += new SysTrayView.RunEventHandler(SysTrayView_Exit);
            m_SysTrayView.Configure += new SysTrayView.RunEventHandler(SysTrayView_Configure);
        }
        #endregion


        #region the Main method

        /// <summary>
        /// The Main entry point for IMPAX-PACS integrations
        /// </summary>
        /// <param name="args">Executable Arguments; "-exit" stops all running consoles</param>
        [STAThread]
        private static void Main(string[] args)
        {
            // After killing the others, KillGALVONIXConsoles also exits this process, so "-exit" never
            // goes on to start a console.
            if (args.Length > 0 && args[0] == "-exit")
            {
                m_Log.Info("Killing All GALVONIX Consoles");
                KillGALVONIXConsoles();
            }
            // Any fatal configuration problem ends the process inside this constructor, so the
            // threads below start only with a checked integration list.
            IntegrationContainer console = new IntegrationContainer();
            // Loading runs on a separate thread so the tray icon and its menu respond while
            // integrations are still being loaded; each integration's icon appears as it finishes.
            Thread startIntegrations = new Thread(console.StartFrameWorkAndIntegrations);
            startIntegrations.Start();
            // Blocks until SysTrayView_Exit calls Application.Exit.
            console.Run();
        }

        /// <summary>
        /// The framework is built before any integration loads, so its queues and handlers already
        /// exist when integrations start.
        /// </summary>
        private void StartFrameWorkAndIntegrations()
        {
            StartGALVONIXFramework();
            StartAllIntegrations();
        }

        #endregion

        #region public Methods
        /// <summary>
        /// Executes the GALVONIX Console/IMPAX-PACS Integration
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        private void Run()
        {
            // Runs a message loop with no main form, so the application lives only through the
            // tray icon until Application.Exit is called.
            System.Windows.Forms.Application.Run();
        }
        #endregion
      
        #region private methods
        /// <summary>
        /// Kill All the GALVONIX Consoles
        /// </summary>
        private static void KillGALVONIXConsoles()
        {
            // Matches by this executable's process name, so the list includes the current process
            // and any other copy started from a file with the same name.
            Process[] p =
                Process.GetProcessesByName(ProcessName);
            foreach (Process pr in p)
            {
                // kill every other running console, then terminate this one
                if (pr.Id != System.Diagnostics.Process.GetCurrentProcess().Id)
                {
                    pr.Kill();
                }
            }
            Environment.Exit(Constants.PROCESS_SELF_TERMINATE);
        }
        
        /// <summary>
        /// Validates the console file and ends the process on failure: a missing file exits with
        /// -2, malformed XML with -3, and any other load error with -4. The returned document is
        /// not used by the constructor; GetIntegrations loads the file again.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static XmlDocument LoadConsoleConfiguration(FileInfo consoleConfigFile)
        {
            // make sure the config file exists
            if (!consoleConfigFile.Exists)
            {
                // LogAndExit does not return, so a missing file never reaches the Load call below.
                LogAndExit(Constants.CONFIG_DOES_NOT_EXIST, "Configuration file {0} does not " + 
                    "exist.  Exiting {1}.", consoleConfigFile.FullName, ProcessName);

            }
            
            XmlDocument consoleDoc = new XmlDocument();
            
            try
            {
                // With no resolver, external entities and DTDs named in the file are not fetched
                // while it loads.
                consoleDoc.XmlResolver = null;
                consoleDoc.Load(consoleConfigFile.FullName);
            }
            catch (XmlException xe)
            {
                m_Log.Error("XmlException: " + xe.Message + xe.StackTrace);
                LogAndExit(Constants.INVALID_CONFIG_FILE, "Configuration file {0} is not a " + 
                    "valid XML file.  Exiting {1}.", consoleConfigFile.FullName, 
                    ProcessName);
            }
            catch (Exception e)
            {
                m_Log.Error("Exception: " + e.Message + e.StackTrace);
                LogAndExit(Constants.LOAD_CONFIG_FAILED, "Caught exception when loading {0}." + 
                    "  Exiting {1}.\n{2}: {3}\n{4}", 
                    consoleConfigFile.FullName, ProcessName, e.GetType(), e.Message, 
                    e.StackTrace);
            }

            // Reached only after a successful load, because every catch path ends the process.
            return consoleDoc;
        }
        
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void FindAndCheckAllIntegrations()
        {
            // Any exception raised while reading, merging or saving the integration list, such as
            // an Integration element without a required attribute, is caught below and ends the
            // process with code -4.
            try
            {
                m_Log.DebugFormat("{0} starting", ProcessName);
                m_Log.DebugFormat("Version: {0}", GALVONIXVersion);

                // find all the integrations listed in the console configuration 
                // file and copy their name/properties to the Integrations ArrayList
                // Note that this is a shallow copy.  If an integration is changed, 
                // it will be changed for both lists.  And changes made to the 
                // properties of an integration do not get reflected in the 
                // configuration file.                
                m_Integrations = GetIntegrations(m_ConsoleConfigFile);
                
                // make sure none of the integration names are duplicated
                foreach (Integration integration in m_Integrations)
                {
                    // Each pair is compared in both directions, so n integrations take n × (n − 1)
                    // comparisons; the first duplicate found stops the process.
                    string name = integration.Name;

                    foreach (Integration integration2 in m_Integrations)
                    {
                        // Reference equality skips only the entry being checked, so two distinct
                        // entries with identical names still collide.
                        if (integration == integration2)
                        {
                            continue;
                        }

                        // The check ignores case, so "Alpha" and "ALPHA" count as the same name
                        // and stop startup with code -5.
                        if (String.Compare(name, integration2.Name,
                            StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // red alert, duplicate name, so inform the user
                            MessageBox.Show(String.Format(
                                CultureInfo.InvariantCulture,"Integration name \"{0}\"" + 
                                " is not unique.", name), ProcessName);

                            //we can't continue unless all names are unique
                            Environment.Exit(Constants.INTEGRATION_NOT_UNIQUE);
                        }
                    }

                    // Logged only for names that passed the uniqueness check against every other
                    // entry.
                    m_Log.InfoFormat("{0} version: {1}", integration.Name, integration.Version);
                }
            }
            catch (Exception e)
            {
                // Note that Environment.Exit for a duplicate name is called inside this try block.
                m_Log.Error("Exception: " + e.Message + e.StackTrace);
                LogAndExit(Constants.LOAD_CONFIG_FAILED, "Caught exception when loading {0}." + 
                    "  Exiting {1}.\n{2}: {3}\n{4}", 
                    m_ConsoleConfigFile.FullName, ProcessName, e.GetType(), e.Message, 
                    e.StackTrace);
            }

        }

        /// <summary>
        /// Loads the console file, merges in the plug-in folders found on disk, and builds the list
        /// from the merged document rather than from the file as first read.
        /// </summary>
        private static ArrayList GetIntegrations(FileInfo configFile)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            // This is a second load of the file, which has already been parsed once in
            // LoadConsoleConfiguration.
            document.Load(configFile.FullName);

            // first, we need to check the GII directory for name conflicts, before doing any more processing.
            // GII conflict is found by matching the GII plugin(integration) id
            AddGIIPluginsToConfigFile(document,configFile);

            // Any entries just prepended by the merge come first in the returned list, and so also
            // in the startup and tray order.
            ArrayList integrations = GetIntegrationList(document);

            return integrations;
        }

        //Add the GII integrarions which are not already present to the console config file
        private static void AddGIIPluginsToConfigFile(XmlDocument document, FileInfo configFile)
        {
            // Returns null when the registry gives a path that lacks the expected folder text; the
            // merge is then skipped and the file is not rewritten.
            string gii_plugins_dir = GetGIIPluginsDir();
            if (gii_plugins_dir == null)
            {
                return; //GII not installed, nothing to do 
            }
            // The folder from GetGIIPluginsDir is not checked for existence here; a missing folder
            // surfaces as the DirectoryNotFoundException caught below.
            DirectoryInfo plugins_core = new DirectoryInfo(gii_plugins_dir);
            DirectoryInfo[] gii_plugins = null;
            try
            {
                // Plug-in folders must start with GII_, and the match is made on this one level
                // only.
                gii_plugins = plugins_core.GetDirectories("GII_*");    //only process directories with name starting with GII_
            }
            catch (DirectoryNotFoundException)
            {
                return;//nothing to do
            }



            // From here on, the pruned and extended document is always saved back over the console
            // file, even when no entry changed.
            XmlNode integrationsNode = document.SelectSingleNode("/Configuration/Integrations");
            // check PacsPlugins - remove an integration element if xml file is missing 
            XmlNodeList plugins = document.SelectNodes("/Configuration/Integrations/Integration");
            // Entries are removed while walking the list from the end toward the start.
            for (int i = plugins.Count - 1; i >= 0; i--)
            {
                // Every Integration element must carry config and type attributes; when one is
                // missing, reading Value throws, and the exception ends startup through
                // FindAndCheckAllIntegrations.
                string path = plugins[i].Attributes["config"].Value;
                string type = plugins[i].Attributes["type"].Value;
                // Only GII entries (GII and GII+GALVONIX) are pruned when their file is gone, so that
                // a plug-in deleted from the client folder drops out of the saved configuration;
                // other types are kept even if their file is missing. A relative path is the
                // console's own folder's, as when the integrations load.
                if (type.StartsWith("GII", StringComparison.Ordinal) && !File.Exists(Path.Combine(DirectoryContainingCallingAssembly, path)))
                {
                    plugins[i].ParentNode.RemoveChild(plugins[i]);
                }
            }

            // Each plug-in folder is expected to hold a file named after the folder: for the
            // folder GII_Foo that is GII_Foo\GII_Foo.xml.
            foreach (DirectoryInfo plugin_dir in gii_plugins)
            {
                string plugin_name = plugin_dir.Name;
                // The folder name here is the full path from DirectoryInfo, so the config value
                // written below is an absolute path, and the prune step checks it as-is, since
                // Path.Combine keeps a rooted second path.
                string plugin_config_file_path = plugin_dir.FullName + Path.DirectorySeparatorChar + plugin_name + ".xml";
                if (!File.Exists(plugin_config_file_path))
                {
                    m_Log.Info("Could not find the plugin's configuration file at " + plugin_config_file_path);
                    continue;
                }
                m_Log.Debug("Will look for the plugin configuration file at " + plugin_config_file_path);
                string id, name, version, interface_type;
                // A plug-in file that fails to parse is logged and skipped; the other folders are
                // still processed.
                bool check_id_name_result = CheckGIIPlugin(plugin_config_file_path,
                                                               out id,
                                                               out name,
                                                               out version,
                                                               out interface_type);
                if (check_id_name_result)
                {
                    // Entries are matched by id, not by folder or name, so a plug-in already
                    // listed under its id is not added again, and its existing attributes stay
                    // unchanged.
                    if (!ContainsIntegration(document, id))
                    {
                        
                        // create the integration xml element and add it to the xml doc
                        XmlNode newIntegration = document.CreateNode(XmlNodeType.Element, "Integration", null);
                        XmlAttribute typeAttribute = document.CreateAttribute("type");
                        typeAttribute.Value = interface_type;
                        newIntegration.Attributes.Append(typeAttribute);
                        XmlAttribute idAttribute = document.CreateAttribute("id");
                        idAttribute.Value = id;
                        newIntegration.Attributes.Append(idAttribute);
                        XmlAttribute nameAttribute = document.CreateAttribute("name");
                        nameAttribute.Value = name;
                        newIntegration.Attributes.Append(nameAttribute);
                        XmlAttribute versionAttribute = document.CreateAttribute("version");
                        versionAttribute.Value = version;
                        newIntegration.Attributes.Append(versionAttribute);
                        XmlAttribute configAttribute = document.CreateAttribute("config");
                        configAttribute.Value = plugin_config_file_path;
                        newIntegration.Attributes.Append(configAttribute);
                        // Prepending places new plug-ins ahead of the entries that were already in
                        // the file.
                        integrationsNode.PrependChild(newIntegration);
                    }
                }            
                else
                {
                    m_Log.Info("Could not load the plugin's configuration file at " + plugin_config_file_path);
                }
            }
            //save the updated xml doc over the source config file
            document.Save(configFile.FullName);
        }

        /// <summary>
        /// Each entry must have name, config, version and type attributes; its id is not read here.
        /// </summary>
        private static ArrayList GetIntegrationList(XmlDocument document)
        {
            ArrayList integrations = new ArrayList();
            foreach (XmlNode integrationNode in
                document.SelectNodes("/Configuration/Integrations/Integration"))
            {
                string name = integrationNode.Attributes["name"].Value;
                string file = integrationNode.Attributes["config"].Value;
                string version = integrationNode.Attributes["version"].Value;
                string type = integrationNode.Attributes["type"].Value;
                // A relative config path is taken relative to the executable's folder, matching
                // the rule the prune step uses.
                if (!Path.IsPathRooted(file))
                {
                    file = Path.Combine(DirectoryContainingCallingAssembly, file);
                }
                FileInfo configFileInfo = new FileInfo(file);
                
                // The Integration object is only constructed here; loading happens later on the
                // worker thread in StartAllIntegrations.
                Integration integration = new Integration(configFileInfo, type, 
                    name, version);
                integrations.Add(integration);
            }
            return integrations;
        }

        /// <summary>
        /// The construction order follows the dependencies: the queues come first, since both the
        /// proxy handler and the command processor take them, and both adapters precede
        /// PacsProxyCommandHandler.
        /// </summary>
        private void StartGALVONIXFramework()
        {
            // The request and response queues are shared by TPProxyCommandHandler and
            // CommandProcessor, which must receive these same instances.
            m_TPRequestQueue = new TPRequestQueue();
            m_TPResponseQueue = new TPResponseQueue();

            m_TPProxyCommandHandler = new TPProxyCommandHandler(m_TPRequestQueue,
                m_TPResponseQueue);

            m_ImpaxCSAdapter = new ImpaxCSAdapter();
            m_PacsSocketAdapter = new PacsSocketAdapter();

            m_PacsProxyCommandHandler = new PacsProxyCommandHandler(m_ImpaxCSAdapter,
                m_PacsSocketAdapter);

            // CommandProcessor joins both queues to the PACS-side handler built just above.
            m_CommandProcessor = new CommandProcessor(
                m_TPRequestQueue, m_TPResponseQueue, m_PacsProxyCommandHandler);

            // Created last, after every handler and queue it could reach already exists.
            m_TPSocketServer = new TPSocketServer();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void StartAllIntegrations()
        {
            // The outer catch logs any failure in the loop itself; the per-integration failures
            // are caught inside.
            try
            {
                // startup all the Integrations
                foreach (Integration integration in m_Integrations)
                {
                    // declare and initialize with default values
                    bool licensed = false;
                    bool isIntegrationLoaded = false;
                    
                    // Each integration is guarded separately, so one that throws is shown as not
                    // loaded and the loop goes on to the next.
                    try
                    {
                        // call method GetAdapters to get the TP and Pacs adapters
                        ITPAdapter tpAdapter;
                        IPacsAdapter pacsAdapter;
                        GetAdapters(integration.ConfigFileInfo,
                            out tpAdapter, out pacsAdapter);
                        
                        // load the integrations and get the load status in isIntegrationLoaded
                        isIntegrationLoaded = integration.Load();
                        // Set only when both GetAdapters and Load return without throwing; any
                        // exception leaves it false and produces the "Invalid license" log entry.
                        licensed = true;
                    }
                    catch (Exception e)
                    {
                        m_Log.Error("Caught exception when loading the " 
                            + integration.Name + " integration" +
                            " with configuration file \"" 
                            + integration.ConfigFileInfo.FullName + "\":", e);

                        

                        // The tray therefore shows this integration as not loaded.
                        isIntegrationLoaded = false;
                    }
                    
                    // log
                    if (!licensed)
                    {
                        m_Log.DebugFormat("Invalid license for {0}", 
                            integration.Name);
                    }
                    else
                    {
                        if (isIntegrationLoaded)
                        {
                            m_Log.DebugFormat("Loaded integration for {0}",
                                integration.Name);
                        }
                        else
                        {
                            m_Log.DebugFormat("Could not load integration for {0}",
                                integration.Name);
                        }
                    }
                    
                    // add a corresponding icon in the systray
                    lock (m_SysTrayView)
                    {
                        // Locked because this runs on the worker thread while the UI thread
                        // handles the tray; the icon shows loaded only when licensed is true and
                        // Load returned true.
                        m_SysTrayView.AddIntegration(integration.Name, 
                            (licensed ? isIntegrationLoaded : false));
                    }
                }
            }
            catch (Exception e)
            {
                m_Log.Error(e);
            }
        }

        /// <summary>
        /// Reads the integration file element by element to its end. The switch takes no action on
        /// any element, and a parse error is logged and not rethrown, so a malformed file does not
        /// make the caller treat the integration as failed.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void GetAdapters(FileInfo configFileInfo, 
            out ITPAdapter tpAdapter, out IPacsAdapter pacsAdapter)
        {
            // initialize the out parameters
            tpAdapter = null;
            pacsAdapter = null;
			
            string configFilePath = configFileInfo.FullName;
            
            // open XML configuration file for the integration
            XmlTextReader configReader = null;
            try
            {
                // Entity resolution is switched off as in the other loaders, so the reader does
                // not fetch external resources.
                configReader = new XmlTextReader(configFilePath);
                configReader.XmlResolver = null;
                
                // read the XML
                while (configReader.Read())
                {
                    if (configReader.NodeType == XmlNodeType.Element)
                    {
                        string nodeName = configReader.Name;

                        switch (nodeName)
                        {
                            case "GALVONIX":
                                break;
                            case "PLUGIN":
                                break;
                            default:
                                break;
                        }
                    }
                }

            }
            catch (Exception e)  //Exceptions parsing the config file
            {
                // The message includes the full path and the stack trace, so the log shows which
                // integration file failed to parse.
                string str = "Exception caught while reading the file:" 
                    + configFilePath + " \n";
                str += e.Message + " " + e.StackTrace + ".\nCheck the file format.";
                m_Log.Error(str);

                // The finally block still closes the reader on this early return.
                return;
            }
            finally 
            { 
                if (configReader != null)
                {
                    configReader.Close();
                }
            }
        }
           

        /// <summary>
        /// Resolves the folder of the assembly that calls the getter; every caller is inside this
        /// class, so this gives the executable's own folder, which is used for the console file and
        /// for relative plug-in paths.
        /// </summary>
        private static string DirectoryContainingCallingAssembly
        {
            get
            {
                // CodeBase is a file URI; LocalPath turns it into a plain path before the file
                // name is stripped.
                return Path.GetDirectoryName((new Uri(Assembly.GetCallingAssembly().CodeBase)).LocalPath);
            }
        }
        
        /// <summary>
        /// Logs with the invariant culture and ends the process, so it never returns to its caller;
        /// code after a call to it runs only when it was not called.
        /// </summary>
        private static void LogAndExit(int exit_code, string format, params object[] args)
        {
            m_Log.InfoFormat(CultureInfo.InvariantCulture, format, args);
            m_Log.InfoFormat(CultureInfo.InvariantCulture, "Exiting with exit code {0}", 
                exit_code);
            // Exit codes come from Constants and are all negative.
            System.Environment.Exit(exit_code);
        }
        
        /// <summary>
        /// Uses an exact, case-sensitive match on the id attribute. An Integration element without
        /// an id makes Value throw, which ends startup through FindAndCheckAllIntegrations.
        /// </summary>
        private static bool ContainsIntegration(XmlDocument document, string id)
        {
            foreach (XmlNode integrationNode in 
                document.SelectNodes("/Configuration/Integrations/Integration"))
            {
                string existingId = integrationNode.Attributes["id"].Value;
                // The plug-in id read by CheckGIIPlugin is compared with the ids already in the
                // document, including those added earlier in the same merge.
                if (existingId == id)
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Parses a plug-in file and reports its id, name, version and type. It returns true
        /// whenever the whole file reads without an exception, even if no PLUGIN element was found,
        /// and then the outputs stay empty strings.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static bool CheckGIIPlugin(string pluginConfigFilePath,      
            out string id,            
            out string name,            
            out string version,
            out string type)
        {
            XmlTextReader pluginReader = null;
            
            // initialize out parameters
            id = "";
            name = "";
            version = "";
            type = "";
            
            try
            {
                pluginReader = new XmlTextReader(pluginConfigFilePath);
                pluginReader.XmlResolver = null;
                
                // read the XML
                while (pluginReader.Read())
                {
                    if (pluginReader.NodeType == XmlNodeType.Element)
                    {
                        switch (pluginReader.Name)
                        {
                            case "PLUGIN":
                                {
                                    // Attributes are read from the PLUGIN element itself by moving
                                    // the reader onto each one in turn.
                                    pluginReader.MoveToAttribute("id");
                                    id = pluginReader.Value;
                                    pluginReader.MoveToAttribute("name");
                                    name = pluginReader.Value;
                                    pluginReader.MoveToAttribute("version");
                                    version = pluginReader.Value;
                                    // Whichever of PLUGIN or GALVONIX is read last decides the
                                    // type, because PLUGIN resets it to "GII": GALVONIX after
                                    // PLUGIN gives "GII+GALVONIX", and GALVONIX before PLUGIN
                                    // gives "GII".
                                    type = "GII";
                                    pluginReader.MoveToElement();
                                }
                                break;
                            // A GALVONIX element anywhere in the file upgrades the type to "GII+GALVONIX",
                            // whichever order it appears in relative to PLUGIN.
                            case "GALVONIX":
                                type = "GII+GALVONIX";
                                break;
                            default:
                                break;
                        }
                    }
                }
                // Reached only when the reader reaches the end of the file without an exception.
                return true;
            }
            catch (Exception e) //Exceptions parsing the config file
            {
                string str = "Exception caught while reading the file:" 
                    + pluginConfigFilePath + " \n";
                str += e.Message + " " + e.StackTrace + ".\nCheck the file format.";
                m_Log.Error(str);
                
                // The caller logs the skipped folder and goes on to the next.
                return false;
            }
            finally
            {
                if (pluginReader != null)
                {
                    pluginReader.Close();
                }
            }
        }

        /// <summary>
        /// Finds the plug-in folder from the shell open command registered under HKEY_CLASSES_ROOT,
        /// and falls back to a fixed folder under Program Files when that key is missing.
        /// </summary>
        private static string GetGIIPluginsDir()
        {
            using (RegistryKey classesRoot = Registry.ClassesRoot)
            {
                // A null key means the command is not registered, so the fixed default folder is
                // used.
                RegistryKey commandKey = classesRoot.OpenSubKey("ZenlaDex\\shell\\open\\command");
                if (commandKey == null)
                {
                    //IMPAX Client is not installed, so default it to known dir's
                    if (OsInfo.getOSArchitecture() == 64)
                    {
                        // On a 64-bit system the default is taken under the 32-bit Program Files
                        // folder.
                        return System.Environment.GetEnvironmentVariable("ProgramFiles(x86)") + "\\Quatenex\\IMPAX Client Plugins\\";
                    }
                    return System.Environment.GetEnvironmentVariable("ProgramFiles") + "\\Quatenex\\IMPAX Client Plugins\\";
                }

                using (commandKey)
                {
                    // Reads the key's default value; a missing or non-string value makes the Trim
                    // call below throw, which ends startup through FindAndCheckAllIntegrations.
                    string gii_plugins_dir = (string) commandKey.GetValue("");
                    char[] quote = { '\"' };
                    // Strips only leading and trailing double quotes, so a quoted executable path
                    // becomes a plain one before the search.
                    gii_plugins_dir = gii_plugins_dir.Trim(quote);
                    // Keeps everything before "IMPAX Client" and appends "IMPAX Client Plugins\",
                    // e.g. C:\Apps\IMPAX Client\client.exe becomes C:\Apps\IMPAX Client Plugins\.
                    // A path without that text names no plug-ins folder.
                    int client_index = gii_plugins_dir.IndexOf("IMPAX Client", StringComparison.OrdinalIgnoreCase);
                    if (client_index == -1)
                    {
                        return null;
                    }
                    gii_plugins_dir = gii_plugins_dir.Substring(0, client_index) + @"IMPAX Client Plugins\";
                    return gii_plugins_dir;
                }
            }
        }

        /// <summary>
        /// Unload failures are swallowed so that each integration gets its unload attempt and the
        /// application still exits.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void SysTrayView_Exit()
        {
            foreach (Integration integration in m_Integrations)
            {
                try
                {
                    // Runs on the UI thread, while the worker thread may still be starting
                    // integrations if Exit is chosen early.
                    integration.Unload();
                }
                catch (Exception)
                {
                }
            }
            // Ends the message loop, so Run returns and Main finishes.
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// A new form is built on each click, so it reflects the current integration list and
        /// replaces the reference to any earlier one.
        /// </summary>
        private void SysTrayView_About()
        {
            m_AboutForm = new AboutForm(ProcessName, GALVONIXVersion, 
                m_Integrations);

            m_AboutForm.Show();
        }

        private void SysTrayView_Configure()
        {
            // Built on each click from the same console file, so it reads the file's current
            // contents.
            m_ConfigureForm = new ConfigureForm(ProcessName, m_ConsoleConfigFile);
            m_ConfigureForm.Show();
        }
        #endregion

        #region properties
        /// <summary>
        /// Lazily extracts the first icon embedded in the running executable.
        /// </summary>
        private static Icon AppIcon
        {
            get
            {
                if (m_AppIcon == null)
                {
                    // Icon index 0 selects the first icon in the executable.
                    m_AppIcon = Icon.FromHandle(
                        NativeMethods.ExtractIcon(
                        Process.GetCurrentProcess().Handle,
                        Application.ExecutablePath, 
                        0));
                }

                return m_AppIcon;
            }
        }
        
        /// <summary>
        /// True only when this process is the single one with its name, since GetProcessesByName
        /// counts the current process too.
        /// </summary>
        private static bool Only1ProcessRunning
        {
            get
            {
                // A count of 2 or more means another copy is already running.
                return (Process.GetProcessesByName(ProcessName).Length == 1);
            }
        }

        /// <summary>
        /// Read from the running process, so renaming the executable changes the name used for the
        /// single-instance check, for -exit and for the window titles.
        /// </summary>
        private static string ProcessName
        {
            get
            {
                return Process.GetCurrentProcess().ProcessName;                
            }
        }

        /// <summary>
        /// The assembly version as text; if it cannot be read, the error is logged and a
        /// placeholder text is returned, so startup and the About form carry on.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static string GALVONIXVersion
        {
            get
            {
                try
                {
                    // GetCallingAssembly here resolves to the assembly of the method reading the
                    // property, which in this class is the console's own assembly.
                    return (Assembly.GetCallingAssembly().GetName().Version.ToString());
                }
                catch (Exception err)
                {
                    m_Log.Error("Error reading Version", err);
                    return "Check version info";
                }
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the two forms and the tray view held in the fields; earlier form instances
        /// replaced by the menu handlers are not reached from here.
        /// </summary>
        public void Dispose()
        {
            m_AboutForm.Dispose();
            m_ConfigureForm.Dispose();
            m_SysTrayView.Dispose();
        }

        #endregion
    }
}

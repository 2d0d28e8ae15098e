namespace ZenlaDex.Galvonix.GalvonixConsole
{
    /// <summary>
    /// This class defines the exit codes of the galvonix console.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// constant -1 to indicate that another galvonix console process is already running
        /// </summary>
        public const int ONLY_1_RUNNING = -1;

        /// <summary>
        /// constant -2 to indicate that the config file is missing - running on the galvonix console
        /// </summary>
        public const int CONFIG_DOES_NOT_EXIST = -2;

        /// <summary>
        /// constant -3 to indicate that the config file is invalid - running on the galvonix console
        /// </summary>
        public const int INVALID_CONFIG_FILE = -3;

        /// <summary>
        /// constant -4 to indicate that loading the configuration file failed - running on the galvonix console
        /// </summary>
        public const int LOAD_CONFIG_FAILED = -4;

        /// <summary>
        /// constant -5 to indicate that the integration name is not unique - 
        /// running on the galvonix console
        /// </summary>
        public const int INTEGRATION_NOT_UNIQUE = -5;

        /// <summary>
        /// constant -6 to indicate that the galvonix console process terminated itself
        /// </summary>
        public const int PROCESS_SELF_TERMINATE = -6;
    }
    
}

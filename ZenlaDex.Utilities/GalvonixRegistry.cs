using Microsoft.Win32;

namespace ZenlaDex.Utilities
{
    /// <summary>
    /// Reads the settings of the GALVONIX client from the registry.
    /// </summary>
    public class GalvonixRegistry
    {
        private const string GALVONIXCLIENTKEY = "Software\\Quatenex\\Healthcare\\GALVONIXClient";

        /// <summary>
        /// Returns a string value under HKLM\Software\Quatenex\Healthcare\GALVONIXClient.
        /// </summary>
        /// <param name="name">The name of the value</param>
        /// <returns>The value, or null when the key or the value does not exist.</returns>
        public string GetRegValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GALVONIXCLIENTKEY))
            {
                if (key == null)
                {
                    return null;
                }
                return key.GetValue(name) as string;
            }
        }
    }
}

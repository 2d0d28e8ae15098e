using System;

namespace ZenlaDex.Utilities
{
    /// <summary>
    /// Facts about the operating system.
    /// </summary>
    public static class OsInfo
    {
        /// <summary>
        /// The operating system's architecture in bits.
        /// </summary>
        /// <returns>64 on a 64-bit operating system, else 32.</returns>
        public static int getOSArchitecture()
        {
            return Environment.Is64BitOperatingSystem ? 64 : 32;
        }
    }
}

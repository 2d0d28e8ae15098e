/*
 * Expands bracketed tokens in action attributes into values specific to this machine.
 * ReplacePlaceholders looks up every value on each call, from the registry and from fixed paths,
 * then replaces each token in turn. The action constructors call it for their src and dst
 * attributes. A value that resolves to null or empty deletes its token, because String.Replace
 * with a null or empty replacement removes each match.
 */
using System;
using Microsoft.Win32;

namespace ZenlaDex.Galvonix.AutoUpdate.UpdateActions {
    public sealed class Placeholders
    {
		// Make constructor private to prevent instantiation of this utility class.
		private Placeholders()
		{
		}
		
        /// <summary>
        /// Replaces all known placeholders in the source string
        /// and returns the source string
        /// </summary>
        internal static String ReplacePlaceholders(String src) {
            // The action constructors pass GetAttribute results, which are empty strings rather
            // than null when the attribute is missing.
            String replacedString = src;

            String updateUri = GetUpdateUri();
            String galvonixInstallDir = GetInstallDir();
            String impaxExec = GetImpaxExecutable();
            String impaxPath = GetImpaxParentDir();
            String updateService = GetUpdateService();

            // The replacements run one after another, so if a resolved value contains a later
            // token, that token is expanded too.
            replacedString = replacedString.Replace("[UPDATE_URI]", updateUri);
            replacedString = replacedString.Replace("[GALVONIX_INSTALLDIR]", galvonixInstallDir);
            replacedString = replacedString.Replace("[UPDATE_SERVICE]", updateService);
            replacedString = replacedString.Replace("[IMPAX_START]", impaxExec);
            replacedString = replacedString.Replace("[IMPAX_FOLDER]", impaxPath);

            return replacedString;
        }

        /// <summary>
        /// Always empty, so [UPDATE_SERVICE] is simply removed from the text.
        /// </summary>
        private static String GetUpdateService() {
            return string.Empty;
        }

        private static String GetInstallDir() {
            return "C:\\Program Files\\Quatenex\\GALVONIXClient\\INSTALLER";
        }
        private static String GetImpaxExecutable() {
            // The parent folder keeps its trailing backslash, so the relative part appends
            // directly. A null parent concatenates as empty, leaving only the relative path.
            return GetImpaxParentDir() + "IMPAX Client\\AppStart.exe";
        }

        private static String GetUpdateUri() {
            String serverURL = string.Empty;
            // Null when the key or the named value is missing; the check below treats that like a
            // value without the command file's name.
            String uri = GetRegistryValue("UpdateUri");
            // an uri without the command file's name gives none
            int index = (uri == null) ? -1 : uri.IndexOf("/UpdateCmds.xml",StringComparison.OrdinalIgnoreCase);
            if (index != -1) {
                // Keeps the text before the slash, so a value of X/UpdateCmds.xml becomes X; the
                // match ignores case.
                serverURL = uri.Substring(0, index);
            }
            return serverURL;
        }

        private static String GetImpaxParentDir() {
             
            RegistryKey classesRoot = Registry.ClassesRoot;
            using (classesRoot) {
                RegistryKey appKey = classesRoot.OpenSubKey("ZenlaDex\\shell\\open\\command");
                if (appKey != null) {
                    using (appKey) {
                        // Reads the key's unnamed default value, which holds the registered open
                        // command.
                        String progLocation = (string)appKey.GetValue(string.Empty);
                        
                        // Contains extra quotes needs to be trimmed...
                        progLocation = progLocation.Trim(new char[] {'\"'});
                        // Need to dig up only the folder; a path without it gives none
                        int index = progLocation.IndexOf("IMPAX Client",StringComparison.OrdinalIgnoreCase);
                        if (index == -1) {
                            return null;
                        }
                        // Trim strips quotes only at the two ends, and Substring stops just before
                        // the folder name, so the result keeps its trailing separator.
                        progLocation = progLocation.Substring(0, index);
                        
                        return progLocation;
                    }
                }
            }
            return null;
        }

        private static String GetRegistryValue(String subkey) {
            RegistryKey local = Registry.LocalMachine;
            using (local) {
                RegistryKey appKey = local.OpenSubKey("Software\\Quatenex\\Healthcare\\GALVONIXClient");
                if (appKey != null) {
                    using (appKey) {
                        // Returns null when the named value is absent from an existing key.
                        String registryValue = (string)appKey.GetValue(subkey);
                        return registryValue;
                    }
                }
            }
            return null;
        }
    }
}

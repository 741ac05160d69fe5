/*
 * OpenSubKey opens the settings key read-only and returns null when it is absent.
 */
using Microsoft.Win32;

namespace XMLSync {
    public static class Utils {
        public static RegistryKey GetXMLSyncKey() {
            return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\XMLSync");
        }
    }
}

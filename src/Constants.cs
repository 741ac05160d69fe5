/*
 * Registry value names, log locations, the default sync port and the watched file pattern used
 * across the program.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections.ObjectModel;

namespace XMLSync {
    public class Constants {
        /// <summary>
        /// These four are registry value names; MonitorPath is read with a numeric suffix per
        /// folder.
        /// </summary>
        public const string Server = "Server";
        public const string Password = "Password";
        public const string MonitorPath = "MonitorPath";
        public const string IgnoreContent = "IgnoreContent";

        public const string LogPath = "C:\\Program Files\\XMLSync";
        public const string LogFile = "Log.txt";
        public const string FilesLogFile = "Files.txt";
        /// <summary>
        /// Appended by makeUrl when the server address has no port.
        /// </summary>
        public const int SYNC_PORT = 82;
        public static readonly IList<string> FileExtensions = new System.Collections.ObjectModel.ReadOnlyCollection<string>(new List<string> { "*.xml" });
    }


}

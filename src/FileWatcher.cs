/*
 * Watches folders for newly created XML files and uploads each one by HTTP POST to a configured
 * server. RunFileWatcher reads the server address, admin password, ignore list and numbered folder
 * paths from the registry, checks the password with the server, then creates one FileSystemWatcher
 * per folder; AddFolderWatcher adds a single folder later. Each Created event goes through
 * OnCreated, which holds a shared lock while the file is checked against the ignore list and the
 * files log, waited on until it can be opened exclusively, uploaded, and recorded. Server URL,
 * logger, ignore list and watcher list are static, so all instances share them.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System;
using System.IO;
using Microsoft.Win32;
using System.Net;
using System.Threading;
using System.Security.Permissions;

namespace XMLSync {

    /// <summary>
    /// Pairs a monitored folder path with the watcher created for it; entries are kept in
    /// watchersDataList.
    /// </summary>
    public class WatcherData {
        public FileSystemWatcher watcher { get; set; }
        public string monitorPath { get; set; }

    }

    public class LogFiles {
        public string File { get; set; }
        public string Last { get; set; }
    }

    public class FileWatcher {

        /// <summary>
        /// Lock object shared by the Instance getter and OnCreated, so singleton creation and file
        /// handling use the same lock.
        /// </summary>
        private static readonly Object SyncRoot = new Object();
        private static volatile FileWatcher _instance;
        private static string m_szServer;
        /// <summary>
        /// Reassigned on every AddFolderWatcher and RunFileWatcher call; the event handler and HTTP
        /// methods log through it, so one of those two must run first.
        /// </summary>
        private static Logger Log;

        private NotifyIcon notifyIcon;
        private static List<WatcherData> watchersDataList = new List<WatcherData>();
        /// <summary>
        /// Substrings from the IgnoreContent registry value split on ';'; only assigned when that
        /// value is non-empty.
        /// </summary>
        private static string[] ignoreContent;

        public FileWatcher() { }
        /// <summary>
        /// This icon is switched to the disabled resource whenever RunFileWatcher fails.
        /// </summary>
        public FileWatcher(NotifyIcon notifyIcon) {
            this.notifyIcon = notifyIcon;
        }


        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public bool AddFolderWatcher(string szPath) {
            // Null or empty paths return false without creating the logger.
            if (!string.IsNullOrEmpty(szPath)) {
                Log = new Logger(Constants.LogPath, Constants.LogFile);
                Log.LogTopic("File Watcher", "Adding folder to FileWatcher.");
                WatcherData wData = new WatcherData();
                Log.LogTopic("FolderPath", szPath);
                // A trailing backslash is removed, so C:\Data\ becomes C:\Data.
                if (szPath.EndsWith("\\", StringComparison.InvariantCulture)) {
                    szPath = szPath.Substring(0, szPath.Length - "\\".Length);
                }
                if (Directory.Exists(szPath)) {
                    wData.monitorPath = szPath;
                    // Appended to the existing list; a later RunFileWatcher replaces the list and
                    // drops this entry from it.
                    watchersDataList.Add(wData);
                    FileSystemWatcher newWatcher = new FileSystemWatcher();
                    newWatcher.Path = wData.monitorPath;
                    // Only Created is subscribed below, so renamed or overwritten files raise no
                    // upload; the filter limits events to .xml names.
                    newWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;
                    newWatcher.Filter = "*.xml";
                    newWatcher.Created += new System.IO.FileSystemEventHandler(OnCreated);
                    newWatcher.EnableRaisingEvents = true;
                    wData.watcher = newWatcher;
                    Log.LogTopic("File Watcher", string.Format("Folder {0} added to FileWacher.", szPath));
                    return true;
                } else {
                    Log.LogErrorTopic("FolderPath", "Folder path doesn't exist! Please correct before trying to add it again.");
                    Log.LogErrorTopic("FolderPath", "Folder = " + szPath);
                }
            }
            return false;
        }
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public bool RunFileWatcher() {
            Log = new Logger(Constants.LogPath, Constants.LogFile);
            Log.LogTopic("File Watcher", "Setting up the FileWatcher.");
            RegistryKey regKey = Utils.GetXMLSyncKey();
            // A null key ends setup with the tray icon disabled.
            if (regKey == null) {
                Log.LogErrorTopic("RegKey", "Could not find RegistryKey.");
                Log.LogErrorTopic("Service Stop", "The service will now stop.");
                notifyIcon.Icon = Properties.Resources.disabled;
                return false;
            }
            m_szServer = (string)regKey.GetValue(Constants.Server);
            //Verify that we have server info
            if (!string.IsNullOrEmpty(m_szServer)) {
                makeUrl(ref m_szServer);
                Log.LogTopic("Server", string.Format("Trying to connect to server {0}.", m_szServer));
                string szAdminPw = (string)regKey.GetValue(Constants.Password);
                //Validate Admin Password
                if (!string.IsNullOrEmpty(szAdminPw)) {
                    // Watchers are only set up after the server accepts the password; each failure
                    // branch below disables the icon and returns false.
                    if (DoAdminPassword(m_szServer, szAdminPw)) {
                        //Read the IgnoreContent
                        string ignore = (string)regKey.GetValue(Constants.IgnoreContent);
                        if (!string.IsNullOrEmpty(ignore)) {
                            ignoreContent = ignore.Split(';');
                        }
                        Log.LogTopic("IgnoreContent", ignore);

                        //Inicialize
                        watchersDataList = new List<WatcherData>();
                        WatcherData wData;

                        List<string> szMonitoredPaths = new List<string>();
                        string szFolder = null;
                        bool processing;
                        int iFolder = 0;
                        // Reads MonitorPath0, MonitorPath1 and so on, stopping at the first value
                        // that is missing, empty or names a folder that doesn't exist; e.g. with
                        // MonitorPath0 = C:\In\ valid and MonitorPath1 absent, only C:\In is
                        // watched, and MonitorPath2 is never read even if set.
                        do {
                            wData = new WatcherData();
                            processing = false;
                            szFolder = (string)regKey.GetValue(Constants.MonitorPath + iFolder);
                            Log.LogTopic("FolderPath", szFolder);
                            //Make sure we have registry hkey value
                            if (!string.IsNullOrEmpty(szFolder)) {
                                if (szFolder.EndsWith("\\", StringComparison.InvariantCulture)) {
                                    szFolder = szFolder.Substring(0, szFolder.Length - "\\".Length);
                                }
                                if (Directory.Exists(szFolder)) {
                                    processing = true;
                                    wData.monitorPath = szFolder;
                                    szMonitoredPaths.Add(szFolder);
                                    watchersDataList.Add(wData);
                                } else {
                                    Log.LogErrorTopic("RegKey", "RegistryKey folders paths don't exist! Please correct before trying to restart the service.");
                                    Log.LogErrorTopic("FolderPath", "Folder = " + szFolder);
                                }
                            }
                            iFolder++;
                        } while (processing);
                        if (szMonitoredPaths.Count == 0) {
                            Log.LogErrorTopic("RegKey", "Could not find RegistryKey with the folder paths.");
                            return true; //Even without folder paths the service is left running
                        }
                        //For each folder add new file watcher
                        FileSystemWatcher newWatcher;
                        // Watchers are created only after the whole list is read, one per folder,
                        // each calling OnCreated for new .xml files.
                        foreach (WatcherData wD in watchersDataList) {
                            newWatcher = new FileSystemWatcher();
                            newWatcher.Path = wD.monitorPath;
                            newWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;
                            newWatcher.Filter = "*.xml";
                            newWatcher.Created += new System.IO.FileSystemEventHandler(OnCreated);
                            newWatcher.EnableRaisingEvents = true;
                            wD.watcher = newWatcher;
                        }
                        Log.LogTopic("File Watcher", "Initialized with success and is ready to read files.");
                        return true;
                    } else {
                        Log.LogTopic("Server", "Error connecting to server.");
                        notifyIcon.Icon = Properties.Resources.disabled;
                    }
                } else {
                    Log.LogTopic("Server", "Admin password not available.");
                    notifyIcon.Icon = Properties.Resources.disabled;
                }
            } else {
                Log.LogTopic("Server", "Server IP/DNS not available.");
                notifyIcon.Icon = Properties.Resources.disabled;
            }
            return false;
        }
        /// <summary>
        /// Matches the file name, not the full path, by case-sensitive substring; empty entries
        /// from input such as a;;b or a trailing ';' are skipped. E.g. with IgnoreContent tmp;_old,
        /// order_old.xml is ignored.
        /// </summary>
        private bool CheckIgnoreFile(string szFile) {
            if (ignoreContent != null && ignoreContent.Length > 0) {
                Log.LogTopic("File Watcher", string.Format("Checking ignore content for file {0}...", szFile));
                //Check if we have to ignore content
                foreach (string subContent in ignoreContent) {
                    if (!string.IsNullOrEmpty(subContent) && szFile.Contains(subContent)) {
                        Log.LogTopic("File Watcher", string.Format("File {0} ignored {0}.", szFile));
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Treats a file as done when the files log text contains its full path; the path is
        /// written to that log after every upload attempt, successful or not.
        /// </summary>
        private bool CheckAlreadyUploaded(Logger log, string szFile) {
            return log.ReadLog().Contains(szFile);
        }
        /// <summary>
        /// szFile is the full path and szFilename the bare name from the event; the name goes to
        /// the ignore check, the path to the log check and the upload.
        /// </summary>
        private bool ProcessFileContent(string szFile, string szFilename) {
            if (!string.IsNullOrEmpty(szFile)) {
                Logger filesLog = new Logger(Constants.LogPath, Constants.FilesLogFile);
                if (!this.CheckIgnoreFile(szFilename) && !this.CheckAlreadyUploaded(filesLog, szFile)) {
                    if (this.Upload(szFile)) {
                        // The second argument is false after a successful upload and true after a
                        // failed one.
                        filesLog.log(szFile, false);
                    } else {
                        filesLog.log(szFile, true);
                    }
                }
            }
            return false;
        }

        private void makeUrl(ref string szServer) {
            if (!string.IsNullOrEmpty(szServer)) {
                if (!szServer.Split(new[] { "//" }, StringSplitOptions.None).Last().Contains(":")) {
                    szServer = string.Format("{0}:{1}", szServer, Constants.SYNC_PORT);
                }

                if (!szServer.ToLower().Contains("http://") && !szServer.ToLower().Contains("https://")) {
                    szServer = string.Format("http://{0}", szServer);
                }
            }
        }

        /// <summary>
        /// POSTs the encrypted password to {url}/api/sync/xmlsyncadmin and succeeds only when the
        /// body, with double quotes removed, is exactly OK, so a JSON string "OK" counts. Network
        /// errors, timeouts and HTTP error statuses throw, are logged through Log and give false.
        /// </summary>
        public bool DoAdminPassword(string szUrl, string szPassword) {
            // ServicePointManager settings are process-wide, so TLS 1.2 also applies to the later
            // uploads.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            try {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/api/sync/xmlsyncadmin", szUrl));
                request.ContentType = "application/json";
                request.Method = "POST";
                request.Timeout = 60000; //1 Min
                //Encrypt
                string szPasswordEnc = Security.Encrypt(szPassword);
                //Sending password
                using (var streamWriter = new StreamWriter(request.GetRequestStream())) {
                    streamWriter.Write(szPasswordEnc);
                }
                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream())) {
                    string result = streamReader.ReadToEnd();
                    if (!string.IsNullOrEmpty(result) && result.Replace("\"", "") == "OK") {
                        return true;
                    } else {
                        return false;
                    }
                }
            } catch (Exception err) {
                Log.crashLog("Connecting", err.Message, err.Source, err.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Posts the file as multipart form data to {server}/api/sync/xmlsync using m_szServer from
        /// RunFileWatcher; any exception is logged and gives false.
        /// </summary>
        public bool Upload(string filePath) {
            Log.LogTopic("Upload", string.Format("Uploading file {0}.", filePath));
            try {
                //Wait for file to be copied
                this.WaitForFile(filePath);
                using (TimedWebClient client = new TimedWebClient()) {
                    client.Timeout = 60000; //1 Min
                    client.UploadFile(string.Format("{0}/api/sync/xmlsync", m_szServer), "POST", filePath);
                }
                Log.LogTopic("Upload", string.Format("File {0} uploaded to server.", filePath));
                return true;
            } catch (Exception e) {
                Log.LogTopic("Upload", string.Format("Error uploading file {0} to server.", filePath));
                Log.crashLog("Upload", e.Message, e.Source, e.StackTrace);
            }
            return false;
        }
        /// <summary>
        /// Opening with FileShare.None fails while another process still holds the file; it retries
        /// every 500 ms and returns false on the 11th failed try, after about 5 s of waiting, or
        /// true once a byte is read.
        /// </summary>
        private bool WaitForFile(string fullPath) {
            int tryCount = 0;
            while (true) {
                tryCount++;
                try {
                    using (FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None, 100)) {
                        fs.ReadByte();
                        break;
                    }
                } catch {
                    if (tryCount > 10)
                        return false;
                    Thread.Sleep(500);
                }
            }
            return true;
        }
        /// <summary>
        /// Double-checked locking: the volatile field lets the unlocked check see a finished
        /// instance, and the second check inside the lock stops two threads from each creating one.
        /// This instance has no NotifyIcon.
        /// </summary>
        public static FileWatcher Instance {
            get {
                if (_instance == null) {
                    lock (SyncRoot) {
                        if (_instance == null) {
                            _instance = new FileWatcher();
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Events arrive on thread-pool threads; a slow upload holds the lock and delays handling
        /// of new files in every watched folder.
        /// </summary>
        private void OnCreated(object source, FileSystemEventArgs e) {
            //One file at a time: the logs are opened for each line and can't be shared
            lock (SyncRoot) {
                Log.LogTopic("File Watcher", string.Format("New file {0} found.", e.Name));
                ProcessFileContent(e.FullPath, e.Name);
            }
        }
    }
}

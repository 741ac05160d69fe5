/*
 * Runs FileWatcher against a SyncServer.exe process under mono and a throwaway Mono registry. The
 * tests check connecting, uploading, skipping and error listing through the files log and the
 * server's save folder. Each test rewrites the XMLSync settings key, starts the server on a free
 * loopback port when needed, and drops files into temporary folders by moving them. Parallel runs
 * are turned off because the tests share that key, the logs and the server process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XMLSync.Tests {
    public class FileWatcherTests : IDisposable {
        private const string Password = "secret";
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "XMLSync.Tests-" + Guid.NewGuid().ToString("N"));
        private Process server;

        /// <summary>
        /// A new GUID each run, so settings from earlier runs are not seen.
        /// </summary>
        static FileWatcherTests() {
            //Mono keeps LocalMachine under this folder; set before the first registry call
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "XMLSync.Tests-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// xUnit calls this after each test; a server already stopped by StopServer has exited and
        /// is skipped.
        /// </summary>
        public void Dispose() {
            if (server != null && !server.HasExited) {
                server.Kill();
            }
        }

        /// <summary>
        /// Passing false makes the delete a no-op when the key is absent; the returned key is
        /// writable and empty. Internal so MainFormTests can reset the settings too.
        /// </summary>
        internal static RegistryKey NewSettings() {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\XMLSync", false);
            return Registry.LocalMachine.CreateSubKey(@"SOFTWARE\XMLSync");
        }

        private string NewFolder(string name) {
            return Directory.CreateDirectory(Path.Combine(root, name)).FullName;
        }

        //Starts the sync server stand-in, saving into root/server, and points the settings at it
        private RegistryKey StartServer() {
            // Binding port 0 lets the system pick a free port, which is read and released for the
            // server to take.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyncServer.exe");
            // The arguments follow the server's order PORT PASSWORD FOLDER, with the paths quoted
            // in case they hold spaces.
            server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} {2} \"{3}\"", exe, port, Password, NewFolder("server"))) {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The server prints this line after its listener starts, so later requests reach it;
            // null would mean the process ended.
            Assert.NotNull(server.StandardOutput.ReadLine());
            RegistryKey settings = NewSettings();
            // Stored as host:port without a scheme.
            settings.SetValue(Constants.Server, "127.0.0.1:" + port);
            settings.SetValue(Constants.Password, Password);
            return settings;
        }

        private void StopServer() {
            server.Kill();
            // Waiting for exit makes sure the listener is gone before the next connect attempt.
            server.WaitForExit();
        }

        private string Uploaded(string name) {
            return Path.Combine(root, "server", name);
        }

        //Writes the file beside the folder and moves it in, so the watcher never meets it half written
        private string Drop(string folder, string name) {
            // The file is written in root, the parent of the watched folders, so the move is a
            // rename within one folder tree.
            string path = Path.Combine(folder, name), written = Path.Combine(root, name);
            File.WriteAllText(written, "<sync>" + name + "</sync>");
            File.Move(written, path);
            return path;
        }

        private static string FilesLog() {
            return new Logger(Constants.LogPath, Constants.FilesLogFile).ReadLog();
        }

        private static void WaitFor(Func<bool> condition) {
            // 150 tries 200 ms apart give at most about 30 seconds.
            for (int i = 0; i < 150; i++) {
                try {
                    if (condition()) {
                        return;
                    }
                } catch (IOException) {
                    //Files.txt is being written
                }
                Thread.Sleep(200);
            }
            Assert.Fail("Timed out");
        }

        private static byte[] IconBytes(System.Drawing.Icon icon) {
            using (MemoryStream ms = new MemoryStream()) {
                icon.Save(ms);
                return ms.ToArray();
            }
        }

        private static FileWatcher AssertConnects() {
            using (NotifyIcon notifyIcon = new NotifyIcon()) {
                // The watcher outlives the using block and keeps watching for the rest of the
                // test.
                FileWatcher fileWatcher = new FileWatcher(notifyIcon);
                Assert.True(fileWatcher.RunFileWatcher());
                return fileWatcher;
            }
        }

        private static void AssertConnectFails() {
            using (NotifyIcon notifyIcon = new NotifyIcon()) {
                Assert.False(new FileWatcher(notifyIcon).RunFileWatcher());
                // Icons are compared by their saved bytes, because the watcher sets a different
                // Icon instance from the one the resource returns.
                Assert.Equal(IconBytes(Properties.Resources.disabled), IconBytes(notifyIcon.Icon));
            }
        }

        [Fact]
        public void RunFileWatcherFailsWithoutKeyOrServer() {
            // The first case has no settings key at all; the second has a password but no server.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\XMLSync", false);
            AssertConnectFails();
            NewSettings().SetValue(Constants.Password, Password);
            AssertConnectFails();
        }

        [Fact]
        public void RunFileWatcherAddsSyncPortToServerWithScheme() {
            NewSettings().SetValue(Constants.Server, "http://127.0.0.1");
            AssertConnectFails();
            // A server given with a scheme but no port is expected to be logged with port 82
            // added.
            Assert.Contains("server http://127.0.0.1:82.", new Logger(Constants.LogPath, Constants.LogFile).ReadLog());
        }

        [Fact]
        public void RunFileWatcherFailsOnWrongPasswordOrServerDown() {
            RegistryKey settings = StartServer();
            // The server answers DENIED to a wrong password; after it is killed, the connect
            // itself fails.
            settings.SetValue(Constants.Password, "wrong");
            AssertConnectFails();
            settings.SetValue(Constants.Password, Password);
            StopServer();
            AssertConnectFails();
        }

        [Fact]
        public void UploadsNewXmlFilesAndListsThem() {
            string watched = NewFolder("watched");
            // The value name is MonitorPath with the index 0 appended.
            StartServer().SetValue(Constants.MonitorPath + 0, watched);
            AssertConnects();
            string one = Drop(watched, "one.xml"), two = Drop(watched, "two.xml");
            // Upload lines in the files log read "path | OK" or "path | ERROR".
            WaitFor(() => FilesLog().Contains(one + " | OK") && FilesLog().Contains(two + " | OK"));
            Assert.Equal(File.ReadAllText(one), File.ReadAllText(Uploaded("one.xml")));
            Assert.Equal(File.ReadAllText(two), File.ReadAllText(Uploaded("two.xml")));
        }

        [Fact]
        public void SkipsIgnoredAndAlreadyListedFiles() {
            string watched = NewFolder("watched");
            RegistryKey settings = StartServer();
            settings.SetValue(Constants.MonitorPath + 0, watched);
            // Semicolon-separated; "order-tmp.xml" contains "tmp", so it is not sent.
            settings.SetValue(Constants.IgnoreContent, "draft;tmp");
            AssertConnects();
            // false logs the file as uploaded, so the watcher treats it as already listed.
            new Logger(Constants.LogPath, Constants.FilesLogFile).log(Path.Combine(watched, "listed.xml"), false);
            string ignored = Drop(watched, "order-tmp.xml");
            Drop(watched, "listed.xml");
            // Gives the watcher a second to pass over the two skipped files before order.xml,
            // whose OK line ends the wait.
            Thread.Sleep(1000);
            string order = Drop(watched, "order.xml");
            WaitFor(() => FilesLog().Contains(order + " | OK"));
            Assert.False(File.Exists(Uploaded("order-tmp.xml")));
            Assert.False(File.Exists(Uploaded("listed.xml")));
            // An ignored file is not even logged, unlike a failed upload.
            Assert.DoesNotContain(ignored, FilesLog());
        }

        [Fact]
        public void AddFolderWatcherUploadsFromExistingFolderOnly() {
            StartServer();
            FileWatcher fileWatcher = AssertConnects();
            // A folder that does not exist is refused.
            Assert.False(fileWatcher.AddFolderWatcher(Path.Combine(root, "missing")));
            string added = NewFolder("added");
            Assert.True(fileWatcher.AddFolderWatcher(added));
            string sent = Drop(added, "added.xml");
            WaitFor(() => FilesLog().Contains(sent + " | OK"));
            Assert.True(File.Exists(Uploaded("added.xml")));
        }

        [Fact]
        public void ListsUploadAsErrorWhenServerHasGone() {
            string watched = NewFolder("watched");
            StartServer().SetValue(Constants.MonitorPath + 0, watched);
            AssertConnects();
            // The server stops after the connect succeeds, so the upload itself fails and is
            // logged as ERROR.
            StopServer();
            string lost = Drop(watched, "lost.xml");
            WaitFor(() => FilesLog().Contains(lost + " | ERROR"));
        }
    }
}

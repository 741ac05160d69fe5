using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XMLSync.Tests {
    public class FileWatcherTests {
        static FileWatcherTests() {
            //Mono keeps LocalMachine under this folder; set before the first registry call
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "XMLSync.Tests-" + Guid.NewGuid().ToString("N")));
        }

        private static RegistryKey NewSettings() {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\XMLSync", false);
            return Registry.LocalMachine.CreateSubKey(@"SOFTWARE\XMLSync");
        }

        private static byte[] IconBytes(System.Drawing.Icon icon) {
            using (MemoryStream ms = new MemoryStream()) {
                icon.Save(ms);
                return ms.ToArray();
            }
        }

        private static void AssertConnectFails() {
            using (NotifyIcon notifyIcon = new NotifyIcon()) {
                Assert.False(new FileWatcher(notifyIcon).RunFileWatcher());
                Assert.Equal(IconBytes(Properties.Resources.disabled), IconBytes(notifyIcon.Icon));
            }
        }

        [Fact]
        public void RunFileWatcherFailsWithoutKeyOrServer() {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\XMLSync", false);
            AssertConnectFails();
            NewSettings().SetValue(Constants.Password, "secret");
            AssertConnectFails();
        }
    }
}

/*
 * Drives MainForm through its protected event methods using reflection, after resetting the
 * settings. One test checks that activation lists the files log; the other checks that closing
 * hides the window and that Exit disposes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace XMLSync.Tests {
    public class MainFormTests {
        //Raises a control's event as a user's action does, e.g. "OnActivated"
        private static void Raise(Control control, string onEvent) {
            // The On* methods are protected, so reflection calls them to raise the event just as a
            // user's action would.
            control.GetType().GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        private static Control Find(Form form, string name) {
            // Single throws when the name matches no control or more than one.
            return form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void ActivatingListsFilesLog() {
            // With empty settings the form's watcher cannot connect, but the form still loads and
            // shows.
            FileWatcherTests.NewSettings();
            string folder = Path.Combine(Path.GetTempPath(), "XMLSync.Tests-" + Guid.NewGuid().ToString("N"));
            using (MainForm form = new MainForm()) {
                form.Show();
                Logger filesLog = new Logger(Constants.LogPath, Constants.FilesLogFile);
                filesLog.log(Path.Combine(folder, "sent.xml"), false);
                // true logs the file as ERROR, which the grid shows with Uploaded set to false.
                filesLog.log(Path.Combine(folder, "failed.xml"), true);
                Raise(form, "OnActivated");
                Activity[] rows = ((DataGridView)Find(form, "activityGridView")).Rows.Cast<DataGridViewRow>().Select(row => (Activity)row.DataBoundItem).ToArray();
                Assert.Contains(rows, activity => activity.File == Path.Combine(folder, "sent.xml") && activity.Uploaded);
                Assert.Contains(rows, activity => activity.File == Path.Combine(folder, "failed.xml") && !activity.Uploaded);
            }
        }

        [Fact]
        public void ClosingHidesTheWindowAndExitEndsIt() {
            FileWatcherTests.NewSettings();
            MainForm form = new MainForm();
            form.Show();
            // Close raises FormClosing with the reason UserClosing, so the handler cancels it and
            // hides the form.
            form.Close();
            Assert.False(form.Visible);
            Assert.False(form.IsDisposed);
            // Clicking Exit calls Application.Exit, which closes and disposes the form.
            Raise(Find(form, "exitButton"), "OnClick");
            Assert.True(form.IsDisposed);
        }
    }
}

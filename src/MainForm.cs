/*
 * Shows the upload log in a grid and keeps a FileWatcher running behind a tray icon. Load creates
 * and starts the watcher, and each activation reloads the grid from the files log. A user's close
 * only hides the window, while the Exit button ends the application.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace XMLSync {
    public partial class MainForm : Form {
        /// <summary>
        /// Stays null until MainForm_Load runs, and the add-folder handler calls it, so Load must
        /// come first.
        /// </summary>
        private FileWatcher fileWatcher;

        public MainForm() {
            InitializeComponent();
            // The tray icon starts with the form's own icon; the tests show that a failed connect
            // replaces it with the disabled icon.
            notifyIcon.Icon = this.Icon;
        }

        private void MainForm_Load(object sender, EventArgs e) {
            // The watcher gets the tray icon so it can change it; the form carries on whether or
            // not RunFileWatcher connects.
            fileWatcher = new FileWatcher(notifyIcon);
            fileWatcher.RunFileWatcher();
            //Listed now too: without a window manager the window is never activated
            MainForm_Activated(sender, e);
        }

        //Lists the lines of Files.txt: time | path | OK or ERROR
        private void MainForm_Activated(object sender, EventArgs e) {
            List<Activity> activities = new List<Activity>();
            // Rereads the whole log on each activation; a line like "t | C:\a.xml | OK" gives
            // three parts, while blank or malformed lines give other counts and are skipped.
            foreach (string line in new Logger(Constants.LogPath, Constants.FilesLogFile).ReadLog().Split('\n')) {
                string[] parts = line.Split('|');
                if (parts.Length == 3) {
                    activities.Add(new Activity { Time = parts[0].Trim(), File = parts[1].Trim(), Uploaded = parts[2].Trim() == "OK" });
                }
            }
            // Assigning a new list replaces the rows rather than appending to them.
            activityGridView.DataSource = activities;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
            //Closing the window only hides it: watching goes on until Exit
            if (e.CloseReason == CloseReason.UserClosing) {
                // Other close reasons, such as the one Application.Exit gives, are not cancelled,
                // so the form really closes.
                e.Cancel = true;
                Hide();
            }
        }

        private void notifyIcon_DoubleClick(object sender, EventArgs e) {
            Show();
            // Activating raises Activated, which refreshes the grid.
            Activate();
        }

        private void addFolderButton_Click(object sender, EventArgs e) {
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK) {
                // Cancelling the dialog adds nothing.
                fileWatcher.AddFolderWatcher(folderBrowserDialog.SelectedPath);
            }
        }

        private void exitButton_Click(object sender, EventArgs e) {
            Application.Exit();
        }
    }
}

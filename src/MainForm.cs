using System;
using System.Windows.Forms;

namespace XMLSync {
    public partial class MainForm : Form {
        public MainForm() {
            InitializeComponent();
            notifyIcon.Icon = this.Icon;
        }

        private void MainForm_Load(object sender, EventArgs e) {
            new FileWatcher(notifyIcon).RunFileWatcher();
        }
    }
}

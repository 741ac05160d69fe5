/*
 * Holds one activity record: a time, a file and an upload flag.
 */
using System.Windows.Forms;

namespace XMLSync {
    internal class Activity {
        public string Time { get; set; }
        public string File { get; set; }
        public bool Uploaded { get; set; }
    }
}

/*
 * Appends timestamped text entries to a single log file and can read the whole file back. The
 * constructor fixes FilePath once. Every write method then opens that file with File.AppendText,
 * which creates it when missing, writes one entry and closes it, so no handle is held between
 * calls. Only the three overrides of LogBase swallow I/O errors; the other writers let exceptions
 * reach the caller.
 */
using System;
using System.IO;

namespace XMLSync
{
    public abstract class LogBase
    {
        public abstract void Log(string Messsage, string message);
        public abstract void log(string message, bool bError);
        public abstract void log(string message);
    }
    
    public class Logger : LogBase
    {
        /// <summary>
        /// Uses path when that directory exists, otherwise the user's Personal folder. If neither
        /// exists, CurrentDirectory stays null and FilePath becomes a backslash followed by
        /// filename. No directory is created here.
        /// </summary>
        public Logger(string path, string filename)
        {
            //determine the file creation
            if (Directory.Exists(path))
            {
                CurrentDirectory = path;
            }
            else if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal)))
            {
                CurrentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            FileName = filename;
            FilePath = CurrentDirectory + "\\" + FileName;
        }
        //properties
        private string CurrentDirectory { get; set; }
        private string FileName { get; set; }
        private string FilePath { get; set; }
        //methods
        //public methods
        public override void Log(string Messsage, string message)
        {
            // Starts each entry on a new line with an arrow and the culture's short date and time,
            // and writes no line break after it.
            try
            {
                //Creates if doesn't exists
                using (StreamWriter w = File.AppendText(FilePath))
                {
                    w.Write("\r\n--> ");
                    w.Write("{0} {1}-> ", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
                    w.Write("{0}", Messsage);
                }
            }
            catch
            {
                //ignore exception
            }
        }

        public override void log(string message)
        {
            try
            {
                //Creates if doesn't exists
                using (StreamWriter w = File.AppendText(FilePath))
                {
                    w.Write("\n");
                    // The custom format gives day, month, year and 24-hour time, with the line
                    // break written before the entry, unlike log(message, bError), which writes it
                    // after.
                    w.Write("{0} - ", String.Format("{0:dd/MM/yyyy HH:mm:ss}", DateTime.Now));
                    w.Write("{0}", message);
                }
            }
            catch
            {
                //ignore exception (files locked)
            }
        }

        public override void log(string message, bool bError)
        {
            try
            {
                //Creates if doesn't exists
                using (StreamWriter w = File.AppendText(FilePath))
                {
                    w.Write("{0} | ", String.Format("{0:dd/MM/yyyy HH:mm:ss}", DateTime.Now));
                    // For example, log("Upload", true) appends "dd/MM/yyyy HH:mm:ss | Upload |
                    // ERROR" followed by a newline; false writes OK instead.
                    w.Write("{0} | {1}", message, (bError) ? "ERROR" : "OK");
                    w.Write("\n");
                }
            }
            catch
            {
                //ignore exception
            }
        }

        /// <summary>
        /// Appends three blank lines and a ruler line to separate runs; unlike log, a failure to
        /// open the file throws here.
        /// </summary>
        public void FreshStart()
        {
            //Creates if doesn't exists
            using (StreamWriter w = File.AppendText(FilePath))
            {
                    w.Write("\n\n\n");
                    w.Write("|----------------------------------------------------------------------------------------------------|");
            }
        }

        //crash log 
        public void crashLog(string topic, string message, string source, string stackTrace)
        {
            //Creates if doesn't exists
            using (StreamWriter w = File.AppendText(FilePath))
            {
                w.Write("\r\n--> ");
                w.Write("{0} {1}-> ", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
                w.Write("[{0}]: {1} {2} {3}", topic, message, source, stackTrace);
            }
        }

        public void LogVar<T>(string variableName, T variable)
        {
            //Creates if doesn't exists
            using (StreamWriter w = File.AppendText(FilePath))
            {
                w.Write("\r\n--> ");
                w.Write("{0} {1}-> ", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
                // Write formats the value through its ToString, and a null value prints as nothing
                // after the colon.
                w.Write("{0}:{1}", variableName, variable);
            }
        }

        public void LogTopic(string topic, string msg)
        {
            //Creates if doesn't exists
            using (StreamWriter w = File.AppendText(FilePath))
            {
                w.Write("\r\n--> ");
                w.Write("{0} {1}-> ", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
                w.Write("[{0}]:{1}", topic, msg);
            }
        }

        public void LogErrorTopic(string topic, string msg)
        {
            //Creates if doesn't exists
            using (StreamWriter w = File.AppendText(FilePath))
            {
                w.Write("\r\n--> ");
                w.Write("{0} {1}-> ", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
                // Same layout as LogTopic, with an [Error] tag placed before the topic.
                w.Write("[Error][{0}]:{1}", topic, msg);
            }
        }

        /// <summary>
        /// Returns the file's full text, or an empty string when the file does not exist yet, as
        /// before any entry has been written.
        /// </summary>
        public string ReadLog()
        {
            if (File.Exists(FilePath))
            {
                return File.ReadAllText(FilePath);
            }
            else
            {
                return "";
            }
        }
    }
}

/*
 * Launches the program as a single instance and shows MainForm.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace XMLSync
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        //enables single program instancce only
        [STAThread]
        static void Main()
        {
            try
            {
                // Counts every process sharing this executable's name, the current one included,
                // so a second launch sees a length of 2 and returns before any form is created.
                var processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                if (processes.Length > 1)
                {
                    Application.Exit();
                    return;
                }
            }
            catch { }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var form = new MainForm();
            form.Show();
            // Run is given no form, so closing MainForm does not end this loop; it ends only when
            // Exit or ExitThread is called.
            Application.Run();
        }
    }
}

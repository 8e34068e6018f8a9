/*
 * Runs the Windows Forms application with Form1 on an STA thread; the exit code is set to 1 before
 * the run and becomes 255 if an exception escapes Application.Run.
 */
using System;
using System.Windows.Forms;

namespace FwUpdate
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Environment.ExitCode = 1;
                Application.Run(new Form1());
            }
            catch (Exception)
            {
                Environment.ExitCode = 255;
            }
        }
    }
}

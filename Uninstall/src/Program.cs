/*
 * Waits until no process with the given name is running, letting the user retry or cancel, and
 * then starts the system msiexec with /x and a fixed product code to remove that product. Main
 * returns right after starting msiexec, without waiting for it to finish.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Uninstall
{
    class Program
    {
        static void Main(string[] args)
        {    
            bool ready = false;
            // Each pass re-reads the process list, so the loop ends only when no match is found or
            // the user picks Cancel.
            while (!ready) {
                Process[] p = Process.GetProcessesByName("InstantNavigator for OneNote");
                if (p.Length > 0)
                {
                    ready = false;
                    DialogResult dr = MessageBox.Show("Detected running InstantNavigator. Please close it (click at sys tray icon and select 'Exit') before uninstalling.", "Выход", MessageBoxButtons.RetryCancel);
                    // Retry falls through and loops again, while Cancel returns before any removal
                    // is started.
                    if (dr == DialogResult.Cancel)
                    {
                        System.Windows.Forms.Application.Exit();
                        return;
                    }
                }
                else
                {
                    ready = true;
                }
            }

            string[] commandLineArgs = System.Environment.GetCommandLineArgs();
            foreach (string s in commandLineArgs)
            {
                string guid = "{7052FCCD-9C93-4F96-BBD2-CB554C6C0CE6}";
                // The system folder path, such as C:\Windows\System32, is joined with a backslash
                // to locate msiexec.
                string windows = Environment.GetFolderPath(Environment.SpecialFolder.System);
                Process p = new Process();
                p.StartInfo.FileName = windows + "\\msiexec.exe";
                // /x tells msiexec to uninstall the product whose code follows.
                p.StartInfo.Arguments = " /x " + guid;
                p.Start();
                // The product is removed once, whatever arguments the uninstaller was given.
                break;
            }
        }
    }
}

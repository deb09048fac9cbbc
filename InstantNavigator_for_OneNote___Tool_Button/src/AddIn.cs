/*
 * Puts a COM-visible OneNote add-in in place whose button click brings a separate InstantNavigator
 * process to the front, or starts it if it is not running. OnClick calls activateInstantNavigator,
 * which finds the running process by name. The executable path and the hotkey prop file path both
 * come from the same HKLM registry value under the add-in's key. When the target window's thread
 * differs from the foreground thread, the method replays the app's WIN+letter hotkey, read from
 * the prop file's first line, and briefly attaches thread input before raising the window.
 * NativeMethods holds the user32 declarations it relies on.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Diagnostics;
using Microsoft.Win32;
using NativeMethods_n;

using Microsoft.Office.Interop.OneNote;
using System.Runtime.InteropServices.ComTypes;

namespace InstantNavigator_for_OneNote___Tool_Button
{
    /// <summary>
    /// COM interface through which OneNote calls the add-in; its GUID must match the interface
    /// OneNote queries for.
    /// </summary>
    [ComImport, Guid("C9590FA7-2132-47fb-9A78-AF0BF19AF4E6")]
    public interface IOneNoteAddIn
    {
        bool OnClick([In] string strActivePageID);
        bool OnEvent([In] OneNoteAddIn_Event evt, [In] string strParameter);
    }

    /// <summary>
    /// This class GUID also appears in the registry key path read by getPropFilePath and
    /// GetExecutablePath, so changing one means changing the others.
    /// </summary>
    [GuidAttribute("AB7D669C-B775-44ae-8A27-D04BFA75A927")]

    public class AddInSample : IOneNoteAddIn
    {
        // Constants for key events to simulate the key press WIN + hot key letter
        private const int KEYEVENTF_EXTENDEDKEY = 1;
        private const int KEYEVENTF_KEYUP = 2;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "keybd_event")]
        public static extern void KeyboardEvent(uint bVk, uint bScan, uint dwFlags, uint dwExtraInfo);

        [DllImport("User32")]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("User32", EntryPoint = "SetForegroundWindow")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("User32")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);


        /// <summary>
        /// Returns null when the key or the InstantNavigatorPath value is absent. Otherwise it
        /// strips quotes and swaps the file name, e.g. "D:\Tools\InstantNavigator for OneNote.exe"
        /// becomes D:\Tools\InstantNavigator.prop. If the registered file name differs, Replace
        /// changes nothing and the executable path itself is returned.
        /// </summary>
        public static String getPropFilePath()
        {
            String pathToExe = null;
           

            String keyName =
               @"Software\Microsoft\Office\12.0\OneNote\AddIns\{AB7D669C-B775-44ae-8A27-D04BFA75A927}";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                if (key != null)
                {
                    // GetValue yields null for a missing value; a non-string value makes the cast
                    // throw.
                    pathToExe = (String)key.GetValue("InstantNavigatorPath");
                }

            }
            // Strip of quotation marks
            if (pathToExe != null)
            {
                // The two quote checks are independent, so a lone leading or trailing quote is
                // also removed.
                if (pathToExe.StartsWith("\""))
                {
                    pathToExe = pathToExe.Remove(0, 1); // Remove start
                }
                if (pathToExe.EndsWith("\""))
                {
                    pathToExe = pathToExe.Remove(pathToExe.Length - 1, 1); // Remove end
                }
                pathToExe = pathToExe.Replace("InstantNavigator for OneNote.exe", "InstantNavigator.prop");
            }
            return pathToExe;
        }

        private String getHotKeyLetter()
        {
            // Throws if the prop path is null or the file does not exist, or if the file is empty;
            // once the file is open, the reader is closed either way.
            FileStream fileStream = new FileStream(getPropFilePath(), FileMode.Open, FileAccess.Read);
            using (StreamReader sr = new StreamReader(fileStream))
            {
                // Only the first line is used, trimmed; the caller then takes its first character.
                return sr.ReadLine().Trim();
            }
        }

        public void activateInstantNavigator(String arg)
        {
            // The process name is given without the .exe extension; only the first match is acted
            // on.
            var instance = Process.GetProcessesByName("InstantNavigator for OneNote");
            if (instance.Length > 0)
            {

                IntPtr mywindowHandle = instance[0].MainWindowHandle;


                // Restores a minimized window before the foreground checks.
                if (NativeMethods.IsIconic(mywindowHandle))
                {
                    NativeMethods.ShowWindowAsync(mywindowHandle, NativeMethods.SW_RESTORE);
                }

                // Already in front: returns early, so the prop file is never read in this case.
                if (mywindowHandle == NativeMethods.GetForegroundWindow())
                {
                    return;
                }

                // Attach the calling thread input so that the active window is changed
                IntPtr myThreadID = NativeMethods.GetWindowThreadProcessId(mywindowHandle, IntPtr.Zero);
                IntPtr otherThreadId = NativeMethods.GetWindowThreadProcessId(
                                         NativeMethods.GetForegroundWindow(), IntPtr.Zero);
                // The hotkey replay and input attach are used only when the two windows belong to
                // different threads; otherwise a plain SetForegroundWindow is done.
                if (myThreadID != otherThreadId)
                {
                    // A blank first line in the prop file throws here. The char's code is passed
                    // to keybd_event as the virtual-key code.
                    char letter = getHotKeyLetter()[0];

                    // The first two releases clear any held keys. The sequence then presses WIN,
                    // presses and releases the letter, and releases WIN, so the running app
                    // receives its own WIN+letter hotkey; 0x5B is the left Windows key's
                    // virtual-key code.
                    KeyboardEvent(letter, 0x45, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0); // Release letter key
                    KeyboardEvent(0x5B, 0x45, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0); // Release WIN key
                    KeyboardEvent(0x5B, 0x45, KEYEVENTF_EXTENDEDKEY | 0, 0);// Press WIN key
                    KeyboardEvent(letter, 0x45, KEYEVENTF_EXTENDEDKEY | 0, 0);// Press letter key
                    KeyboardEvent(letter, 0x45, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0); // Release letter key
                    KeyboardEvent(0x5B, 0x45, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0); // Release WIN key
                    

                    // Joins the foreground thread's input to the target window's thread so the
                    // following SetForegroundWindow and show calls share its input state.
                    NativeMethods.AttachThreadInput(otherThreadId, myThreadID, 1);
                    NativeMethods.SetForegroundWindow(mywindowHandle);
                    // Activate window (SW_SHOW)
                    NativeMethods.ShowWindowAsync(mywindowHandle, 5);


                    // Detaches again; otherwise the two threads' input would stay joined.
                    NativeMethods.AttachThreadInput(otherThreadId, myThreadID, 0);
                }
                else
                {
                    NativeMethods.SetForegroundWindow(mywindowHandle);
                }

            }
            else
            {
                // arg becomes the command-line argument; OnClick always passes null. A null path
                // from GetExecutablePath makes Process.Start throw.
                if (arg != null)
                {
                    Process.Start(GetExecutablePath(), arg);
                }
                else
                {
                    Process.Start(GetExecutablePath());
                }
            }
        }

        /// <summary>
        /// Same registry lookup and quote stripping as getPropFilePath but without the file-name
        /// swap; returns null when nothing is registered.
        /// </summary>
        public static String GetExecutablePath()
        {
            String pathToExe = null;

            String keyName =
               @"Software\Microsoft\Office\12.0\OneNote\AddIns\{AB7D669C-B775-44ae-8A27-D04BFA75A927}";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                if (key != null)
                {
                    pathToExe = (String)key.GetValue("InstantNavigatorPath");
                }

            }
            // Strip of quotation marks
            if (pathToExe != null)
            {
                if (pathToExe.StartsWith("\""))
                {
                    pathToExe = pathToExe.Remove(0, 1); // Remove start
                }
                if (pathToExe.EndsWith("\""))
                {
                    pathToExe = pathToExe.Remove(pathToExe.Length - 1, 1); // Remove end
                }
            }
            return pathToExe;
        }

        #region IOneNoteAddIn Members

        /// <summary>
        /// Ignores the page ID and always returns true after activation; exceptions from activation
        /// propagate to the caller.
        /// </summary>
        public bool OnClick([In] string strActivePageID)
        {
            activateInstantNavigator(null);
            return true;
        } // End of OnClick

        public bool OnEvent([In] OneNoteAddIn_Event evt, [In] string strParameter)
        {
            // There are no events defined in this sample to handle.
            return true;
        } // End of OnEvent
        #endregion
    }
}
namespace NativeMethods_n
{
    /// <summary>
    /// Static user32 P/Invoke declarations for activateInstantNavigator; the private constructor
    /// prevents instances.
    /// </summary>
    internal class NativeMethods
    {
        [DllImport("user32.dll")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        internal static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        internal static extern bool IsIconic(IntPtr hWnd);
        [DllImport("user32.dll")]
        internal static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        internal static extern IntPtr GetWindowThreadProcessId(
          IntPtr hWnd, IntPtr ProcessId);
        [DllImport("user32.dll")]
        internal static extern IntPtr AttachThreadInput(
          IntPtr idAttach, IntPtr idAttachTo, int fAttach);

        /// <summary>
        /// ShowWindow command values; only SW_RESTORE is referenced, and the literal 5 passed for
        /// SW_SHOW is not among them.
        /// </summary>
        internal const int SW_HIDE = 0;
        internal const int SW_SHOWNORMAL = 1;
        internal const int SW_SHOWMINIMIZED = 2;
        internal const int SW_SHOWMAXIMIZED = 3;
        internal const int SW_SHOWNOACTIVATE = 4;
        internal const int SW_RESTORE = 9;
        internal const int SW_SHOWDEFAULT = 10;

        private NativeMethods() { }
    }
}

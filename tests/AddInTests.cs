/*
 * Checks the add-in against the registry and a live navigator process: each test writes or deletes
 * the registration key, calls the add-in or its static path helpers, and asserts the result.
 * Navigators started here are found by process name and killed in finally blocks, so none outlives
 * its test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using InstantNavigator_for_OneNote___Tool_Button;
using Microsoft.Office.Interop.OneNote;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class AddInTests
    {
        /// <summary>
        /// Registration key under HKEY_LOCAL_MACHINE that Register writes and MissingKeyGivesNull
        /// removes; every test here shares it.
        /// </summary>
        const string KeyName = @"Software\Microsoft\Office\12.0\OneNote\AddIns\{AB7D669C-B775-44ae-8A27-D04BFA75A927}";
        static readonly string Navigator = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstantNavigator for OneNote.exe");
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own add-in.
        /// </summary>
        readonly IOneNoteAddIn addIn = new AddInSample();

        // The user32 stand-in beside the add-in, read back as the add-in leaves it.
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr window);

        static AddInTests()
        {
            // Points Mono's emulated registry at a fresh temp directory, so each run starts with
            // no keys.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        }

        // Writes the registration as the product's installer does, the path in quotes.
        static void Register(string path)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyName))
            {
                key.SetValue("InstantNavigatorPath", "\"" + path + "\"");
            }
        }

        // The running navigator stand-ins, once one is seen (a process shows under its name after it has started).
        static Process[] Running()
        {
            Process[] running;
            Stopwatch clock = Stopwatch.StartNew();
            // Polls every 50 ms and returns as soon as one process matches, or after 10 seconds
            // with an empty array.
            while ((running = Process.GetProcessesByName("InstantNavigator for OneNote")).Length == 0 && clock.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(50);
            }
            return running;
        }

        internal static Process StartNavigator()
        {
            Process navigator = Process.Start(Navigator);
            // Waits until the new process is listed by name before the test goes on.
            Running();
            return navigator;
        }

        [Fact]
        public void ClickStartsNavigatorThatIsNotRunning()
        {
            Register(Navigator);
            Assert.True(addIn.OnClick("page"));
            Process[] started = Running();
            // Kills every match before counting so a failing Assert.Single leaves none running; if
            // no navigator starts, the array comes back empty after 10 seconds.
            foreach (Process navigator in started)
            {
                navigator.Kill();
                navigator.WaitForExit();
            }
            Assert.Single(started);
        }

        [Fact]
        public void ClickBringsRunningNavigatorToFront()
        {
            Register(Navigator);
            Process navigator = StartNavigator();
            try
            {
                // Moves the foreground away first, so the equality below shows the click brought
                // the navigator forward.
                SetForegroundWindow((IntPtr)1);
                Assert.True(addIn.OnClick("page"));
                Assert.Equal(navigator.MainWindowHandle, GetForegroundWindow());
            }
            finally
            {
                navigator.Kill();
                navigator.WaitForExit();
            }
        }

        [Fact]
        public void EventIsHandled()
        {
            Assert.True(addIn.OnEvent(default(OneNoteAddIn_Event), ""));
        }

        [Fact]
        public void PathsLoseTheirQuotesAndPropFileStandsBesideExe()
        {
            Register("/opt/nav/InstantNavigator for OneNote.exe");
            Assert.Equal("/opt/nav/InstantNavigator for OneNote.exe", AddInSample.GetExecutablePath());
            // The prop file takes the directory of the unquoted path: /opt/nav/ plus
            // InstantNavigator.prop.
            Assert.Equal("/opt/nav/InstantNavigator.prop", AddInSample.getPropFilePath());
        }

        [Fact]
        public void MissingKeyGivesNull()
        {
            // False makes the delete silent when the key is already absent.
            Registry.LocalMachine.DeleteSubKeyTree(KeyName, false);
            Assert.Null(AddInSample.GetExecutablePath());
            Assert.Null(AddInSample.getPropFilePath());
        }

        [Fact]
        public void MissingPropFileThrowsUnlessNavigatorIsInFront()
        {
            Register("/nowhere/InstantNavigator for OneNote.exe");
            Process navigator = StartNavigator();
            try
            {
                SetForegroundWindow((IntPtr)1);
                // The prop file beside /nowhere cannot exist; ThrowsAny accepts any IOException
                // subclass, such as FileNotFoundException.
                Assert.ThrowsAny<IOException>(() => addIn.OnClick("page"));
                // With the navigator in front, the same click succeeds without reading the file.
                SetForegroundWindow(navigator.MainWindowHandle);
                Assert.True(addIn.OnClick("page"));
            }
            finally
            {
                navigator.Kill();
                navigator.WaitForExit();
            }
        }
    }
}

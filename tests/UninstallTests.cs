/*
 * Runs Uninstall.exe under mono with output captured and checks whether it printed the removal
 * argument, answering the uninstaller's message box with xdotool when a navigator is running.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class UninstallTests
    {
        const string Removal = "/x {7052FCCD-9C93-4F96-BBD2-CB554C6C0CE6}";

        static Process Uninstall()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uninstall.exe");
            // The path is quoted because the build directory may contain spaces; output
            // redirection requires UseShellExecute false.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            return Process.Start(start);
        }

        // Answers the message box under Xvfb as a user would, through the button's window.
        static void Xdotool(string arguments)
        {
            // timeout ends xdotool after 60 seconds with a nonzero code, so a missing window fails
            // the assert instead of hanging.
            using (Process xdotool = Process.Start("timeout", "60 xdotool " + arguments))
            {
                xdotool.WaitForExit();
                Assert.Equal(0, xdotool.ExitCode);
            }
        }

        [Fact]
        public void RemovesProductWhenNavigatorIsClosed()
        {
            using (Process uninstall = Uninstall())
            {
                Assert.Contains(Removal, uninstall.StandardOutput.ReadToEnd());
            }
        }

        [Theory]
        [InlineData("Cancel", false)]
        [InlineData("Retry", true)]
        public void RunningNavigatorMustBeClosedFirst(string button, bool closeNavigator)
        {
            Process navigator = AddInTests.StartNavigator();
            Process uninstall = Uninstall();
            try
            {
                // --sync waits until a window titled exactly like the button exists, so the box is
                // showing before the navigator is killed.
                Xdotool("search --sync --name ^" + button + "$");
                if (closeNavigator)
                {
                    navigator.Kill();
                    navigator.WaitForExit();
                }
                // %1 is the first window found. Cancel with the navigator running must yield no
                // removal; Retry after killing it must yield one.
                Xdotool("search --name ^" + button + "$ mousemove --window %1 10 10 click 1");
                Assert.True(uninstall.WaitForExit(60000));
                Assert.Equal(closeNavigator, uninstall.StandardOutput.ReadToEnd().Contains(Removal));
            }
            finally
            {
                foreach (Process process in new[] { navigator, uninstall })
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }
        }
    }
}

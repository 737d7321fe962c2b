/*
 * Runs the built upgrader under mono with its temp folder moved to a fresh directory. It checks
 * that a copy of the executable lands there and that a process started from that copy is still
 * running after the launched one exits. Parallel tests are turned off here because the tests share
 * the ProgramFiles(x86) variable and the same temp paths.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PerfectCamUtilityUpgrader.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartCopiesItselfToTheTempFolderAndTheCopyStaysUp()
        {
            string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(temp);
            var start = new ProcessStartInfo("mono", "\"" + typeof(PerfectCamUtilityUpgrader).Assembly.Location + "\"") { UseShellExecute = false };
            // Mono on Unix takes its temp path from TMPDIR, so the copy goes into this fresh
            // folder.
            start.EnvironmentVariables["TMPDIR"] = temp;
            // MONO_IOMAP=all makes mono tolerate case and backslash differences in Windows-style
            // paths.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            try
            {
                Process.Start(start).WaitForExit();
                // The copy can start after the launched process has exited, so wait before
                // checking for it.
                Thread.Sleep(4000);
                Assert.True(File.Exists(Path.Combine(temp, "PerfectCamUtilityUpgrader.exe")));
                // pgrep returns 0 only if some process's command line matches the copy's path.
                Assert.Equal(0, Run("pgrep", "-f " + temp + "/PerfectCamUtilityUpgrader.exe"));
            }
            finally
            {
                // Kills the copy even when an assertion fails.
                Run("pkill", "-f " + temp + "/PerfectCamUtilityUpgrader.exe");
            }
        }

        private static int Run(string file, string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}

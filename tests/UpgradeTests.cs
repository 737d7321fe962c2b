using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PerfectCamUtilityUpgrader.Tests
{
    public class UpgradeTests : IDisposable
    {
        internal static readonly string Setup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PerfectCamSetup.exe");
        private readonly string programFiles = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string install;
        /// <summary>
        /// xUnit makes a new instance per test, so the count covers only that test's boxes.
        /// </summary>
        private readonly MessageBoxCloser boxes = new MessageBoxCloser();

        public UpgradeTests()
        {
            install = Path.Combine(programFiles, "PerfectCam Utility");
            Directory.CreateDirectory(programFiles);
            // Processes started afterwards inherit this, so the setup run under mono installs into
            // the temp folder.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", programFiles);
        }

        public void Dispose()
        {
            boxes.Dispose();
            Directory.Delete(programFiles, true);
        }

        [Fact]
        public void UpgradeKeepsTheSettingsStopsTheCameraProgramsAndInstallsTheNewSetup()
        {
            Process.Start(new ProcessStartInfo("mono", "\"" + Setup + "\"") { UseShellExecute = false }).WaitForExit();
            // These .ini files must survive the upgrade.
            File.WriteAllText(Path.Combine(install, "PerfectCam.ini"), "[Camera]\nZoom=3\n");
            File.WriteAllText(Path.Combine(install, "Settings.ini"), "[User]\nName=Ann\n");
            // The old version is written so a successful upgrade must overwrite it.
            File.WriteAllText(Path.Combine(install, "version.txt"), "1.0");
            string dexVideo = Path.Combine(programFiles, "DexVideo");
            // A copy of sleep named DexVideo, running for 600 seconds, gives the upgrader a camera
            // process to stop.
            File.Copy("/bin/sleep", dexVideo);
            Process camera = Process.Start(new ProcessStartInfo(dexVideo, "600") { UseShellExecute = false });

            // Application.Run blocks until the form closes and pumps messages, letting the
            // closer's timer tick.
            Application.Run(new PerfectCamUtilityUpgrader(new Uri(Setup), Path.GetTempPath()));
            // Mono's Application.Exit on the worker thread can leave a second WM_QUIT for this thread: drain it.
            Thread.Sleep(500);
            Application.DoEvents();

            Assert.Equal("[Camera]\nZoom=3\n", File.ReadAllText(Path.Combine(install, "PerfectCam.ini")));
            Assert.Equal("[User]\nName=Ann\n", File.ReadAllText(Path.Combine(install, "Settings.ini")));
            // The setup writes its own assembly version, so a match shows the new setup ran.
            Assert.Equal(AssemblyName.GetAssemblyName(Setup).Version.ToString(), File.ReadAllText(Path.Combine(install, "version.txt")));
            Assert.True(camera.WaitForExit(5000));
            Assert.Equal(2, boxes.Closed);
        }

        [Theory]
        [InlineData(false, "")]
        [InlineData(true, ".missing")]
        public void MissingInstallFolderOrFailedDownloadChangesNothing(bool installed, string missing)
        {
            if (installed)
            {
                Process.Start(new ProcessStartInfo("mono", "\"" + Setup + "\"") { UseShellExecute = false }).WaitForExit();
            }
            // Appending ".missing" names a file that does not exist, so the download fails; when
            // installed is false, the install folder is missing instead.
            using (new PerfectCamUtilityUpgrader(new Uri(Setup + missing), Path.GetTempPath()))
            {
                // Pumps messages for two seconds so the upgrader's boxes are shown and closed.
                for (DateTime end = DateTime.Now.AddSeconds(2); DateTime.Now < end; Thread.Sleep(50))
                {
                    Application.DoEvents();
                }
            }

            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "PerfectCamSetup.exe")));
            // unins000.exe exists only if the setup ran before the upgrader, showing that the
            // install was left as it was.
            Assert.Equal(installed, File.Exists(Path.Combine(install, "unins000.exe")));
            Assert.Equal(2, boxes.Closed);
        }
    }
}

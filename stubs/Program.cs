// Stand-in for the camera utility's setup (PerfectCamSetup.exe) and its uninstaller (unins000.exe).
// Run as PerfectCamSetup.exe it installs into <ProgramFiles(x86)>\PerfectCam Utility: it puts itself
// there as unins000.exe and writes version.txt with its own version, leaving any .ini file alone.
// Run as unins000.exe it removes that folder with all in it.
using System;
using System.IO;

namespace PerfectCamSetup
{
    static class Program
    {
        static void Main()
        {
            string self = typeof(Program).Assembly.Location;

            if (Path.GetFileName(self).Equals("unins000.exe", StringComparison.OrdinalIgnoreCase))
            {
                Directory.Delete(Path.GetDirectoryName(self), true);
                return;
            }

            string dir = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)"), "PerfectCam Utility");
            Directory.CreateDirectory(dir);
            File.Copy(self, Path.Combine(dir, "unins000.exe"), true);
            File.WriteAllText(Path.Combine(dir, "version.txt"), typeof(Program).Assembly.GetName().Version.ToString());
        }
    }
}

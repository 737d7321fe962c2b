/*
 * Makes the program run from the temp folder. Started anywhere else, it copies its own executable
 * there, launches the copy and exits. Started from temp, it opens the upgrader form for a fixed
 * installer address with temp as the download folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace PerfectCamUtilityUpgrader
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // GetTempPath ends with a separator, so one is appended to StartupPath before the two
            // are compared.
            if (Application.StartupPath + Path.DirectorySeparatorChar != Path.GetTempPath())
            {
                File.Copy(Application.StartupPath + "\\" + AppDomain.CurrentDomain.FriendlyName, Path.GetTempPath() + AppDomain.CurrentDomain.FriendlyName, true);

                ProcessStartInfo startInfo = new ProcessStartInfo(Path.GetTempPath() + AppDomain.CurrentDomain.FriendlyName);
                startInfo.WindowStyle = ProcessWindowStyle.Normal;

                // The using block only disposes the handle; this process does not wait for the
                // copy to finish.
                using (Process exeProcess = Process.Start(startInfo))
                {
                }
                Application.Exit();
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new PerfectCamUtilityUpgrader(
                    new Uri("http://downloads.example/PerfectCamSetup.exe"),
                    Path.GetTempPath()));
            }
        }
    }
}

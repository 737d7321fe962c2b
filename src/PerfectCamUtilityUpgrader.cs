/*
 * Downloads an installer into a destination folder with a WebClient, shows the progress in a small
 * form, and then runs the upgrade on a worker thread. The worker saves two settings files from the
 * install folder to the temp folder, ends several named processes, and runs the existing
 * uninstaller and waits for it. It then restores the settings files and runs the downloaded setup.
 * The constructor first clears stale copies from the temp folder, so the later existence checks
 * only see files copied or downloaded in this run. The download starts only when the install
 * folder exists; the client's completion event drives everything after it.
 */
using System.Windows.Forms;
using System.Net;
using System.Diagnostics;
using System.ComponentModel;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms.Layout;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;

namespace PerfectCamUtilityUpgrader
{
    public class PerfectCamUtilityUpgrader : Form
    {
        private readonly string filename;
        /// <summary>
        /// Where the download is written: destDir joined with filename.
        /// </summary>
        private readonly string fullPath;
        private readonly Uri url;
        /// <summary>
        /// One client per form; its two events are wired in the constructor before Start can call
        /// DownloadFileAsync.
        /// </summary>
        private WebClient client;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(String Section, String Key, String Default, StringBuilder RetVal, int Size, String FilePath);

        public PerfectCamUtilityUpgrader(Uri url, string destDir)
        {
            InitializeComponent();
            MessageBox.Show("Please close as many programs as you can including Web Browsers, Sota Hub and Dentrix Ascend Acquisition Agent.");

            this.url = url;
            this.client = new WebClient();
            this.client.DownloadProgressChanged += this.client_DownloadProgressChanged;
            this.client.DownloadFileCompleted += this.client_DownloadFileCompleted;

            // Takes the last path segment of the address, so a path of /files/Setup.exe gives
            // "Setup.exe".
            filename = Path.GetFileName(url.LocalPath);
            fullPath = destDir + Path.DirectorySeparatorChar + filename;

            filenameLabel.Text = filename;

            // Deleting leftovers means the restore step later copies only the settings saved
            // during this run, not copies from an earlier run.
            if (File.Exists(Path.GetTempPath() + "PerfectCamSetup.exe"))
            {
                File.Delete(Path.GetTempPath() + "PerfectCamSetup.exe");
            }

            if (File.Exists(Path.GetTempPath() + "PerfectCam.ini"))
            {
                File.Delete(Path.GetTempPath() + "PerfectCam.ini");
            }

            if (File.Exists(Path.GetTempPath() + "Settings.ini"))
            {
                File.Delete(Path.GetTempPath() + "Settings.ini");
            }

            // Without the install folder the form still opens, but nothing is downloaded and no
            // upgrade step runs.
            if (Directory.Exists(ProgramFilesx86() + @"\PerfectCam Utility"))
            {
                Start();
            }
            else
            {
                MessageBox.Show("The folder " + ProgramFilesx86() + @"\PerfectCam Utility was not found.");
            }
        }

        /// <summary>
        /// A cancelled or failed download shows a message and stops there. Otherwise the upgrade
        /// runs on a new thread, so the form's thread is not blocked while the code waits for the
        /// uninstaller and the setup.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                MessageBox.Show("The download of " + filename + " failed.");
                return;
            }

            Thread t = new Thread(new ThreadStart(this.DownloadFinished));
            t.Start();
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100, which fits the progress bar's default range
            // because the designer code leaves Minimum and Maximum unchanged.
            progressBar.Value = e.ProgressPercentage;
        }

        public void Start()
        {
            client.DownloadFileAsync(url, fullPath);
        }

        /// <summary>
        /// The order matters. The settings are copied out before the uninstaller runs, the
        /// uninstaller is waited for before they are copied back, and the folder is recreated in
        /// case uninstalling removed it, so the restore copies have a target.
        /// </summary>
        private void DownloadFinished()
        {
            if (File.Exists(ProgramFilesx86() + @"\PerfectCam Utility\PerfectCam.ini"))
            {
                File.Copy(ProgramFilesx86() + @"\PerfectCam Utility\PerfectCam.ini", Path.GetTempPath() + "PerfectCam.ini", true);
            }
            if (File.Exists(ProgramFilesx86() + @"\PerfectCam Utility\Settings.ini"))
            {
                File.Copy(ProgramFilesx86() + @"\PerfectCam Utility\Settings.ini", Path.GetTempPath() + "Settings.ini", true);
            }

            // Every running instance with each of these names is killed outright, with no request
            // to close first.
            foreach (Process p in Process.GetProcessesByName("Teams"))
            {
                p.Kill();
            }
            foreach (Process p in Process.GetProcessesByName("Skype"))
            {
                p.Kill();
            }
            foreach (Process p in Process.GetProcessesByName("DexVideo"))
            {
                p.Kill();
            }
            foreach (Process p in Process.GetProcessesByName("PerfectCam"))
            {
                p.Kill();
            }
            foreach (Process p in Process.GetProcessesByName("PerfectCam_Helper"))
            {
                p.Kill();
            }

            // If there is no uninstaller, this step is skipped and the setup later runs over the
            // existing folder.
            if (File.Exists(ProgramFilesx86() + @"\PerfectCam Utility\unins000.exe"))
            {
                ProcessStartInfo ProcessInfo;
                Process Process;

                ProcessInfo = new ProcessStartInfo(ProgramFilesx86() + @"\PerfectCam Utility\unins000.exe");
                ProcessInfo.CreateNoWindow = false;
                ProcessInfo.UseShellExecute = true;
                ProcessInfo.WindowStyle = ProcessWindowStyle.Normal;
                ProcessInfo.Arguments = "/SILENT, /VERYSILENT /NORESTART";

                Process = Process.Start(ProcessInfo);

                Process.WaitForExit();
            }

            if (!Directory.Exists(ProgramFilesx86() + @"\PerfectCam Utility"))
            {
                Directory.CreateDirectory(ProgramFilesx86() + @"\PerfectCam Utility");
            }

            if (File.Exists(Path.GetTempPath() + "PerfectCam.ini"))
            {
                File.Copy(Path.GetTempPath() + "PerfectCam.ini", ProgramFilesx86() + @"\PerfectCam Utility\PerfectCam.ini", true);
            }

            if (File.Exists(Path.GetTempPath() + "Settings.ini"))
            {
                File.Copy(Path.GetTempPath() + "Settings.ini", ProgramFilesx86() + @"\PerfectCam Utility\Settings.ini", true);
            }

            // The form turns green, shows the finish message and exits only when the setup file
            // exists and has exited. Otherwise the thread ends and the form stays open.
            if (File.Exists(Path.GetTempPath() + @"\PerfectCamSetup.exe"))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(Path.GetTempPath() + @"\PerfectCamSetup.exe");
                startInfo.WindowStyle = ProcessWindowStyle.Normal;

                using (Process exeProcess = Process.Start(startInfo))
                {
                    exeProcess.WaitForExit();
                }

                // Invoke is needed because this runs on the worker thread and BackColor belongs to
                // the form's thread.
                this.Invoke(new Action(() => this.BackColor = Color.LightGreen));

                MessageBox.Show("Upgrade finished!");

                Application.Exit();
            }
        }

        /// <summary>
        /// Returns the 32-bit Program Files folder. A 64-bit process (8-byte pointers), or a 32-bit
        /// process on 64-bit Windows where PROCESSOR_ARCHITEW6432 is set, reads ProgramFiles(x86).
        /// A 32-bit process on 32-bit Windows reads ProgramFiles.
        /// </summary>
        public static string ProgramFilesx86()
        {
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label filenameLabel;

        private void InitializeComponent()
        {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.filenameLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.progressBar.Location = new System.Drawing.Point(6, 19);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(188, 23);
            this.progressBar.TabIndex = 11;
            // 
            // filenameLabel
            // 
            this.filenameLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.filenameLabel.Location = new System.Drawing.Point(6, 6);
            this.filenameLabel.Name = "filenameLabel";
            this.filenameLabel.Size = new System.Drawing.Size(188, 13);
            this.filenameLabel.TabIndex = 12;
            this.filenameLabel.Text = "<None>";
            // 
            // PerfectCamUtilityUpgrader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.filenameLabel);
            this.Name = "PerfectCamUtilityUpgrader";
            this.Padding = new System.Windows.Forms.Padding(6);
            this.Size = new System.Drawing.Size(200, 152);
            this.ResumeLayout(false);

        }

        #endregion
    }
}

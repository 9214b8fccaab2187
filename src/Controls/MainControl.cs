/*
 * Hosts the start page and checks for program updates against an Azure blob container. OnLoad
 * builds the blob manager, throttles its download progress into Controller.ReportProgress, and
 * starts a background check that only reports status. CheckForUpdate first checks the license,
 * then runs the same check with installing enabled. That run compares the latest blob's version
 * and MD5 with the running program, downloads the new executable to the temp folder, starts an
 * extracted updater and exits. blobMgr, latestVersion and sw are shared between the check and the
 * progress handler, so OnLoad must run before any check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using BigBang;
using BigBang.Azure;
using BigBang.Enumerations;
using Microsoft.WindowsAzure.Storage.Blob;

namespace UIHelpers.Controls
{
    public class MainControl : UserControl
    {
        #region Fields (2) 

        /// <summary>
        /// Created in OnLoad; CheckForUpdateAsync uses it without a null test, so no check may run
        /// before the control has loaded.
        /// </summary>
        private UIUBlobManager blobMgr;
        private System.Version currentVersion;
        private System.Version latestVersion;

        /// <summary>
        /// Created for each download in CheckForUpdateAsync and read by the ProgressChanged handler
        /// to space out progress reports.
        /// </summary>
        private Stopwatch sw;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.LinkLabel linkLabelUIU5UserGuide;
        private System.Windows.Forms.LinkLabel linkLabelSupport;

        #endregion Fields 

        #region Properties (1) 

        public Controller Controller
        {
            get { return Controller.Instance; }
        }

        #endregion Properties 

        #region Constructors (1) 

        public MainControl()
        {
            InitializeComponent();
            Dock = DockStyle.Fill;
        }

        #endregion Constructors 

        #region Methods (8) 

        // Public Methods (1) 

        public async void CheckForUpdate()
        {
            // A missing key, or one whose expiration date is before today, stops the check before
            // anything is marked busy; a key that expires today still passes.
            if (Controller.LicenseKey == null || Controller.LicenseKey.ExpirationDate < DateTime.Today)
            {
                MessageBox.Show("The License Key registered on this PC is invalid or has expired.\r\n\r\nThe License Key registered on this PC can be updated from the Main Menu's \"Licensing\" option.",
                    "Universal Imaging Utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            Controller.IsBusy = true;
            try
            {
                await CheckForUpdateAsync(true);
            }
            catch (Exception ex)
            {
                // A failed lookup or download is reported, and the window is no longer busy.
                Controller.Log.Write(ex);
                Controller.ReportProgress(0, 0, false, "Unable to check for updates: " + ex.Message);
            }
            // Reached after success and after a caught failure alike, and also after an update has
            // already called Application.Exit.
            Controller.IsBusy = false;
        }

        // Private Methods (5) 

        private async Task CheckForUpdateAsync(bool update)
        {
            // Opening and closing a stream to a fixed address serves as a connectivity probe. Any
            // exception there, of whatever kind, is reported as a missing internet connection and
            // ends the check.
            try
            {
                using (var testClient = new WebClient())
                using (testClient.OpenRead(@"http://clients3.google.com/generate_204"))
                { }
            }
            catch
            {
                Controller.ReportProgress(0, 0, false, "Unable to check for updates: An internet connection is not available.");
                return;
            }

            // Controller.Version must parse as a System.Version; otherwise the constructor throws
            // out of this method.
            currentVersion = new System.Version(Controller.Version);

            latestVersion = new System.Version("0.0.0.0");

            CloudBlockBlob latestCbb = blobMgr.UIU5_GetLatestBlob(Controller.ReleaseChannel);

            if (latestCbb == null)
            {
                Controller?.ReportProgress(0, 0, false, "Unable to reach the update server. Please check the internet connection.");
                return;
            }

            latestVersion = blobMgr.GetBlobVersion(latestCbb);

            bool updateFound = false;

            if (latestVersion != currentVersion)
            {
                if (latestVersion > currentVersion)
                    Controller?.ReportProgress(0, 0, false, @"An upgrade for UIU 5 is available. (Version " + latestVersion.ToString(new[] { 3, 4 }[latestVersion.Revision == 0 ? 0 : 1]) + @")");

                if (latestVersion < currentVersion)
                    Controller?.ReportProgress(0, 0, false, @"A downgrade for UIU 5 is available. (Version " + latestVersion.ToString(new[] { 3, 4 }[latestVersion.Revision == 0 ? 0 : 1]) + @")");

                // Any version difference, higher or lower, counts as an update, so a downgrade on
                // the channel is installed just like a newer release.
                updateFound = true;
            }
            else if (latestCbb.Properties.ContentMD5 != BigBang.Azure.Utilities.MD5Hash(Controller.ExecutionPath))
            {
                // Reached only when the versions match: a stored ContentMD5 that differs from the
                // hash of the running executable marks a rebuild under the same version number.
                Controller?.ReportProgress(0, 0, false, @"A newer revision of UIU 5 is available. (Version " + latestVersion.ToString(new[] { 3, 4 }[latestVersion.Revision == 0 ? 0 : 1]) + @")");
                updateFound = true;
            }
            else
                Controller?.ReportProgress(0, 0, false, @"The UIU 5 is up to date. (Version " + currentVersion.ToString(new[] { 3, 4 }[currentVersion.Revision == 0 ? 0 : 1]) + @")");

            //If updating...
            if (update & updateFound)
            {
                string releaseChannelString = BigBang.Enumerations.Utilities.GetDescription(Controller.ReleaseChannel);

                //Notify any listening parties we're preparing to update...
                for (int x = 0; x <= 100; x++)
                {
                    // 101 steps from 0 to 100 at 20 ms each give a progress bar of about two
                    // seconds before the download. The channel name is added only for channels
                    // other than Stable.
                    Controller.ReportProgress(x, 100, false,
                        (Controller.ReleaseChannel == ReleaseChannels.Stable)
                        ? string.Format("Preparing to update to version {0}...", latestVersion.ToString(new[] { 3, 4 }[latestVersion.Revision == 0 ? 0 : 1]))
                        : string.Format("Preparing to update to version {0} (via {1})...", latestVersion.ToString(new[] { 3, 4 }[latestVersion.Revision == 0 ? 0 : 1]), releaseChannelString));

                    await Task.Delay(20);
                }

                await Task.Delay(1000);

                //Get the new file ready to download...
                var updateFI = new FileInfo(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "UIU5.exe"));

                // The stopwatch must exist before DownloadBlob starts, because the ProgressChanged
                // handler reads it.
                sw = new Stopwatch();
                sw.Start();

                // Not awaited; progress arrives through the ProgressChanged handler attached in
                // OnLoad.
                blobMgr.DownloadBlob(latestCbb, updateFI.FullName);

                sw.Stop();

                await Task.Delay(1000);

                //Show an "Updating" message for 3 seconds...
                Controller.ReportProgress(0, 0, true, "The UIU will now update and restart. Please wait.");
                await Task.Delay(3000);

                string updaterPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "uiu_updater.exe");

                // The updater is embedded as a resource and written to the temp folder, beside the
                // downloaded UIU5.exe.
                BigBang.Resources.ExtractResource("UIHelpers.Resources.Updater.Updater.exe", true, updaterPath);

                var updaterSI = new ProcessStartInfo();
                // Four arguments are passed: this process's id, the running executable's path, the
                // downloaded file, and a UIU5.exe path in the running executable's folder. The
                // three paths are quoted so that spaces survive.
                updaterSI.Arguments = string.Format("{0} \"{1}\" \"{2}\" \"{3}\"",
                    Process.GetCurrentProcess().Id,
                    Application.ExecutablePath,
                    updateFI.FullName,
                    Path.Combine(Directory.GetParent(Application.ExecutablePath).FullName, @"UIU5.exe"));
                updaterSI.WindowStyle = ProcessWindowStyle.Hidden;
                updaterSI.UseShellExecute = false;
                updaterSI.CreateNoWindow = true;
                updaterSI.FileName = updaterPath;

                Process.Start(updaterSI);

                //Quit for the updater to work...
                Controller.IsBusy = false;
                System.Windows.Forms.Application.Exit();
            }
        }

        private void linkLabelSupport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("https://www.vendor.example/Support");
        }

        private void linkLabelUIU5UserGuide_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("https://www.vendor.example/User-Guides/UIU-5-User-Guide");
        }

        // Overrides (1) 

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            blobMgr = new UIUBlobManager();
            blobMgr.InitializeContainerBySharedAccountSignature(UIUBlobManager.SAS_UIU);
            // Reports download progress only when at least 250 ms have passed since the last
            // report, but always passes the final step through so the bar reaches its end.
            // sw.Restart starts the next interval.
            blobMgr.ProgressChanged += (currentStep, totalSteps, indeterminate, message) =>
            {
                if (sw.ElapsedMilliseconds >= 250 || currentStep == totalSteps)
                {
                    Controller.ReportProgress(currentStep, totalSteps, indeterminate, string.Format("Downloading version {0} (via {1}): {2}", latestVersion.ToString(new[] { 3, 4 }[latestVersion.Revision == 0 ? 0 : 1]), BigBang.Enumerations.Utilities.GetDescription(Controller.ReleaseChannel), message));
                    sw.Restart();
                }
            };


            // A failure of the background check is logged and reported, not lost.
            Task.Run(() => CheckForUpdateAsync(false)).ContinueWith(task =>
            {
                // Runs only when the background check faults, for example on an unparsable
                // version; connectivity failures are handled inside the check itself.
                Controller.Log.Write(task.Exception);
                // GetBaseException unwraps the task's AggregateException, so the message shown is
                // that of the innermost error.
                Controller.ReportProgress(0, 0, false, "Unable to check for updates: " + task.Exception.GetBaseException().Message);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the picture is anchored bottom-right, the two link labels carry their
        /// click handlers, and the control auto-sizes with a 1159×396 minimum.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainControl));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.linkLabelUIU5UserGuide = new System.Windows.Forms.LinkLabel();
            this.linkLabelSupport = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(710, 57);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(449, 339);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(20, 20);
            this.label2.Margin = new System.Windows.Forms.Padding(3);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(1057, 76);
            this.label2.TabIndex = 4;
            this.label2.Text = resources.GetString("label2.Text");
            // 
            // linkLabelUIU5UserGuide
            // 
            this.linkLabelUIU5UserGuide.AutoSize = true;
            this.linkLabelUIU5UserGuide.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabelUIU5UserGuide.Location = new System.Drawing.Point(20, 109);
            this.linkLabelUIU5UserGuide.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            this.linkLabelUIU5UserGuide.Name = "linkLabelUIU5UserGuide";
            this.linkLabelUIU5UserGuide.Size = new System.Drawing.Size(360, 16);
            this.linkLabelUIU5UserGuide.TabIndex = 5;
            this.linkLabelUIU5UserGuide.TabStop = true;
            this.linkLabelUIU5UserGuide.Text = "https://www.vendor.example/User-Guides/UIU-5-User-Guide";
            this.linkLabelUIU5UserGuide.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelUIU5UserGuide_LinkClicked);
            // 
            // linkLabelSupport
            // 
            this.linkLabelSupport.AutoSize = true;
            this.linkLabelSupport.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabelSupport.Location = new System.Drawing.Point(20, 135);
            this.linkLabelSupport.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            this.linkLabelSupport.Name = "linkLabelSupport";
            this.linkLabelSupport.Size = new System.Drawing.Size(220, 16);
            this.linkLabelSupport.TabIndex = 6;
            this.linkLabelSupport.TabStop = true;
            this.linkLabelSupport.Text = "https://www.vendor.example/Support";
            this.linkLabelSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelSupport_LinkClicked);
            // 
            // MainControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.linkLabelSupport);
            this.Controls.Add(this.linkLabelUIU5UserGuide);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.MinimumSize = new System.Drawing.Size(1159, 396);
            this.Name = "MainControl";
            this.Size = new System.Drawing.Size(1159, 396);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Methods 
    }
}

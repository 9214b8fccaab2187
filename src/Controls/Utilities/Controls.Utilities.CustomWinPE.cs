/*
 * Hosts a six-page tabbed wizard that gathers Custom Windows PE build options and then starts the
 * media build. On load, the Ghost and output settings are two-way bound to the controller's
 * registry object, so edits are stored as soon as a checkbox or text box changes. The Create Media
 * button is enabled only while its path checks pass; those checks re-run whenever the Ghost fields
 * or output folder change, and again when a build ends. During a build, the controller's IsBusy
 * flag drives enabling: every collected control is disabled except Cancel, which signals the
 * controller's cancellation token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace UIHelpers.Controls.Utilities
{
    public class CustomWinPE : UserControl
    {
        private IContainer components;
        private TabControl tabControl;
        private TabPage tabOverview;
        private Panel panelOverview;
        private Button button1;
        private Label label1;
        private GroupBox groupBox1;
        private Label label10;
        private TabPage tabDeploymentSettings;
        private Panel panelDeploymentSettings;
        /// <summary>
        /// Its property grid is refreshed once in OnLoad, before the bindings are added.
        /// </summary>
        private DeploymentSettingsRecapControl deploymentSettingsRecapControl;
        private Button button4;
        private Label label2;
        private Button button2;
        private TabPage tabDism;
        private Panel panelDism;
        private Button button3;
        private Label label5;
        private Button button7;
        private TabPage tabGhost;
        private Panel panelGhost;
        private GroupBox groupBox2;
        private CheckBox checkBoxIncludeGhostClient;
        private Panel panel3;
        private CheckBox checkBoxStartGhostClientAutomatically;
        private Label label9;
        private Label label8;
        private TextBox textBoxGhostClientPath;
        private Label label6;
        private Button buttonBrowseGhostClient;
        private GroupBox groupBoxGhostImaging;
        private Panel panel2;
        private TextBox textBoxGhostExecutablesDir;
        private Label label7;
        private Button buttonBrowseGhostImagingTools;
        private CheckBox checkBoxIncludeGhostImagingTools;
        private Button buttonTabGhostBack;
        private Label label4;
        private Button buttonTabGhostNext;
        private TabPage tabUIU;
        private Panel panelUIU;
        private Button button6;
        private Label label11;
        private Button button8;
        private TabPage tabCreateMedia;
        private Panel panelCreateMedia;
        /// <summary>
        /// Kept out of FormControls so it can stay usable while a build runs.
        /// </summary>
        private Button buttonCancel;
        private CheckBox checkBoxCreateISOImage;
        private CheckBox checkBoxCreateWIMImage;
        private TextBox textBoxMediaCreationOutputDir;
        private Button buttonBrowseDestinationPath;
        private Label label3;
        private Button button5;
        private Button buttonCreateMedia;

        /// <summary>
        /// Reads the shared singleton on every access, so all instances of this control see the
        /// same busy state, token source and registry settings.
        /// </summary>
        public Controller Controller { get { return Controller.Instance; } }
        /// <summary>
        /// Filled by SetIsBusyState in OnLoad with the direct children of each tab's panel; a new
        /// control placed straight on a panel is toggled only once it is in this list.
        /// </summary>
        public List<Control> FormControls { get; set; }

        public CustomWinPE()
        {
            this.InitializeComponent();
            this.Dock = DockStyle.Fill;
            this.FormControls = new List<Control>();
        }

        /// <summary>
        /// Adds only the direct children of ctrl, not nested ones. A child inside a group box still
        /// follows its container, because WinForms treats a control as disabled whenever its parent
        /// is.
        /// </summary>
        private void SetIsBusyState(Control ctrl)
        {
            foreach (Control control in ctrl.Controls)
                if (!control.Equals(this.buttonCancel))
                    this.FormControls.Add(control);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.deploymentSettingsRecapControl.RefreshPropertyGrid();
            // Paired with the unsubscribe in Dispose, so the singleton does not keep raising
            // events on a disposed control.
            this.Controller.PropertyChanged += this.Controller_PropertyChanged;

            this.SetIsBusyState(this.panelOverview);
            this.SetIsBusyState(this.panelDeploymentSettings);
            this.SetIsBusyState(this.panelDism);
            this.SetIsBusyState(this.panelGhost);
            this.SetIsBusyState(this.panelUIU);
            this.SetIsBusyState(this.panelCreateMedia);

            this.checkBoxIncludeGhostImagingTools.DataBindings.Add("Checked", this.Controller.UIU5Registry, "CustomWindowsPEWizard_IncludeGhostImagingTools", false, DataSourceUpdateMode.OnPropertyChanged);
            // Setting Text raises TextChanged, which re-runs the Create Media check before the
            // binding is attached.
            this.textBoxGhostExecutablesDir.Text = this.Controller.UIU5Registry.CustomWindowsPEWizard_GhostExecutablesDir;
            this.textBoxGhostExecutablesDir.DataBindings.Add("Text", this.Controller.UIU5Registry, "CustomWindowsPEWizard_GhostExecutablesDir", false, DataSourceUpdateMode.OnPropertyChanged);
            this.checkBoxIncludeGhostClient.DataBindings.Add("Checked", this.Controller.UIU5Registry, "CustomWindowsPEWizard_IncludeGhostClient", false, DataSourceUpdateMode.OnPropertyChanged);
            this.checkBoxStartGhostClientAutomatically.DataBindings.Add("Checked", this.Controller.UIU5Registry, "CustomWindowsPEWizard_StartGhostClientAutomatically", false, DataSourceUpdateMode.OnPropertyChanged);
            this.textBoxGhostClientPath.Text = this.Controller.UIU5Registry.CustomWindowsPEWizard_GhostClientDir;
            this.textBoxGhostClientPath.DataBindings.Add("Text", this.Controller.UIU5Registry, "CustomWindowsPEWizard_GhostClientDir", false, DataSourceUpdateMode.OnPropertyChanged);
            
            this.textBoxMediaCreationOutputDir.Text = this.Controller.UIU5Registry.CustomWindowsPEWizard_WinPEOutputDir;
            this.textBoxMediaCreationOutputDir.DataBindings.Add("Text", this.Controller.UIU5Registry, "CustomWindowsPEWizard_WinPEOutputDir", false, DataSourceUpdateMode.OnPropertyChanged);
            this.checkBoxCreateWIMImage.DataBindings.Add("Checked", this.Controller.UIU5Registry, "CustomWindowsPEWizard_CreateWIMImage", false, DataSourceUpdateMode.OnPropertyChanged);
            this.checkBoxCreateISOImage.DataBindings.Add("Checked", this.Controller.UIU5Registry, "CustomWindowsPEWizard_CreateISOImage", false, DataSourceUpdateMode.OnPropertyChanged);

            // The handler ignores its arguments, so null is passed; this sets the initial button
            // state from the stored settings.
            this.tabCreateMedia_PropertyChanged(this, null);
        }

        private void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsBusy is handled; any other property change from the controller is ignored
            // here.
            if (e.PropertyName.Equals("IsBusy"))
            {
                if (this.Controller.IsBusy)
                {
                    foreach (Control control in this.FormControls)
                        control.Enabled = false;

                    // Set after the loop, so Cancel is the only usable control during a build.
                    this.buttonCancel.Enabled = true;
                }
                else
                {
                    foreach (Control control in this.FormControls)
                        control.Enabled = true;

                    this.buttonCancel.Enabled = false;
                    // Create Media stays disabled while the output folder or Ghost paths are invalid.
                    this.tabCreateMedia_PropertyChanged(this, null);
                }
            }
        }

        private void buttonNext_Click(object sender, EventArgs e)
        {
            // Pages follow the order they were added in InitializeComponent. The first page has no
            // Back button and the last has no Next button, so this stays within the six pages.
            this.tabControl.SelectedIndex++;
        }

        private void buttonBack_Click(object sender, EventArgs e)
        {
            this.tabControl.SelectedIndex--;
        }

        private async void buttonCreateMedia_Click(object sender, EventArgs e)
        {
            // Setting IsBusy raises PropertyChanged, which disables the form before work begins,
            // and a fresh token source replaces any earlier one.
            this.Controller.IsBusy = true;
            this.Controller.CancellationTokenSource = new CancellationTokenSource();

            // The default value of the enum has no bits set, and ONLINE is always added. For
            // example, with ISO checked and WIM unchecked, the flags are ONLINE | ISO.
            var flags = new WinPECreator2.MediaCreationFlags();
            flags |= WinPECreator2.MediaCreationFlags.ONLINE;
            if (this.checkBoxCreateISOImage.Checked)
                flags |= WinPECreator2.MediaCreationFlags.ISO;
            if (this.checkBoxCreateWIMImage.Checked)
                flags |= WinPECreator2.MediaCreationFlags.WIM;

            // If Controller.DISM is false, no build runs, result stays false and the failure
            // message is reported.
            bool result = false;
            if (this.Controller.DISM)
            {
                // Runs the build on a thread-pool thread so the UI stays responsive. The closure
                // writes result, which is read only after this await completes.
                await Task.Run(async () =>
                {
                    try
                    {
                        result = await WinPECreator2.CreateMedia(WinPECreator2.MediaCreationWizard.CustomWindowsPE, flags,
                          this.Controller.UIU5Registry.CustomWindowsPEWizard_WinPEOutputDir);
                    }
                    catch (Exception ex)
                    {
                        // Any exception counts as a failed build: it is logged, followed by a
                        // second Write call with no arguments.
                        result = false;
                        this.Controller.Log.Write(ex);
                        this.Controller.Log.Write();
                    }
                    finally
                    {
                        // Runs after a failed or cancelled build too, so no image is left mounted.
                        Classes.UIU.CleanupMountpoints();
                    }
                    return;
                });
            }

            if (result)
                this.Controller.ReportProgress(1, 1, false, "Built Custom Windows PE media successfully.");
            else
                this.Controller.ReportProgress(1, 1, false, "Media creation failed. Please review the log.");

            // Clearing IsBusy re-enables the form and re-runs the Create Media check through
            // Controller_PropertyChanged.
            this.Controller.IsBusy = false;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // MessageBoxDefaultButton.Button2 makes the Cancel button the default, so pressing
            // Enter keeps the build going.
            var answer = MessageBox.Show("Cancelling the Windows PE build will cause the build process to stop as soon as possible, and all changes will be lost.\n\nAre you sure you'd like to continue?",
                "Cancel Windows PE Build", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

            // The null-conditional guards cover a controller or token source that has not been set
            // up yet.
            if (answer == DialogResult.OK)
                this.Controller?.CancellationTokenSource?.Cancel();
        }

        private void buttonBrowseDestinationPath_Click(object sender, EventArgs e)
        {
            using var dialog = new FolderBrowserDialog();
            dialog.Description = "Choose a directory to store the customized Windows PE image";
            dialog.RootFolder = Environment.SpecialFolder.Desktop;
            dialog.ShowNewFolderButton = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Changing Text re-runs the Create Media check, and the OnPropertyChanged binding
                // writes the new folder to the registry.
                this.textBoxMediaCreationOutputDir.Text = dialog.SelectedPath;
            }
        }

        private void tabCreateMedia_PropertyChanged(object sender, EventArgs e)
        {
            // Disabled first so that every early return below leaves it disabled; it is enabled
            // only if all checks pass.
            this.buttonCreateMedia.Enabled = false;
            // With an empty path, Path.Combine returns just the file name, so File.Exists resolves
            // it against the current working directory.
            if (this.checkBoxIncludeGhostClient.Checked)
                if (!File.Exists(Path.Combine(this.textBoxGhostClientPath.Text, "ngctw32.exe")))
                    return;
            // Either executable is enough here. For example, a folder with only Ghost64.exe passes
            // this check.
            if (this.checkBoxIncludeGhostImagingTools.Checked)
                if (!File.Exists(Path.Combine(this.textBoxGhostExecutablesDir.Text, "Ghost32.exe")) && !File.Exists(Path.Combine(this.textBoxGhostExecutablesDir.Text, "Ghost64.exe")))
                    return;
            // Directory.Exists returns false for an empty string, so a blank output folder keeps
            // the button disabled.
            if (!Directory.Exists(this.textBoxMediaCreationOutputDir.Text))
                return;

            this.buttonCreateMedia.Enabled = true;
        }

        private void buttonBrowseGhostClientDirectory_Click(object sender, EventArgs e)
        {
            using var dialog = new FolderBrowserDialog();
            dialog.RootFolder = Environment.SpecialFolder.Desktop;
            dialog.Description = "Please select the Ghost installation directory, or a directory containing the Ghost Client (ngctw32.exe) executable file.";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Closing the dialog without OK leaves the current path untouched.
                if (File.Exists(Path.Combine(dialog.SelectedPath, "ngctw32.exe")))
                    this.textBoxGhostClientPath.Text = dialog.SelectedPath;
                else
                {
                    MessageBox.Show("Ghost Client executable file (ngctw32.exe) could not be located.", "Ghost Client", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // Clearing the text re-runs the Create Media check, which disables the button
                    // while Include Ghost Client is checked.
                    this.textBoxGhostClientPath.Text = string.Empty;
                }
            }
        }

        private void buttonBrowseGhostExecutablesDirectory_Click(object sender, EventArgs e)
        {
            using var dialog = new FolderBrowserDialog();
            dialog.RootFolder = Environment.SpecialFolder.Desktop;
            dialog.Description = "Please select the Ghost installation directory, or a directory containing the Ghost32.exe and Ghost64.exe executable files.";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Unlike the Create Media check, this browse requires both Ghost32.exe and
                // Ghost64.exe in the chosen folder.
                if (File.Exists(Path.Combine(dialog.SelectedPath, "Ghost32.exe")) && File.Exists(Path.Combine(dialog.SelectedPath, "Ghost64.exe")))
                    this.textBoxGhostExecutablesDir.Text = dialog.SelectedPath;
                else
                {
                    MessageBox.Show("Ghost executable files (Ghost32.exe & Ghost64.exe) could not be located.", "Ghost Executable Files", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.textBoxGhostExecutablesDir.Text = string.Empty;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only an explicit dispose unsubscribes from the singleton; finalizer calls skip
            // managed cleanup.
            if (disposing)
                this.Controller.PropertyChanged -= this.Controller_PropertyChanged;
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the six tab pages in order: Overview, Deployment Settings, DISM, Ghost, UIU and
        /// Create Media. Every Next and Back button shares the two index handlers. The Ghost
        /// checkboxes, the Ghost path boxes and the output folder box raise the Create Media check,
        /// but the WIM, ISO and auto-start checkboxes do not. Long label texts are loaded from the
        /// control's resources, and layout is suspended until all controls are placed.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(CustomWinPE));
            this.tabControl = new TabControl();
            this.tabOverview = new TabPage();
            this.panelOverview = new Panel();
            this.button1 = new Button();
            this.label1 = new Label();
            this.groupBox1 = new GroupBox();
            this.label10 = new Label();
            this.tabDeploymentSettings = new TabPage();
            this.panelDeploymentSettings = new Panel();
            this.deploymentSettingsRecapControl = new DeploymentSettingsRecapControl();
            this.button4 = new Button();
            this.label2 = new Label();
            this.button2 = new Button();
            this.tabDism = new TabPage();
            this.panelDism = new Panel();
            this.button3 = new Button();
            this.label5 = new Label();
            this.button7 = new Button();
            this.tabGhost = new TabPage();
            this.panelGhost = new Panel();
            this.groupBox2 = new GroupBox();
            this.checkBoxIncludeGhostClient = new CheckBox();
            this.panel3 = new Panel();
            this.checkBoxStartGhostClientAutomatically = new CheckBox();
            this.label9 = new Label();
            this.label8 = new Label();
            this.textBoxGhostClientPath = new TextBox();
            this.label6 = new Label();
            this.buttonBrowseGhostClient = new Button();
            this.groupBoxGhostImaging = new GroupBox();
            this.panel2 = new Panel();
            this.textBoxGhostExecutablesDir = new TextBox();
            this.label7 = new Label();
            this.buttonBrowseGhostImagingTools = new Button();
            this.checkBoxIncludeGhostImagingTools = new CheckBox();
            this.buttonTabGhostBack = new Button();
            this.label4 = new Label();
            this.buttonTabGhostNext = new Button();
            this.tabUIU = new TabPage();
            this.panelUIU = new Panel();
            this.button6 = new Button();
            this.label11 = new Label();
            this.button8 = new Button();
            this.tabCreateMedia = new TabPage();
            this.panelCreateMedia = new Panel();
            this.buttonCancel = new Button();
            this.checkBoxCreateISOImage = new CheckBox();
            this.checkBoxCreateWIMImage = new CheckBox();
            this.textBoxMediaCreationOutputDir = new TextBox();
            this.buttonBrowseDestinationPath = new Button();
            this.label3 = new Label();
            this.button5 = new Button();
            this.buttonCreateMedia = new Button();
            this.tabControl.SuspendLayout();
            this.tabOverview.SuspendLayout();
            this.panelOverview.SuspendLayout();
            this.tabDeploymentSettings.SuspendLayout();
            this.panelDeploymentSettings.SuspendLayout();
            this.tabDism.SuspendLayout();
            this.panelDism.SuspendLayout();
            this.tabGhost.SuspendLayout();
            this.panelGhost.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.groupBoxGhostImaging.SuspendLayout();
            this.panel2.SuspendLayout();
            this.tabUIU.SuspendLayout();
            this.panelUIU.SuspendLayout();
            this.tabCreateMedia.SuspendLayout();
            this.panelCreateMedia.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabOverview);
            this.tabControl.Controls.Add(this.tabDeploymentSettings);
            this.tabControl.Controls.Add(this.tabDism);
            this.tabControl.Controls.Add(this.tabGhost);
            this.tabControl.Controls.Add(this.tabUIU);
            this.tabControl.Controls.Add(this.tabCreateMedia);
            this.tabControl.Dock = DockStyle.Fill;
            this.tabControl.Location = new Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(1156, 392);
            this.tabControl.TabIndex = 3;
            // 
            // tabOverview
            // 
            this.tabOverview.Controls.Add(this.panelOverview);
            this.tabOverview.Location = new Point(4, 22);
            this.tabOverview.Name = "tabOverview";
            this.tabOverview.Padding = new Padding(3);
            this.tabOverview.Size = new Size(1148, 366);
            this.tabOverview.TabIndex = 0;
            this.tabOverview.Text = "Overview";
            this.tabOverview.UseVisualStyleBackColor = true;
            // 
            // panelOverview
            // 
            this.panelOverview.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelOverview.Controls.Add(this.button1);
            this.panelOverview.Controls.Add(this.label1);
            this.panelOverview.Controls.Add(this.groupBox1);
            this.panelOverview.Controls.Add(this.label10);
            this.panelOverview.Location = new Point(13, 13);
            this.panelOverview.Margin = new Padding(10);
            this.panelOverview.Name = "panelOverview";
            this.panelOverview.Size = new Size(1122, 340);
            this.panelOverview.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button1.Location = new Point(1002, 317);
            this.button1.Name = "button1";
            this.button1.Size = new Size(120, 23);
            this.button1.TabIndex = 8;
            this.button1.Text = "Next";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += this.buttonNext_Click;
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label1.Location = new Point(3, 67);
            this.label1.Name = "label1";
            this.label1.Size = new Size(1116, 36);
            this.label1.TabIndex = 7;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.Location = new Point(3, 45);
            this.groupBox1.Margin = new Padding(3, 10, 3, 20);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(1122, 2);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label10.ForeColor = Color.FromArgb(60, 102, 176);
            this.label10.Location = new Point(3, 10);
            this.label10.Margin = new Padding(3, 10, 3, 0);
            this.label10.Name = "label10";
            this.label10.Size = new Size(307, 25);
            this.label10.TabIndex = 5;
            this.label10.Text = "Custom Windows PE Overview";
            // 
            // tabDeploymentSettings
            // 
            this.tabDeploymentSettings.Controls.Add(this.panelDeploymentSettings);
            this.tabDeploymentSettings.Location = new Point(4, 22);
            this.tabDeploymentSettings.Name = "tabDeploymentSettings";
            this.tabDeploymentSettings.Padding = new Padding(3);
            this.tabDeploymentSettings.Size = new Size(1148, 366);
            this.tabDeploymentSettings.TabIndex = 1;
            this.tabDeploymentSettings.Text = "Deployment Settings";
            this.tabDeploymentSettings.UseVisualStyleBackColor = true;
            // 
            // panelDeploymentSettings
            // 
            this.panelDeploymentSettings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelDeploymentSettings.Controls.Add(this.deploymentSettingsRecapControl);
            this.panelDeploymentSettings.Controls.Add(this.button4);
            this.panelDeploymentSettings.Controls.Add(this.label2);
            this.panelDeploymentSettings.Controls.Add(this.button2);
            this.panelDeploymentSettings.Location = new Point(13, 13);
            this.panelDeploymentSettings.Margin = new Padding(10);
            this.panelDeploymentSettings.Name = "panelDeploymentSettings";
            this.panelDeploymentSettings.Size = new Size(1122, 340);
            this.panelDeploymentSettings.TabIndex = 1;
            // 
            // deploymentSettingsRecapControl
            // 
            this.deploymentSettingsRecapControl.Anchor = AnchorStyles.Top;
            this.deploymentSettingsRecapControl.Location = new Point(0, 83);
            this.deploymentSettingsRecapControl.Name = "deploymentSettingsRecapControl";
            this.deploymentSettingsRecapControl.Size = new Size(1122, 228);
            this.deploymentSettingsRecapControl.TabIndex = 13;
            // 
            // button4
            // 
            this.button4.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button4.Location = new Point(876, 317);
            this.button4.Name = "button4";
            this.button4.Size = new Size(120, 23);
            this.button4.TabIndex = 12;
            this.button4.Text = "Back";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += this.buttonBack_Click;
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label2.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label2.Location = new Point(3, 0);
            this.label2.Margin = new Padding(3, 0, 3, 10);
            this.label2.Name = "label2";
            this.label2.Size = new Size(1116, 70);
            this.label2.TabIndex = 10;
            this.label2.Text = resources.GetString("label2.Text");
            // 
            // button2
            // 
            this.button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button2.Location = new Point(1002, 317);
            this.button2.Name = "button2";
            this.button2.Size = new Size(120, 23);
            this.button2.TabIndex = 9;
            this.button2.Text = "Next";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += this.buttonNext_Click;
            // 
            // tabDism
            // 
            this.tabDism.Controls.Add(this.panelDism);
            this.tabDism.Location = new Point(4, 22);
            this.tabDism.Name = "tabDism";
            this.tabDism.Size = new Size(1148, 366);
            this.tabDism.TabIndex = 4;
            this.tabDism.Text = "DISM";
            this.tabDism.UseVisualStyleBackColor = true;
            // 
            // panelDism
            // 
            this.panelDism.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelDism.Controls.Add(this.button3);
            this.panelDism.Controls.Add(this.label5);
            this.panelDism.Controls.Add(this.button7);
            this.panelDism.Location = new Point(13, 13);
            this.panelDism.Margin = new Padding(10);
            this.panelDism.Name = "panelDism";
            this.panelDism.Size = new Size(1122, 340);
            this.panelDism.TabIndex = 2;
            // 
            // button3
            // 
            this.button3.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button3.Location = new Point(876, 317);
            this.button3.Name = "button3";
            this.button3.Size = new Size(120, 23);
            this.button3.TabIndex = 12;
            this.button3.Text = "Back";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += this.buttonBack_Click;
            // 
            // label5
            // 
            this.label5.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label5.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label5.Location = new Point(3, 0);
            this.label5.Margin = new Padding(3, 0, 3, 10);
            this.label5.Name = "label5";
            this.label5.Size = new Size(1116, 120);
            this.label5.TabIndex = 10;
            this.label5.Text = resources.GetString("label5.Text");
            // 
            // button7
            // 
            this.button7.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button7.Location = new Point(1002, 317);
            this.button7.Name = "button7";
            this.button7.Size = new Size(120, 23);
            this.button7.TabIndex = 9;
            this.button7.Text = "Next";
            this.button7.UseVisualStyleBackColor = true;
            this.button7.Click += this.buttonNext_Click;
            // 
            // tabGhost
            // 
            this.tabGhost.Controls.Add(this.panelGhost);
            this.tabGhost.Location = new Point(4, 22);
            this.tabGhost.Name = "tabGhost";
            this.tabGhost.Size = new Size(1148, 366);
            this.tabGhost.TabIndex = 3;
            this.tabGhost.Text = "Ghost";
            this.tabGhost.UseVisualStyleBackColor = true;
            // 
            // panelGhost
            // 
            this.panelGhost.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelGhost.Controls.Add(this.groupBox2);
            this.panelGhost.Controls.Add(this.groupBoxGhostImaging);
            this.panelGhost.Controls.Add(this.buttonTabGhostBack);
            this.panelGhost.Controls.Add(this.label4);
            this.panelGhost.Controls.Add(this.buttonTabGhostNext);
            this.panelGhost.Location = new Point(13, 13);
            this.panelGhost.Margin = new Padding(10);
            this.panelGhost.Name = "panelGhost";
            this.panelGhost.Size = new Size(1122, 340);
            this.panelGhost.TabIndex = 2;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox2.Controls.Add(this.checkBoxIncludeGhostClient);
            this.groupBox2.Controls.Add(this.panel3);
            this.groupBox2.Location = new Point(3, 145);
            this.groupBox2.Margin = new Padding(10);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(1116, 140);
            this.groupBox2.TabIndex = 19;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "                                      ";
            // 
            // checkBoxIncludeGhostClient
            // 
            this.checkBoxIncludeGhostClient.AutoSize = true;
            this.checkBoxIncludeGhostClient.Location = new Point(6, 0);
            this.checkBoxIncludeGhostClient.Name = "checkBoxIncludeGhostClient";
            this.checkBoxIncludeGhostClient.Size = new Size(121, 17);
            this.checkBoxIncludeGhostClient.TabIndex = 2;
            this.checkBoxIncludeGhostClient.Text = "Include Ghost Client";
            this.checkBoxIncludeGhostClient.UseVisualStyleBackColor = true;
            this.checkBoxIncludeGhostClient.CheckedChanged += this.tabCreateMedia_PropertyChanged;
            // 
            // panel3
            // 
            this.panel3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.panel3.Controls.Add(this.checkBoxStartGhostClientAutomatically);
            this.panel3.Controls.Add(this.label9);
            this.panel3.Controls.Add(this.label8);
            this.panel3.Controls.Add(this.textBoxGhostClientPath);
            this.panel3.Controls.Add(this.label6);
            this.panel3.Controls.Add(this.buttonBrowseGhostClient);
            this.panel3.Location = new Point(13, 26);
            this.panel3.Margin = new Padding(10);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(1090, 101);
            this.panel3.TabIndex = 1;
            // 
            // checkBoxStartGhostClientAutomatically
            // 
            this.checkBoxStartGhostClientAutomatically.AutoSize = true;
            this.checkBoxStartGhostClientAutomatically.Location = new Point(0, 23);
            this.checkBoxStartGhostClientAutomatically.Margin = new Padding(3, 10, 3, 3);
            this.checkBoxStartGhostClientAutomatically.Name = "checkBoxStartGhostClientAutomatically";
            this.checkBoxStartGhostClientAutomatically.Size = new Size(309, 17);
            this.checkBoxStartGhostClientAutomatically.TabIndex = 23;
            this.checkBoxStartGhostClientAutomatically.Text = "Start Ghost Client automatically when Windows PE initializes";
            this.checkBoxStartGhostClientAutomatically.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(45, 0);
            this.label9.Name = "label9";
            this.label9.Size = new Size(411, 13);
            this.label9.TabIndex = 22;
            this.label9.Text = "Ghost Client only supports the x86 architecture. Other architectures are not supported.";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label8.ForeColor = Color.Red;
            this.label8.Location = new Point(0, 0);
            this.label8.Name = "label8";
            this.label8.Size = new Size(45, 13);
            this.label8.TabIndex = 21;
            this.label8.Text = "NOTE:";
            // 
            // textBoxGhostClientPath
            // 
            this.textBoxGhostClientPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxGhostClientPath.Location = new Point(36, 75);
            this.textBoxGhostClientPath.Name = "textBoxGhostClientPath";
            this.textBoxGhostClientPath.Size = new Size(1054, 20);
            this.textBoxGhostClientPath.TabIndex = 20;
            this.textBoxGhostClientPath.TextChanged += this.tabCreateMedia_PropertyChanged;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(-3, 57);
            this.label6.Margin = new Padding(3, 20, 3, 0);
            this.label6.Name = "label6";
            this.label6.Size = new Size(346, 13);
            this.label6.TabIndex = 18;
            this.label6.Text = "Browse to the directory where the Ghost Client (ngctw32.exe) is located:";
            // 
            // buttonBrowseGhostClient
            // 
            this.buttonBrowseGhostClient.Location = new Point(0, 73);
            this.buttonBrowseGhostClient.Name = "buttonBrowseGhostClient";
            this.buttonBrowseGhostClient.Size = new Size(30, 23);
            this.buttonBrowseGhostClient.TabIndex = 19;
            this.buttonBrowseGhostClient.Text = "...";
            this.buttonBrowseGhostClient.UseVisualStyleBackColor = true;
            this.buttonBrowseGhostClient.Click += this.buttonBrowseGhostClientDirectory_Click;
            // 
            // groupBoxGhostImaging
            // 
            this.groupBoxGhostImaging.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBoxGhostImaging.Controls.Add(this.panel2);
            this.groupBoxGhostImaging.Controls.Add(this.checkBoxIncludeGhostImagingTools);
            this.groupBoxGhostImaging.Location = new Point(3, 44);
            this.groupBoxGhostImaging.Name = "groupBoxGhostImaging";
            this.groupBoxGhostImaging.Size = new Size(1116, 88);
            this.groupBoxGhostImaging.TabIndex = 18;
            this.groupBoxGhostImaging.TabStop = false;
            this.groupBoxGhostImaging.Text = "                                                    ";
            // 
            // panel2
            // 
            this.panel2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.panel2.Controls.Add(this.textBoxGhostExecutablesDir);
            this.panel2.Controls.Add(this.label7);
            this.panel2.Controls.Add(this.buttonBrowseGhostImagingTools);
            this.panel2.Location = new Point(13, 26);
            this.panel2.Margin = new Padding(10);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(1090, 45);
            this.panel2.TabIndex = 0;
            // 
            // textBoxGhostExecutablesDir
            // 
            this.textBoxGhostExecutablesDir.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxGhostExecutablesDir.Location = new Point(36, 18);
            this.textBoxGhostExecutablesDir.Name = "textBoxGhostExecutablesDir";
            this.textBoxGhostExecutablesDir.Size = new Size(1054, 20);
            this.textBoxGhostExecutablesDir.TabIndex = 20;
            this.textBoxGhostExecutablesDir.TextChanged += this.tabCreateMedia_PropertyChanged;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(-3, 0);
            this.label7.Margin = new Padding(3, 20, 3, 0);
            this.label7.Name = "label7";
            this.label7.Size = new Size(445, 13);
            this.label7.TabIndex = 18;
            this.label7.Text = "Browse to the directory where the Ghost executables are located (ghost32.exe/ghost64.exe):";
            // 
            // buttonBrowseGhostImagingTools
            // 
            this.buttonBrowseGhostImagingTools.Location = new Point(0, 16);
            this.buttonBrowseGhostImagingTools.Name = "buttonBrowseGhostImagingTools";
            this.buttonBrowseGhostImagingTools.Size = new Size(30, 23);
            this.buttonBrowseGhostImagingTools.TabIndex = 19;
            this.buttonBrowseGhostImagingTools.Text = "...";
            this.buttonBrowseGhostImagingTools.UseVisualStyleBackColor = true;
            this.buttonBrowseGhostImagingTools.Click += this.buttonBrowseGhostExecutablesDirectory_Click;
            // 
            // checkBoxIncludeGhostImagingTools
            // 
            this.checkBoxIncludeGhostImagingTools.AutoSize = true;
            this.checkBoxIncludeGhostImagingTools.Location = new Point(6, 0);
            this.checkBoxIncludeGhostImagingTools.Name = "checkBoxIncludeGhostImagingTools";
            this.checkBoxIncludeGhostImagingTools.Size = new Size(161, 17);
            this.checkBoxIncludeGhostImagingTools.TabIndex = 0;
            this.checkBoxIncludeGhostImagingTools.Text = "Include Ghost Imaging Tools";
            this.checkBoxIncludeGhostImagingTools.UseVisualStyleBackColor = true;
            this.checkBoxIncludeGhostImagingTools.CheckedChanged += this.tabCreateMedia_PropertyChanged;
            // 
            // buttonTabGhostBack
            // 
            this.buttonTabGhostBack.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonTabGhostBack.Location = new Point(876, 317);
            this.buttonTabGhostBack.Name = "buttonTabGhostBack";
            this.buttonTabGhostBack.Size = new Size(120, 23);
            this.buttonTabGhostBack.TabIndex = 12;
            this.buttonTabGhostBack.Text = "Back";
            this.buttonTabGhostBack.UseVisualStyleBackColor = true;
            this.buttonTabGhostBack.Click += this.buttonBack_Click;
            // 
            // label4
            // 
            this.label4.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label4.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label4.Location = new Point(0, 0);
            this.label4.Margin = new Padding(3, 0, 3, 20);
            this.label4.Name = "label4";
            this.label4.Size = new Size(1119, 21);
            this.label4.TabIndex = 10;
            this.label4.Text = "Include Ghost imaging tools and/or Ghost Client in your Custom Windows PE image, if desired.";
            // 
            // buttonTabGhostNext
            // 
            this.buttonTabGhostNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonTabGhostNext.Location = new Point(1002, 317);
            this.buttonTabGhostNext.Name = "buttonTabGhostNext";
            this.buttonTabGhostNext.Size = new Size(120, 23);
            this.buttonTabGhostNext.TabIndex = 9;
            this.buttonTabGhostNext.Text = "Next";
            this.buttonTabGhostNext.UseVisualStyleBackColor = true;
            this.buttonTabGhostNext.Click += this.buttonNext_Click;
            // 
            // tabUIU
            // 
            this.tabUIU.Controls.Add(this.panelUIU);
            this.tabUIU.Location = new Point(4, 22);
            this.tabUIU.Name = "tabUIU";
            this.tabUIU.Size = new Size(1148, 366);
            this.tabUIU.TabIndex = 5;
            this.tabUIU.Text = "UIU";
            this.tabUIU.UseVisualStyleBackColor = true;
            // 
            // panelUIU
            // 
            this.panelUIU.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelUIU.Controls.Add(this.button6);
            this.panelUIU.Controls.Add(this.label11);
            this.panelUIU.Controls.Add(this.button8);
            this.panelUIU.Location = new Point(13, 13);
            this.panelUIU.Margin = new Padding(10);
            this.panelUIU.Name = "panelUIU";
            this.panelUIU.Size = new Size(1122, 340);
            this.panelUIU.TabIndex = 3;
            // 
            // button6
            // 
            this.button6.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button6.Location = new Point(876, 317);
            this.button6.Name = "button6";
            this.button6.Size = new Size(120, 23);
            this.button6.TabIndex = 12;
            this.button6.Text = "Back";
            this.button6.UseVisualStyleBackColor = true;
            this.button6.Click += this.buttonBack_Click;
            // 
            // label11
            // 
            this.label11.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label11.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label11.Location = new Point(3, 0);
            this.label11.Margin = new Padding(3, 0, 3, 10);
            this.label11.Name = "label11";
            this.label11.Size = new Size(1116, 70);
            this.label11.TabIndex = 10;
            this.label11.Text = resources.GetString("label11.Text");
            // 
            // button8
            // 
            this.button8.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button8.Location = new Point(1002, 317);
            this.button8.Name = "button8";
            this.button8.Size = new Size(120, 23);
            this.button8.TabIndex = 9;
            this.button8.Text = "Next";
            this.button8.UseVisualStyleBackColor = true;
            this.button8.Click += this.buttonNext_Click;
            // 
            // tabCreateMedia
            // 
            this.tabCreateMedia.Controls.Add(this.panelCreateMedia);
            this.tabCreateMedia.Location = new Point(4, 22);
            this.tabCreateMedia.Name = "tabCreateMedia";
            this.tabCreateMedia.Size = new Size(1148, 366);
            this.tabCreateMedia.TabIndex = 2;
            this.tabCreateMedia.Text = "Create Media";
            this.tabCreateMedia.UseVisualStyleBackColor = true;
            // 
            // panelCreateMedia
            // 
            this.panelCreateMedia.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelCreateMedia.Controls.Add(this.buttonCancel);
            this.panelCreateMedia.Controls.Add(this.checkBoxCreateISOImage);
            this.panelCreateMedia.Controls.Add(this.checkBoxCreateWIMImage);
            this.panelCreateMedia.Controls.Add(this.textBoxMediaCreationOutputDir);
            this.panelCreateMedia.Controls.Add(this.buttonBrowseDestinationPath);
            this.panelCreateMedia.Controls.Add(this.label3);
            this.panelCreateMedia.Controls.Add(this.button5);
            this.panelCreateMedia.Controls.Add(this.buttonCreateMedia);
            this.panelCreateMedia.Location = new Point(13, 13);
            this.panelCreateMedia.Margin = new Padding(10);
            this.panelCreateMedia.Name = "panelCreateMedia";
            this.panelCreateMedia.Size = new Size(1122, 340);
            this.panelCreateMedia.TabIndex = 2;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.Location = new Point(876, 317);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(120, 23);
            this.buttonCancel.TabIndex = 22;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += this.buttonCancel_Click;
            // 
            // checkBoxCreateISOImage
            // 
            this.checkBoxCreateISOImage.AutoSize = true;
            this.checkBoxCreateISOImage.Location = new Point(36, 65);
            this.checkBoxCreateISOImage.Name = "checkBoxCreateISOImage";
            this.checkBoxCreateISOImage.Size = new Size(112, 17);
            this.checkBoxCreateISOImage.TabIndex = 21;
            this.checkBoxCreateISOImage.Text = "Create .ISO image";
            this.checkBoxCreateISOImage.UseVisualStyleBackColor = true;
            // 
            // checkBoxCreateWIMImage
            // 
            this.checkBoxCreateWIMImage.AutoSize = true;
            this.checkBoxCreateWIMImage.Location = new Point(36, 42);
            this.checkBoxCreateWIMImage.Name = "checkBoxCreateWIMImage";
            this.checkBoxCreateWIMImage.Size = new Size(117, 17);
            this.checkBoxCreateWIMImage.TabIndex = 20;
            this.checkBoxCreateWIMImage.Text = "Create .WIM image";
            this.checkBoxCreateWIMImage.UseVisualStyleBackColor = true;
            // 
            // textBoxMediaCreationOutputDir
            // 
            this.textBoxMediaCreationOutputDir.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxMediaCreationOutputDir.Location = new Point(36, 16);
            this.textBoxMediaCreationOutputDir.Name = "textBoxMediaCreationOutputDir";
            this.textBoxMediaCreationOutputDir.Size = new Size(1086, 20);
            this.textBoxMediaCreationOutputDir.TabIndex = 19;
            this.textBoxMediaCreationOutputDir.TextChanged += this.tabCreateMedia_PropertyChanged;
            // 
            // buttonBrowseDestinationPath
            // 
            this.buttonBrowseDestinationPath.Location = new Point(3, 14);
            this.buttonBrowseDestinationPath.Name = "buttonBrowseDestinationPath";
            this.buttonBrowseDestinationPath.Size = new Size(30, 23);
            this.buttonBrowseDestinationPath.TabIndex = 18;
            this.buttonBrowseDestinationPath.Text = "...";
            this.buttonBrowseDestinationPath.UseVisualStyleBackColor = true;
            this.buttonBrowseDestinationPath.Click += this.buttonBrowseDestinationPath_Click;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(-3, 0);
            this.label3.Name = "label3";
            this.label3.Size = new Size(735, 13);
            this.label3.TabIndex = 14;
            this.label3.Text = "Select a destination directory to which the compiled, UIU-prepared Windows PE environment will be saved, and select one or both of the available formats.";
            // 
            // button5
            // 
            this.button5.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button5.Location = new Point(750, 317);
            this.button5.Name = "button5";
            this.button5.Size = new Size(120, 23);
            this.button5.TabIndex = 13;
            this.button5.Text = "Back";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += this.buttonBack_Click;
            // 
            // buttonCreateMedia
            // 
            this.buttonCreateMedia.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCreateMedia.Location = new Point(1002, 317);
            this.buttonCreateMedia.Name = "buttonCreateMedia";
            this.buttonCreateMedia.Size = new Size(120, 23);
            this.buttonCreateMedia.TabIndex = 9;
            this.buttonCreateMedia.Text = "Create Media";
            this.buttonCreateMedia.UseVisualStyleBackColor = true;
            this.buttonCreateMedia.Click += this.buttonCreateMedia_Click;
            // 
            // CustomWinPE
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "CustomWinPE";
            this.Size = new Size(1156, 392);
            this.tabControl.ResumeLayout(false);
            this.tabOverview.ResumeLayout(false);
            this.panelOverview.ResumeLayout(false);
            this.panelOverview.PerformLayout();
            this.tabDeploymentSettings.ResumeLayout(false);
            this.panelDeploymentSettings.ResumeLayout(false);
            this.tabDism.ResumeLayout(false);
            this.panelDism.ResumeLayout(false);
            this.tabGhost.ResumeLayout(false);
            this.panelGhost.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.groupBoxGhostImaging.ResumeLayout(false);
            this.groupBoxGhostImaging.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.tabUIU.ResumeLayout(false);
            this.panelUIU.ResumeLayout(false);
            this.tabCreateMedia.ResumeLayout(false);
            this.panelCreateMedia.ResumeLayout(false);
            this.panelCreateMedia.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}

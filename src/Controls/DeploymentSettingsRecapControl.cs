/*
 * Shows a categorized summary of deployment settings in a property grid. RefreshPropertyGrid
 * copies values from Controller.UIU5Registry into a single DeploymentSettingsState object and
 * gives that object to the grid. The constructor subscribes to
 * Controller.BbRegistry.PropertyChanged, so each change there runs the same refresh. Dispose
 * removes that subscription.
 */
using System;
using System.Windows.Forms;

namespace UIHelpers.Controls
{
    public class DeploymentSettingsRecapControl : UserControl
    {
        #region Fields (2) 

        /// <summary>
        /// A single state object, created in the constructor and refilled on every refresh instead
        /// of being replaced.
        /// </summary>
        private DeploymentSettingsState deploymentSettingsState;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PropertyGrid propertyGrid;
        /// <summary>
        /// Holds the exact delegate instance that was attached, so Dispose can detach it; an inline
        /// lambda could not be removed otherwise.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler bbRegistryChanged;
        private Controller Controller
        {
            get { return Controller.Instance; }
        }

        #endregion Fields 

        #region Constructors (1) 

        public DeploymentSettingsRecapControl()
        {
            InitializeComponent();
            propertyGrid.HelpVisible = false;

            deploymentSettingsState = new DeploymentSettingsState();

            // The handler is stored in the field and attached in one expression. Changes raised
            // before the control's handle exists are ignored, because Created is still false then.
            Controller.BbRegistry.PropertyChanged += bbRegistryChanged = (sender, e) =>
            {
                if (this.Created)
                    RefreshPropertyGrid();
            };
        }

        #endregion Constructors 

        #region Methods (2) 

        // Public Methods (1) 

        public void RefreshPropertyGrid()
        {
            try
            {
                deploymentSettingsState.DriverDatabaseVersion = Controller.UIU5Registry.SelectedUDBPath;
                deploymentSettingsState.SignedDriversOnly = Controller.UIU5Registry.SignedDriversOnly;
                deploymentSettingsState.IncludeCustomDrivers = Controller.UIU5Registry.CustomDrivers;

                // WinPEPlatform3031 takes precedence over WinPEPlatform4050 when both are set;
                // with neither set, the label falls back to Windows PE 10.
                if (Controller.UIU5Registry.WinPEPlatform3031)
                    deploymentSettingsState.WinPEPlatform = "Windows PE 3.0 / 3.1";
                else if (Controller.UIU5Registry.WinPEPlatform4050)
                    deploymentSettingsState.WinPEPlatform = "Windows PE 4.0 / 5.0";
                else
                    deploymentSettingsState.WinPEPlatform = "Windows PE 10";

                // Any value other than WinPEArchitectureX86 being true is shown as amd64.
                deploymentSettingsState.WinPEArchitecture = Controller.UIU5Registry.WinPEArchitectureX86 ? "x86" : "amd64";
                deploymentSettingsState.WinPEDisableFirewall = Controller.UIU5Registry.WinPEDisableFirewall;
                deploymentSettingsState.DomainUser = Controller.UIU5Registry.RepositoryClientDomainUser;
                deploymentSettingsState.Password = Controller.UIU5Registry.RepositoryClientPassword;
                deploymentSettingsState.AdvancedSwitches = Controller.UIU5Registry.AdvancedSwitches;
                propertyGrid.SelectedObject = deploymentSettingsState;
            }
            catch (Exception ex)
            {
                // The grid keeps its earlier values; the log tells why.
                Controller.Log?.Write(ex);
            }
        }

        // Protected Methods (1) 

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Without this, the Controller singleton's event would keep a reference to this
                // control after it is disposed.
                Controller.BbRegistry.PropertyChanged -= bbRegistryChanged;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // propertyGrid
            // 
            this.propertyGrid.LineColor = System.Drawing.SystemColors.ControlLight;
            this.propertyGrid.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.propertyGrid.Size = new System.Drawing.Size(1122, 228);
            this.propertyGrid.TabIndex = 0;
            this.propertyGrid.ToolbarVisible = false;
            // 
            // DeploymentSettingsRecapControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.propertyGrid);
            this.Name = "DeploymentSettingsRecapControl";
            this.Size = new System.Drawing.Size(1122, 228);
            this.ResumeLayout(false);

        }

        #endregion Methods 
    }
}

/*
 * Holds deployment settings as plain auto-properties whose System.ComponentModel attributes set
 * how a property grid shows them: category, display name, description, masking and read-only
 * state.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace UIHelpers.Controls
{
    /// <summary>
    /// ReadOnly on the class shows every property as non-editable in the grid, though code can
    /// still call the setters.
    /// </summary>
    [ReadOnly(true)]
    class DeploymentSettingsState
    {
        /// <summary>
        /// Leading tabs order the categories, since the grid sorts names and a tab sorts before
        /// letters: Drivers, Windows PE, Network Access Credentials, then Advanced.
        /// </summary>
        [Category("\t\t\tDrivers")]
        [DisplayName("Driver Database Version")]
        [Description("abc 123")]
        public string DriverDatabaseVersion { get; set; }

        [Category("\t\t\tDrivers")]
        [DisplayName("Signed Drivers Only")]
        [Description("abc 123")]
        public bool SignedDriversOnly { get; set; }

        [Category("\t\t\tDrivers")]
        [DisplayName("Include Custom Drivers")]
        [Description("abc 123")]
        public bool IncludeCustomDrivers { get; set; }

        [Category("\t\tWindows PE")]
        [DisplayName("Platform")]
        [Description("abc 123")]
        public string WinPEPlatform { get; set; }

        [Category("\t\tWindows PE")]
        [DisplayName("Architecture")]
        [Description("abc 123")]
        public string WinPEArchitecture { get; set; }

        [Category("\t\tWindows PE")]
        [DisplayName("Disable Firewall")]
        [Description("abc 123")]
        public bool WinPEDisableFirewall { get; set; }

        [Category("\tNetwork Access Credentials")]
        [DisplayName("Domain\\Username:")]
        [Description("abc 123")]
        public string DomainUser { get; set; }
        
        /// <summary>
        /// The grid masks this value on screen, but the string itself is held as plain text.
        /// </summary>
        [Category("\tNetwork Access Credentials")]
        [DisplayName("Password:")]
        [Description("abc 123")]
        [PasswordPropertyText(true)]
        public string Password { get; set; }

        [Category("Advanced")]
        [DisplayName("Advanced Switches")]
        [Description("abc 123")]
        public string AdvancedSwitches { get; set; }

    }
}

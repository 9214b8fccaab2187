using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using BigBang;
using BigBang.Delegates;
using BigBang.Enumerations;
using BigBang.Log;
using BigBang.Repository;
using Microsoft.Win32;
using UIHelpers;

/// <summary>
/// The process-wide state every screen and console switch shares: busy flag, cancellation,
/// log, progress, licence key, settings and the repository manager.
/// </summary>
public class Controller : INotifyPropertyChanged
{
    private static readonly Lazy<Controller> instance = new Lazy<Controller>(() => new Controller());
    private bool isBusy;

    private Controller()
    {
        Log = new TextLog2(Path.Combine(UIUPath.ProgramData, "Logs", "UIU5.log"));
        try
        {
            Microsoft.Dism.DismApi.Initialize(Microsoft.Dism.DismLogLevel.LogErrors);
            DISM = true;
        }
        catch (Exception ex)
        {
            Log.Write(TextLog2.LogLevels.WARNING, "The DISM API could not be initialized: " + ex.Message);
        }
    }

    public static Controller Instance => instance.Value;

    public event PropertyChangedEventHandler PropertyChanged;

    public event ProgressChangedDelegate ProgressChanged;

    /// <summary>The "IsBusyChanged" event is the one Mono's data bindings listen to.</summary>
    public event EventHandler IsBusyChanged;

    /// <summary>
    /// Read-only to data bindings: the controls bound to it (UI.SetIsBusyEnabledBinding and
    /// SetIsBusyDisabledBinding) show it and never write their Enabled state back into it.
    /// </summary>
    [ReadOnly(true)]
    public bool IsBusy
    {
        get { return isBusy; }
        set
        {
            isBusy = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBusy)));
            IsBusyChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();

    public TextLog2 Log { get; }

    /// <summary>True when the DISM API initialised, so images can be mounted.</summary>
    public bool DISM { get; }

    public BbRegistry BbRegistry { get; } = new BbRegistry();

    public UIU5Registry UIU5Registry { get; } = new UIU5Registry();

    public RepositoryManager RepositoryManager { get; } = new RepositoryManager();

    /// <summary>The running program's assembly version, in four parts.</summary>
    public string Version => (Assembly.GetEntryAssembly() ?? typeof(Controller).Assembly).GetName().Version.ToString();

    public string ExecutionPath => (Assembly.GetEntryAssembly() ?? typeof(Controller).Assembly).Location;

    /// <summary>"beta" on the command line wins over "development"; otherwise Stable.</summary>
    public ReleaseChannels ReleaseChannel =>
        Environment.GetCommandLineArgs().Contains("beta") ? ReleaseChannels.Beta
        : Environment.GetCommandLineArgs().Contains("development") ? ReleaseChannels.Development
        : ReleaseChannels.Stable;

    /// <summary>The key registered on this PC, or null when none is registered or it no longer validates.</summary>
    public LicenseKey LicenseKey
    {
        get
        {
            string stored = BbRegistry.Get<string>(null, "LicenseKey");
            if (string.IsNullOrEmpty(stored))
                return null;
            try
            {
                return new LicenseKey(stored);
            }
            catch (Exception)
            {
                return null;
            }
        }
        set { BbRegistry.Set(value?.EncryptedKey, "LicenseKey"); }
    }

    public void ReportProgress(long currentStep, long totalSteps, bool indeterminate, string message)
    {
        ProgressChanged?.Invoke(currentStep, totalSteps, indeterminate, message);
    }
}

/// <summary>
/// Settings kept as values of one key under HKEY_CURRENT_USER, so they survive a restart. Each
/// change raises PropertyChanged, so two-way bindings follow it.
/// </summary>
public abstract class RegistrySettings : INotifyPropertyChanged
{
    private readonly string keyPath;

    protected RegistrySettings(string keyPath)
    {
        this.keyPath = keyPath;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    internal T Get<T>(T defaultValue = default(T), [CallerMemberName] string name = null)
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
        {
            object value = key?.GetValue(name);
            return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T));
        }
    }

    internal void Set<T>(T value, [CallerMemberName] string name = null)
    {
        if (Equals(Get<T>(default(T), name), value))
            return;
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
        {
            if (value == null)
                key.DeleteValue(name, false);
            else
                key.SetValue(name, value.ToString());
        }
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

/// <summary>Settings shared with the maker's other tools: proxy, threading and the administered repository.</summary>
public class BbRegistry : RegistrySettings
{
    public BbRegistry() : base(@"Software\BigBang") { }

    public string ProxyAddress { get { return Get<string>(); } set { Set(value); } }
    public string ProxyPort { get { return Get<string>(); } set { Set(value); } }
    public string ProxyUserName { get { return Get<string>(); } set { Set(value); } }
    public string ProxyPassword { get { return Get<string>(); } set { Set(value); } }
    public bool Multithreaded { get { return Get<bool>(); } set { Set(value); } }
    public string RepositoryPath { get { return Get<string>(); } set { Set(value); } }
    public string RepositoryAdminDomainUser { get { return Get<string>(); } set { Set(value); } }
    public string RepositoryAdminPassword { get { return Get<string>(); } set { Set(value); } }
}

/// <summary>The UIU 5 deployment settings and the Custom Windows PE wizard's choices.</summary>
public class UIU5Registry : RegistrySettings
{
    public UIU5Registry() : base(@"Software\UIU5") { }

    public string SelectedUDBPath { get { return Get<string>(); } set { Set(value); } }
    public bool SignedDriversOnly { get { return Get<bool>(); } set { Set(value); } }
    public bool CustomDrivers { get { return Get<bool>(); } set { Set(value); } }
    public bool WinPEPlatform3031 { get { return Get<bool>(); } set { Set(value); } }
    public bool WinPEPlatform4050 { get { return Get<bool>(); } set { Set(value); } }
    public bool WinPEArchitectureX86 { get { return Get<bool>(); } set { Set(value); } }
    public bool WinPEDisableFirewall { get { return Get<bool>(); } set { Set(value); } }
    public string RepositoryClientDomainUser { get { return Get<string>(); } set { Set(value); } }
    public string RepositoryClientPassword { get { return Get<string>(); } set { Set(value); } }
    public string AdvancedSwitches { get { return Get<string>(); } set { Set(value); } }
    public bool CustomWindowsPEWizard_IncludeGhostImagingTools { get { return Get<bool>(); } set { Set(value); } }
    public string CustomWindowsPEWizard_GhostExecutablesDir { get { return Get<string>(); } set { Set(value); } }
    public bool CustomWindowsPEWizard_IncludeGhostClient { get { return Get<bool>(); } set { Set(value); } }
    public bool CustomWindowsPEWizard_StartGhostClientAutomatically { get { return Get<bool>(); } set { Set(value); } }
    public string CustomWindowsPEWizard_GhostClientDir { get { return Get<string>(); } set { Set(value); } }
    public string CustomWindowsPEWizard_WinPEOutputDir { get { return Get<string>(); } set { Set(value); } }
    public bool CustomWindowsPEWizard_CreateWIMImage { get { return Get<bool>(); } set { Set(value); } }
    public bool CustomWindowsPEWizard_CreateISOImage { get { return Get<bool>(); } set { Set(value); } }
}

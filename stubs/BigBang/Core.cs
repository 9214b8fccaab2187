// Stand-in of the maker's BigBang library (core types): written from this project's calls, not the real library.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace BigBang.Delegates
{
    /// <summary>The progress callback every long-running operation reports through.</summary>
    public delegate void ProgressChangedDelegate(long currentStep, long totalSteps, bool indeterminate, string message);
}

namespace BigBang.Exceptions
{
    /// <summary>Raised when a licence key cannot be accepted.</summary>
    public class LicenseKeyException : Exception
    {
        public LicenseKeyException(string message) : base(message) { }
    }

    /// <summary>Raised when a UIU Repository cannot be reached or used.</summary>
    public class RepositoryException : Exception
    {
        public RepositoryException(string message, Exception inner = null) : base(message, inner) { }
    }
}

namespace BigBang.Enumerations
{
    public enum ReleaseChannels
    {
        [Description("Stable")] Stable,
        [Description("Beta")] Beta,
        [Description("Development")] Development,
    }

    public static class Utilities
    {
        /// <summary>The value's Description attribute, or its name when it has none.</summary>
        public static string GetDescription(Enum value)
        {
            var attribute = value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return attribute?.Description ?? value.ToString();
        }
    }
}

namespace BigBang
{
    /// <summary>
    /// Stand-in of the licence key. The licensing server cannot be had here, so this stand-in
    /// refuses every key: the licence check stays in force and no key can pass it.
    /// </summary>
    public class LicenseKey
    {
        public LicenseKey(string key)
        {
            throw new Exceptions.LicenseKeyException(string.IsNullOrWhiteSpace(key)
                ? "No License Key was provided."
                : "The License Key could not be validated by the licensing server.");
        }

        public DateTime ExpirationDate { get; private set; }

        public string EncryptedKey { get; private set; }
    }

    public static class Math
    {
        /// <summary>current as a percentage of total, 0 when total is 0, capped to 0..100.</summary>
        public static double Percentage(long current, long total)
        {
            return total <= 0 ? 0 : System.Math.Max(0, System.Math.Min(100, current * 100.0 / total));
        }
    }

    public static class Resources
    {
        /// <summary>Writes the embedded resource of that name, from any loaded assembly, to path.</summary>
        public static void ExtractResource(string name, bool overwrite, string path)
        {
            if (!overwrite && File.Exists(path))
                return;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                using (Stream stream = assembly.GetManifestResourceStream(name))
                {
                    if (stream == null)
                        continue;
                    using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
                        stream.CopyTo(file);
                    return;
                }
            }
            throw new FileNotFoundException("The embedded resource could not be found.", name);
        }
    }
}

namespace BigBang.Windows
{
    public static class Utilities
    {
        /// <summary>True when one of Windows' pending-restart markers is in the registry.</summary>
        public static bool PendingReboot()
        {
            using (var hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default))
            {
                foreach (string key in new[] {
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending",
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired" })
                {
                    using (var marker = hklm.OpenSubKey(key))
                        if (marker != null)
                            return true;
                }
                using (var sessionManager = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager"))
                    return sessionManager?.GetValue("PendingFileRenameOperations") != null;
            }
        }
    }
}

/*
 * Starts the program either as a console run, when any command-line argument is given, or as the
 * windowed application, and turns a console failure into exit code 1 with a short report.
 */
using System;
using System.Windows.Forms;
using UIHelpers;

namespace UIU5
{
    internal static class Program
    {
        /// <summary>With command-line arguments UIU 5 runs as a console; without, it opens the main window.</summary>
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length > 0)
            {
                using (var console = new UIUConsole(UIUConsole.UIUConsoleModes.UIU5))
                {
                    try
                    {
                        console.Run();
                    }
                    catch (Exception ex)
                    {
                        // The full exception goes to the log, while the console shows only the
                        // innermost message and then the log's path.
                        Controller.Instance.Log.Write(ex);
                        Console.WriteLine("UIU 5 stopped: " + ex.GetBaseException().Message);
                        if (Controller.Instance.LicenseKey == null)
                            Console.WriteLine("No valid License Key is registered on this PC; it can be updated with the -licensekey switch.");
                        Console.WriteLine("Log: " + Controller.Instance.Log.Path);
                        return 1;
                    }
                }
                return 0;
            }

            // These two calls must come before the first window is made; WinForms rejects the
            // text-rendering default after that.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
            return 0;
        }
    }
}

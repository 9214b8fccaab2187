using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Updater
{
    /// <summary>
    /// Usage: Updater processId runningExePath downloadedExePath targetExePath. Waits for the
    /// running UIU 5 to exit, puts the downloaded version in place of the target and starts it.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("Usage: Updater processId runningExePath downloadedExePath targetExePath");
                return 2;
            }

            try
            {
                using (Process running = Process.GetProcessById(int.Parse(args[0])))
                    running.WaitForExit();
            }
            catch (ArgumentException)
            {
                // Already exited.
            }

            // The old file may stay locked for a moment after its process ends.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    File.Copy(args[2], args[3], true);
                    break;
                }
                catch (IOException) when (attempt < 20)
                {
                    Thread.Sleep(500);
                }
            }
            File.Delete(args[2]);
            Process.Start(new ProcessStartInfo(args[3]) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(args[3]) });
            return 0;
        }
    }
}

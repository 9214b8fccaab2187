/*
 * Runs a console front end for a Windows Forms process, driven by command-line switches. The
 * constructor attaches to the parent's console, retitles it, starts a background thread and builds
 * the help table. Controller progress events go to ReportProgress, which queues them in a
 * BlockingCollection; DispatchProgress drains that queue into one rewritten console line and the
 * taskbar progress bar. Run handles switches in a fixed order: help, licence key, proxy, integrity
 * check, repository change, repository update, then non-interactive Classic Mode. Dispose must run
 * to unhook the event, drain the queue, stop the thread and detach from the console.
 */
#region Using Statements
using BigBang.Delegates;
using BigBang.Shell;
using BigBang.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
#endregion

namespace UIHelpers
{
    /// <summary>
    /// Owns a console attachment and a dispatch thread, so it must be disposed. The finalizer path
    /// only detaches the console.
    /// </summary>
    public class UIUConsole : IDisposable
    {
        #region Standard Methods & Variables        

		/// <summary>
		/// Maps each switch to its help text, which Run prints for -help. Run never reads the keys,
		/// so adding an entry here does not make a switch work. Add throws on a duplicate key,
		/// which would fail the constructor.
		/// </summary>
		public Dictionary<string, string> Arguments { get; set; } = new Dictionary<string, string>();

	    /// <summary>
	    /// Consumes progressCollection. Dispose spins until this thread has exited.
	    /// </summary>
	    private Thread progressDispatchThread;

		/// <summary>
		/// Handle of the attached console window, used as the target of every taskbar progress
		/// call.
		/// </summary>
		private IntPtr hConsoleWindow;

		/// <summary>
		/// Restored only by Dispose(true), not by the finalizer.
		/// </summary>
		private string originalConsoleTitle = string.Empty;

		/// <summary>
		/// Set once cleanup has finished, so a second Dispose, or a later finalizer run, does
		/// nothing.
		/// </summary>
		private bool disposing;

		/// <summary>
		/// Only UIUConsoleModes.UIU5 registers and honours the Classic Mode switches; any other
		/// value gets the common ones.
		/// </summary>
		private UIUConsoleModes ConsoleMode { get; set; }

        /// <summary>
        /// The order matters. Unsubscribing comes first because Add throws
        /// InvalidOperationException after CompleteAdding. The queue is drained before cancelling,
        /// so the last messages are still printed. The thread must have exited before the
        /// collection is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposing)
            {
                if (disposing)
                {
					// Dispose Progress Collection, once the Controller no longer reports to it
					Controller.ProgressChanged -= ReportProgress;
					// From here on the consuming enumerable ends on its own once the queue is
					// empty.
					progressCollection.CompleteAdding();
                    // Returns when the dispatcher has taken every item. The last item may still be
                    // in the middle of being written, which the loop on IsAlive below covers.
                    FlushProgressMessages();
                    // Backstop for a consumer still blocked in its wait; it makes
                    // GetConsumingEnumerable throw OperationCanceledException, which
                    // DispatchProgress swallows.
                    cancellationTokenSource.Cancel();
                    while (progressDispatchThread.IsAlive) { };
                    progressCollection.Dispose();

					// Restore original console title
					System.Console.Title = originalConsoleTitle;
                }
                // Runs in both paths, including the finalizer thread.
                Kernel32.FreeConsole();
                // Posts an Enter keystroke to whichever window has focus once the console is
                // released. Like FreeConsole, it runs in both paths.
                SendKeys.SendWait("{ENTER}");
                // Set last, so the guard is not set if an earlier step throws.
                this.disposing = true;
            }
        }
        
        /// <summary>
        /// Managed members may already be finalized here, so only the unmanaged steps run.
        /// </summary>
        ~UIUConsole()
        {
            Dispose(false);
        }
        
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released the console, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

		/// <summary>
		/// Returns the shared singleton on every access, so the event subscription and all settings
		/// go to the same instance.
		/// </summary>
		public Controller Controller => Controller.Instance;

		/// <summary>
		/// Spins with no timeout. It needs the dispatch thread to be running while items remain,
		/// because nothing else takes them.
		/// </summary>
		public void FlushProgressMessages()
		{
			while (progressCollection.Count != 0) { };
		}

		/// <summary>
		/// Counts a handle as redirected only when its type is a disk file or a pipe. A character
		/// device, such as a real console, or an unknown type counts as not redirected.
		/// </summary>
		private static bool IsRedirected(IntPtr handle)
		{
			Kernel32.FileType fileType = Kernel32.GetFileType(handle);
			return fileType == Kernel32.FileType.Disk || fileType == Kernel32.FileType.Pipe;
		}
		#endregion

		#region UIUConsole
		/// <summary>
		/// Copy of Environment.GetCommandLineArgs, so index 0 is the executable path. Switches are
		/// matched with List.Contains, which is exact and case-sensitive: "-Help" is not
		/// recognised. Values are read by position, right after their switch.
		/// </summary>
		List<string> argList = new List<string>();

		/// <summary>
		/// Each tuple holds current step, total steps, indeterminate flag and message. It is an
		/// unbounded queue between the Controller event (any thread) and the single dispatch
		/// thread.
		/// </summary>
		BlockingCollection<Tuple<long, long, bool, string>> progressCollection = new BlockingCollection<Tuple<long, long, bool, string>>();

		/// <summary>
		/// Only ends the dispatch loop's wait. It is separate from
		/// Controller.CancellationTokenSource.
		/// </summary>
		CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

		/// <summary>
		/// Attaches to the console before reading its title and window handle. ProgressChanged is
		/// subscribed only after the consumer thread is running. Reports raised before the
		/// subscription are never seen.
		/// </summary>
		public UIUConsole(UIUConsoleModes mode)
		{
            // Initialize member variables
            ConsoleMode = mode;
			
			// Stream handling, so if someone redirects Stdin, Stdout and Stderr Streams will function as expected
			if (IsRedirected(Kernel32.GetStdHandle(Kernel32.StandardHandle.Output)))
			{
				System.IO.TextWriter writer = System.Console.Out;
			}

			// Kept in a local because the result is needed again after AttachConsole.
			bool isErrorRedirected = IsRedirected(Kernel32.GetStdHandle(Kernel32.StandardHandle.Error));
			if (isErrorRedirected)
			{
				System.IO.TextWriter writer = System.Console.Error;
			}

			// Attach UIU to the Console, so a Command Prompt can use it
			Kernel32.AttachConsole(-1);

			// When standard error is not redirected, the process's error handle is pointed at the
			// output handle taken after attaching, so error text lands where normal output does.
			if (!isErrorRedirected)
			{
				Kernel32.SetStdHandle(Kernel32.StandardHandle.Error, Kernel32.GetStdHandle(Kernel32.StandardHandle.Output));
			}

            // Console customization

			// Store the original Title, then change the Console title to UIU.
            originalConsoleTitle = System.Console.Title;
			// Restored from originalConsoleTitle in Dispose(true).
			System.Console.Title = "Universal Imaging Utility Console";

			// Store the Console Window pointer
			hConsoleWindow = Kernel32.GetConsoleWindow();

			// A new thread is required to continually check/dispatch progress reports without causing a deadlock.
			progressDispatchThread = new Thread(() => DispatchProgress(cancellationTokenSource.Token));
			// A background thread cannot keep the process alive if Dispose never runs.
			progressDispatchThread.IsBackground = true;
			progressDispatchThread.Start();

			// From here every Controller progress event queues one tuple.
			Controller.ProgressChanged += ReportProgress;
			
			// Load the command line into a list of strings, for ease of use
			foreach (string arg in Environment.GetCommandLineArgs())
			{
				argList.Add(arg);
			}

			// Configure the argument dictionaries
			InitializeArgumentDictionaries();
		}

		/// <summary>
		/// GetConsumingEnumerable blocks until an item arrives. The loop ends normally after
		/// CompleteAdding once the queue is empty, or throws on cancellation. With one consumer,
		/// messages appear in the order they were queued.
		/// </summary>
		private void DispatchProgress(CancellationToken dispatchThreadCancellationToken)
		{
			try
			{
				foreach (var progress in progressCollection.GetConsumingEnumerable(dispatchThreadCancellationToken))
				{
					// Every message overwrites the same console line. Padding to BufferWidth
					// blanks the tail of a longer earlier message: with a 120-column buffer, a
					// 10-character message after a 40-character one is padded to 120.
					// Output going to a file or a pipe has no cursor or buffer to set or read.
					if (!System.Console.IsOutputRedirected)
						System.Console.SetCursorPosition(0, System.Console.CursorTop);
					// When output is redirected, PadRight(0) leaves the message as is. Each
					// message is then appended to the file or pipe after a carriage return, with
					// no newline.
					System.Console.Write("\r" + progress.Item4.PadRight(System.Console.IsOutputRedirected ? 0 : System.Console.BufferWidth));

					// Indeterminate reports show a marquee and ignore the step counts.
					if (progress.Item3)
					{
						TaskbarController.SetProgressState(hConsoleWindow, TaskbarController.TaskbarProgressState.Indeterminate);
					}
					else
					{
						TaskbarController.SetProgressState(hConsoleWindow, TaskbarController.TaskbarProgressState.Normal);
						// The helper's result is measured against a maximum of 100.
						TaskbarController.SetProgressValue(hConsoleWindow, (ulong)BigBang.Math.Percentage(progress.Item1, progress.Item2), 100);
					}
				}
			}
			catch (OperationCanceledException) { /* No-Op */ }
		}

		/// <summary>
		/// Common switches come first and the UIU5-only ones are added conditionally. -help is
		/// added last, so it prints last.
		/// </summary>
		private void InitializeArgumentDictionaries()
		{
			Arguments.Add("-licensekey", @"  -licensekey ""key""

	Updates the UIU License Key associated with this PC. If this argument is not provided, a previously registered License Key will be used, if available.
	If a valid License Key is not provided or available, access to the UIU Console is denied.

	License Keys are case-sensitive.");

			Arguments.Add("-proxy", @"  -proxy address:port:username:password

	Configures the proxy based upon the parameters. A user name and password is optional.
	UIU requires access to ""https://downloads.example"".

	To pass in an address and port without credentials: 203.0.113.4:5::
	To reset (clear) the proxy: ::::");

			Arguments.Add("-changerepository", @"  -changerepository ""\\path\to\uiurepository"" [domain\username password]

	Attempts to join the provided UIU Repository.
	Including a domain\username and password are optional, and if included, are used when attempting to connect.

	For example, ""-changerepository ""\\path\to\uiurepository"" or ""-changerepository ""\\path\to\uiurepository"" domain\username password"".");

			Arguments.Add("-update", @"  -update [components | database | driverfiles | crc | cleanup]

	Updates the UIU Repository based on the included switches, which can be combined. For example: ""-update components database driverfiles crc cleanup"".
	The recommended combination to completely update a UIU Repository is ""-update components database driverfiles cleanup"".

	Components:	Downloads the latest UIU executables and associated program files, if available.
	Database:	Downloads the latest UIU Driver Database, if available. (Windows 7-10)
	DriverFiles:	Reviews the driver files referenced in each Driver Database, and downloads missing or incorrectly-sized files.
	CRC:		When updating Driver Files, also reviews each referenced driver file's integrity.
	Cleanup:	Removes unreferenced driver files from the Repository.");

            // Mirrors the UIU5 checks in Run, so help lists only switches this mode acts on.
            if (ConsoleMode == UIUConsoleModes.UIU5)
            {
                Arguments.Add("-classicmode", @"  -classicmode (UIU 5)

	Launches UIU 5 in ""Classic Mode"", a modern replacement for UIU 4, including a wizard to assist in stepping through universalizing the Windows image on
	this PC.");

                Arguments.Add("-cmcli", @"  -cmcli (UIU 5 Classic Mode)

	Invokes UIU 5 Classic Mode via the Command Line Interface, running Sysprep and universaling this PC.
	This argument is required to execute UIU 5 without stepping through the wizard (-classicmode), and can be combined with switches beginning with ""-cm"" to configure
	behavior as desired.");

                Arguments.Add("-cmic", @"  -cmic (UIU 5 Classic Mode, optional)

	Performs a system integrity check looking for common issues that may cause problems before invoking Classic Mode.");

                Arguments.Add("-cmrepositoryimportpath", @"  -cmrepositoryimportpath <path> (UIU 5 Classic Mode, optional)

	The full path to the local UIU Repository Import (.IMP) file to be used with Classic Mode.");

                Arguments.Add("-cmautoimportrepository", @"  -cmautoimportrepository (UIU 5 Classic Mode, optional)

	Automatically selects the first UIU Repository Import (.IMP) found in the same directory as Classic Mode is executing from.
	If no .IMP is available, no Repository will be automatically imported. This switch is overriden by the -cmrepositoryimportpath switch.");

                Arguments.Add("-cmcustompath", @"  -cmcustompath <path> (UIU 5 Classic Mode, optional)

	The full path to the local directory containing custom drivers to be included in this universal image. Drivers in this directory
	must be completely extracted in their raw format (.inf, .dll, etc.) and can be nested in directories in any structure. This path, if provided,
	will be searched entirely for drivers.");

                Arguments.Add("-cmonlineupdate", @"  -cmonlineupdate (UIU 5 Classic Mode, optional)

	Instructs Classic Mode to check for UIU Repository updates online. If a UIU Repository Import (.IMP) file was specified, the specified Repository
	will first be extracted, and then updated. If an .IMP is not specified, Classic Mode will download the required files to construct an up-to-date Repository.
	An .IMP is not required to invoke Classic Mode if this argument is provided.");

                Arguments.Add("-cmsigneddriversonly", @"  -cmsigneddriversonly (UIU 5 Classic Mode, optional)

	If provided, UIU 5 Classic Mode will only install Digitally Signed drivers.");

                Arguments.Add("-cmcomputername", @"  -cmcomputername (UIU 5 Classic Mode, optional)

	If provided, UIU 5 Classic Mode will prompt the user to enter a Computer Name on each target PC before Mini-Setup.");

                Arguments.Add("-cmadvancedswitches", @"  -cmadvancedswitches (UIU 5 Classic Mode, optional)

	This switch provides a method of passing Advanced Switches to UIUPrep.
	For more information, please contact Support.");

				Arguments.Add("-cmnotifycomplete", @"  -cmnotifycomplete (UIU 5 Classic Mode, optional)

	This switch causes UIU 5 Classic Mode to display a dialog window notification upon completion.
	This may be helpful in recognizing completion from across a room or lab, where distinguishing a difference in the Command Prompt would be difficult.");

				Arguments.Add("-cmsysprepanswerfilepath", @"  -cmsysprepanswerfilepath <path> (UIU 5 Classic Mode, optional)

	The full path to the local Sysprep Answer File (.XML) to be used when invoking Sysprep.
	If not provided, Sysprep will be invoked without an Answer File.");

				Arguments.Add("-cmsysprepmaintaindefaultadminprofile\r\n\r\n", @"  -cmsysprepmaintaindefaultadminprofile (UIU 5 Classic Mode, optional)

	When invoking Sysprep, instructs Windows to maintain the Default Administrator Profile.
	This behavior is not available via a Sysprep Answer File and therefore must be set explicitly.");

				Arguments.Add("-cmsysprepquiet", @"  -cmsysprepquiet (UIU 5 Classic Mode, optional)

	When invoking Sysprep, passes the ""/quiet"" switch, instructing Sysprep to run without displaying the Sysprep execution window.");

				Arguments.Add("-cmsysprepshutdown", @"  -cmsysprepshutdown (UIU 5 Classic Mode, optional)

	When invoking Sysprep, passes the ""/shutdown"" switch, instructing Sysprep to shut down this PC after it completes.
	Sysprep's default behavior is to quit once it completes, returning to the desktop.");

				Arguments.Add("-cmsysprepreboot", @"  -cmsysprepreboot (UIU 5 Classic Mode, optional)

	When invoking Sysprep, passes the ""/reboot"" switch, instructing Sysprep to reboot this PC after it completes.
	Sysprep's default behavior is to quit once it completes, returning to the desktop.");

				Arguments.Add("-cmskipsysprep", @"  -cmskipsysprep (UIU 5 Classic Mode, optional)

	Skips running Sysprep as part of the UIU 5 Classic Mode process. If Sysprep is skipped, the user is responsible for invoking Sysprep on this PC manually,
	and must also run UIU 5 again from the Command Line with the ""-cmshutdown"" switch, which completes the universalization of this PC and shuts it down for capture.

	For example, ""-classicmode -cmshutdown""");

				Arguments.Add("-cmshutdown", @"  -cmshutdown (UIU 5 Classic Mode, optional)

	Completes the universalization process for this PC and shuts it down for capture.

	This switch should only be utilized when Classic Mode has previously been run with the ""-cmskipsysprep"" switch. After invoking Sysprep manually, use this switch to
	finalize this image and shut down.

	If any of the following behavior is desired, the following switches must be included along with the ""-cmskipsysprep"" switch:

	-cmcustompath, -cmcomputername, -cmsigneddriversonly, -cmadvancedswitches");
			}

			Arguments.Add("-help", @"  -help (-h, /help, /h)

	Prints the valid argument list.");
		}

		/// <summary>
		/// Runs on whatever thread raises the event. It only enqueues, so the reporter never waits
		/// on console output.
		/// </summary>
		private void ReportProgress(long currentStep, long totalSteps, bool indeterminate, string message)
		{
			progressCollection.Add(Tuple.Create(currentStep, totalSteps, indeterminate, message));
		}

		/// <summary>
		/// Settings changes come before operations, so "-licensekey K -update database" sets the
		/// key and then updates. Help, a failed licence key, -cmic and both Classic Mode paths end
		/// the run early. Proxy and repository failures do not stop later steps.
		/// </summary>
		public void Run()
		{
			// LF
			System.Console.WriteLine();

			System.Console.WriteLine();
			System.Console.WriteLine("Universal Imaging Utility Console");
			System.Console.WriteLine("Version: " + Controller.Version);

			// LF
			System.Console.WriteLine();

			// Lowercasing affects only this echo. argList keeps its original case for matching.
			System.Console.WriteLine("  Arguments: \"" + MaskedCommandLine().ToLower() + "\"");

			// LF
			System.Console.WriteLine();

			// Detect HELP (-h) (-help) (/h) (/help) first
			if (argList.Contains("-help") || argList.Contains("-h") || argList.Contains("/help") || argList.Contains("/h"))
			{
				// Prints every help entry. Nothing else runs, even if other switches are present.
				foreach (var arg in Arguments)
				{
					System.Console.WriteLine(arg.Value);
					System.Console.WriteLine();
				}
				return;
			}

			// Now detect and execute modifications first, so an operation can be combined with a change

			if (argList.Contains("-licensekey"))
			{
				// With no key after the switch, the empty key is refused like any invalid one.
				string licensekey = argList.ElementAtOrDefault(argList.IndexOf("-licensekey") + 1) ?? string.Empty;

				try
				{
					// Only quotes are stripped. The key is case-sensitive, so it is not
					// lowercased.
					licensekey = licensekey.Replace("\"", "");

					// An invalid key is expected to throw here. The catch below reports the error.
					BigBang.LicenseKey bbLicenseKey = new BigBang.LicenseKey(licensekey);

					// Assigned only after the key has been built.
					Controller.LicenseKey = bbLicenseKey;

					System.Console.WriteLine("Updated License Key successfully.");
				}
				catch (Exception e)
				{
					System.Console.WriteLine("Error updating License Key: " + e.Message);

					// Stops Run, so no later operation runs after a key was refused.
					return;
				}
			}

			if (argList.Contains("-proxy"))
			{
				ConfigureProxy();
			}

			if (ConsoleMode == UIUConsoleModes.UIU5)
			{
				// The integrity check returns before any repository change, update or Classic
				// Mode.
				if (argList.Contains("-cmic"))
				{
					ClassicModeIntegrityCheck();

					return;
				}
			}

			if (argList.Contains("-changerepository"))
			{
				ChangeRepository();
			}

			if (argList.Contains("-update"))
			{
				UpdateRepository();
			}

			// cmshutdown and cmcli are required to invoke Classic Mode non-interactively
			if (ConsoleMode == UIUConsoleModes.UIU5)
			{
				// -cmshutdown has an effect only when -cmcli is also present. Without -cmcli
				// neither path runs.
				if (argList.Contains("-cmcli"))
				{
					// Shutdown
					if (argList.Contains("-cmshutdown"))
					{
						ClassicModeShutdown();

						return;
					}
					// Begin Classic Mode
					else
					{
						ClassicMode();

						return;
					}
				}
			}
		}

		/// <summary>
		/// The command line, with the licence key and the proxy and repository passwords masked as
		/// the switches' own output masks them.
		/// </summary>
		private string MaskedCommandLine()
		{
			// Works on a copy, so argList keeps the real values. IndexOf returns -1 for an absent
			// switch, so i becomes 0, which the i > 0 test rejects. Example: ["app.exe",
			// "-licensekey", "K1"] gives i = 2, and "K1" becomes "********".
			var args = new List<string>(argList);
			int i = args.IndexOf("-licensekey") + 1;
			if (i > 0 && i < args.Count)
				args[i] = "********";
			i = args.IndexOf("-proxy") + 1;
			string[] proxy = i > 0 && i < args.Count ? args[i].Split(':') : new string[0];
			if (proxy.Length > 3 && proxy[3].Length > 0)
				args[i] = string.Join(":", proxy.Take(3)) + ":********";
			// An offset of 3 points at the password after path and username. An absent switch
			// gives 2, which i > 2 rejects. A token starting with "-" is skipped, as
			// ChangeRepository treats it as missing.
			i = args.IndexOf("-changerepository") + 3;
			if (i > 2 && i < args.Count && !args[i].StartsWith("-"))
				args[i] = "********";
			// Re-quotes arguments that contain spaces, so the echo reads like a command line.
			return string.Join(" ", args.Select(arg => arg.Contains(" ") ? "\"" + arg + "\"" : arg));
		}

		/// <summary>
		/// Any exception clears all four settings. This happens when no value follows -proxy, and
		/// also for a short value: "host:8080" sets address and port, then proxy[2] throws and the
		/// catch empties everything. Fields beyond the fourth are ignored.
		/// </summary>
		private void ConfigureProxy()
		{
			System.Console.WriteLine("Configuring Proxy:");
			System.Console.WriteLine();

			try
			{
				string[] proxy = argList[argList.IndexOf("-proxy") + 1].Split(':');
				Controller.BbRegistry.ProxyAddress = proxy[0];
				Controller.BbRegistry.ProxyPort = proxy[1];
				Controller.BbRegistry.ProxyUserName = proxy[2];
				Controller.BbRegistry.ProxyPassword = proxy[3];
			}
			catch (Exception)
			{
				// If no proxy is passed, assume that the proxy should be reset;
				Controller.BbRegistry.ProxyAddress = string.Empty;
				Controller.BbRegistry.ProxyPort = string.Empty;
				Controller.BbRegistry.ProxyUserName = string.Empty;
				Controller.BbRegistry.ProxyPassword = string.Empty;
			}

			// Whitespace-only values print as empty.
			System.Console.WriteLine("Address:\t" + (string.IsNullOrWhiteSpace(Controller.Instance.BbRegistry.ProxyAddress) ? string.Empty : Controller.Instance.BbRegistry.ProxyAddress));
			System.Console.WriteLine("Port:\t\t" + (string.IsNullOrWhiteSpace(Controller.Instance.BbRegistry.ProxyPort) ? string.Empty : Controller.Instance.BbRegistry.ProxyPort));
			System.Console.WriteLine("Username:\t" + (string.IsNullOrWhiteSpace(Controller.Instance.BbRegistry.ProxyUserName) ? string.Empty : Controller.Instance.BbRegistry.ProxyUserName));
			System.Console.WriteLine("Password:\t" + (string.IsNullOrWhiteSpace(Controller.Instance.BbRegistry.ProxyPassword) ? string.Empty : "********"));

			System.Console.WriteLine();

			// Blocks until the proxy call finishes. A failure surfaces from Wait as an
			// AggregateException that is not caught here.
			Task.Run(() => UIHelpers.Classes.UIU.ConfigureProxy()).Wait();
		}

		private void ChangeRepository()
		{
			System.Console.WriteLine("Changing Repository:");
			System.Console.WriteLine();

			int i = argList.IndexOf("-changerepository");

			string path = null, username = null, password = null;

			try
			{
				// ArgumentOutOfRangeException stops at the first missing token. "-changerepository
				// \\srv\repo" as the last arguments leaves username and password null.
				path = argList[i + 1];
				username = argList[i + 2];
				password = argList[i + 3];
			}
			catch (ArgumentOutOfRangeException) { /* No-Op */ }

			// A token beginning with "-" is the next switch, so it counts as missing.
			// IsNullOrEmpty guards Substring against an empty string.
			if (!string.IsNullOrEmpty(path) && path.Substring(0, 1).Equals("-"))
			{
				path = string.Empty;
			}

			if (!string.IsNullOrEmpty(username) && username.Substring(0, 1).Equals("-"))
			{
				username = string.Empty;
			}

			if (!string.IsNullOrEmpty(password) && password.Substring(0, 1).Equals("-"))
			{
				password = string.Empty;
			}

			System.Console.WriteLine("Path:\t\t\t\"" + path + "\"");
			System.Console.WriteLine("Domain\\Username:\t" + username);
			// Masked unless null or empty.
			System.Console.WriteLine("Password:\t\t" + (string.IsNullOrEmpty(password) ? password : "********"));

			System.Console.WriteLine();

			try
			{
				// Connection errors are printed and swallowed. The outcome line below reads
				// Connected rather than relying on whether an exception was thrown.
				Controller.RepositoryManager.Connect(path, username, password);
			}
			catch (Exception e)
			{
				System.Console.WriteLine(e.Message);
				System.Console.WriteLine();
			}

			System.Console.WriteLine(Controller.RepositoryManager.Connected ? "Connected to Repository \"" + path + "\" successfully." : "Failed to connect to Repository \"" + path + "\"");

			System.Console.WriteLine();
		}
		
		/// <summary>
		/// Each flag is set when its bare word appears anywhere among the arguments, not only after
		/// -update. "-update database" sets only Database to True.
		/// </summary>
		private void UpdateRepository()
		{
			System.Console.WriteLine("Updating Repository:");
			System.Console.WriteLine();

			bool updateComponents = argList.Contains("components");
			bool updateDatabase = argList.Contains("database");
			bool updateDriverFiles = argList.Contains("driverfiles");
			bool checkCrc = argList.Contains("crc");
			bool cleanupDriverFiles = argList.Contains("cleanup");

			System.Console.WriteLine($"Components:\t{updateComponents}");
			System.Console.WriteLine($"Database:\t{updateDatabase}");
			System.Console.WriteLine($"Driver Files:\t{updateDriverFiles}");
			System.Console.WriteLine($"CRC:\t\t{checkCrc}");
			System.Console.WriteLine($"Cleanup:\t{cleanupDriverFiles}");

			System.Console.WriteLine();

			// This is needed because DatabaseManager.UpdateDatabase() will fail if cancellationTokenSource is cancelled
			bool result = true;
			// The Controller gets a fresh token source before each update.
			Controller.CancellationTokenSource = new CancellationTokenSource();
			// Blocks the console thread until the update returns. The dispatch thread keeps
			// printing progress meanwhile.
			Task.Run(() => result = UIHelpers.Classes.UIU.UpdateRepository(true, argList.Contains("components"), argList.Contains("database"), argList.Contains("driverfiles"), argList.Contains("crc"), argList.Contains("cleanup"))).Wait();

			System.Console.WriteLine();
		}

		/// <summary>
		/// The only check performed is for a pending restart.
		/// </summary>
		private void ClassicModeIntegrityCheck()
		{
			System.Console.WriteLine("Classic Mode Integrity Check:");
			System.Console.WriteLine();
			
			BigBang.Windows.Utilities.PendingReboot();
			System.Console.WriteLine("Pending restart: " + (BigBang.Windows.Utilities.PendingReboot() ? "Restarts are pending. It is recommended you restart this PC and re-run the integrity check." : "No restarts pending."));

			System.Console.WriteLine();
			System.Console.WriteLine("Integrity check complete.");
		}

		/// <summary>
		/// Passes only the presence of -cmcustompath, -cmcomputername and -cmsigneddriversonly.
		/// -cmadvancedswitches must be followed by a value, or the index lookup throws.
		/// </summary>
		private void ClassicModeShutdown()
		{
			System.Console.WriteLine("Finalizing this universal image and shutting down. Please wait...");
			System.Console.WriteLine();

			UIHelpers.Classes.UIU.StageUIUPrep(argList.Contains("-cmcustompath"), argList.Contains("-cmcomputername"), argList.Contains("-cmsigneddriversonly"), argList.Contains("-cmadvancedswitches") ? argList[argList.IndexOf("-cmadvancedswitches") + 1].Replace("\"", "") : string.Empty);

			// Starts the Windows shutdown command, and Run returns right after.
			System.Diagnostics.Process.Start("shutdown", "/s");
		}

		/// <summary>
		/// Gathers every Classic Mode switch, prints a summary, runs Universalize synchronously and
		/// can show a completion dialog.
		/// </summary>
		private void ClassicMode()
		{
			System.Console.WriteLine("Invoking UIU Classic Mode with the following switches:");
			System.Console.WriteLine();

			string repositoryImpPath = string.Empty;

			bool autoImportRepository = false;

			string customPath = string.Empty;

			bool onlineUpdate = argList.Contains("-cmonlineupdate");

			bool signedDriversOnly = argList.Contains("-cmsigneddriversonly");

			bool computerName = argList.Contains("-cmcomputername");

			string advancedSwitches = string.Empty;

			bool notifyComplete = argList.Contains("-cmnotifycomplete");

			string sysprepAnswerFilePath = string.Empty;

			bool sysprepMaintainDefaultAdminProfile = argList.Contains("-cmsysprepmaintaindefaultadminprofile");

			bool sysprepQuiet = argList.Contains("-cmsysprepquiet");

			bool sysprepShutdown = argList.Contains("-cmsysprepshutdown");

			bool sysprepReboot = argList.Contains("-cmsysprepreboot");

			bool skipSysprep = argList.Contains("-cmskipsysprep");

			// Searches the process's current directory, top level only, and takes the first match
			// GetFiles returns. Finding none ends Classic Mode before anything runs.
			if (argList.Contains("-cmautoimportrepository"))
			{
				autoImportRepository = true;

				try
				{
					// Interrogate the directory we were called from and get the first .IMP file
					string[] repositoryImpPaths = System.IO.Directory.GetFiles(System.Environment.CurrentDirectory, "*.imp", System.IO.SearchOption.TopDirectoryOnly);

					if (repositoryImpPaths.Length > 0 && System.IO.File.Exists(repositoryImpPaths[0]))
					{
						repositoryImpPath = repositoryImpPaths[0];
					}
					else
					{
						// Thrown so that a missing file and I/O errors from GetFiles share one
						// message path.
						throw new Exception("Unable to locate a UIU Repository Import (*.IMP) file.");
					}
				}
				catch (Exception e)
				{
					System.Console.WriteLine("Error auto-importing Repository: " + e.Message);
					System.Console.WriteLine();
					System.Console.WriteLine(@"Classic Mode does not continue automatically if the -cmautoimportrepository switch is provided and cannot locate
a UIU Repository Import (*.IMP) file.");

					return;
				}
			}

			// Assigned after auto-import, so an explicit path replaces the auto-found one, while
			// the summary still prints auto-import as True.
			if (argList.Contains("-cmrepositoryimportpath"))
			{
				// A switch given as the last argument has no value, and the index lookup throws
				// ArgumentOutOfRangeException, which is not caught here.
				repositoryImpPath = argList[argList.IndexOf("-cmrepositoryimportpath") + 1].Replace("\"", "");
			}

			if (argList.Contains("-cmcustompath"))
			{
				// Unlike the other values, quotes are not stripped here.
				customPath = argList[argList.IndexOf("-cmcustompath") + 1];
			}

			if (argList.Contains("-cmadvancedswitches"))
			{
				advancedSwitches = argList[argList.IndexOf("-cmadvancedswitches") + 1].Replace("\"", "");
			}

			if (argList.Contains("-cmsysprepanswerfilepath"))
			{
				sysprepAnswerFilePath = argList[argList.IndexOf("-cmsysprepanswerfilepath") + 1].Replace("\"", "");
			}

			System.Console.WriteLine("UIU Repository Import (*.IMP) path:\t" + (string.IsNullOrEmpty(repositoryImpPath) ? "None Provided" : repositoryImpPath));
			System.Console.WriteLine("Auto-import UIU Repository (*.IMP):\t" + autoImportRepository);
			System.Console.WriteLine("Custom drivers path:\t\t\t" + (string.IsNullOrEmpty(customPath) ? "None Provided" : customPath));
			System.Console.WriteLine("Check for Repository updates online:\t" + onlineUpdate);
			System.Console.WriteLine("Signed drivers only:\t\t\t" + signedDriversOnly);
			System.Console.WriteLine("Prompt for Computer Name:\t\t" + computerName);
			System.Console.WriteLine("Notify when complete:\t\t\t" + notifyComplete);
			System.Console.WriteLine("Advanced switches:\t\t\t" + (string.IsNullOrEmpty(advancedSwitches) ? "None Provided" : "\"" + advancedSwitches + "\""));
			System.Console.WriteLine("Sysprep Answer File path:\t\t" + (string.IsNullOrEmpty(sysprepAnswerFilePath) ? "None Provided" : sysprepAnswerFilePath));
			System.Console.WriteLine("Sysprep Maintain Default Admin Profile:\t" + sysprepMaintainDefaultAdminProfile);
			System.Console.WriteLine("Sysprep Quiet switch:\t\t\t" + sysprepQuiet);
			System.Console.WriteLine("Sysprep Shutdown switch:\t\t" + sysprepShutdown);
			System.Console.WriteLine("Sysprep Reboot switch:\t\t\t" + sysprepReboot);
			System.Console.WriteLine("Skip Sysprep:\t\t\t\t" + skipSysprep);

			System.Console.WriteLine();

			bool success = false;

			// Blocks until Universalize completes. autoImportRepository and notifyComplete are not
			// passed; auto-import acts only through repositoryImpPath.
			Task.Run(async () =>
			{
				success = await UIHelpers.Classes.UIU.Universalize(true, repositoryImpPath, customPath, onlineUpdate, signedDriversOnly, computerName, advancedSwitches, skipSysprep, 
					sysprepAnswerFilePath, sysprepMaintainDefaultAdminProfile, sysprepQuiet, sysprepShutdown, sysprepReboot);
			}).Wait();

			// ShowDialog blocks until the dialog is closed, so the completion line prints
			// afterward.
			if (success && notifyComplete)
			{
				Forms.ClassicModeCompleteForm cmcForm = new Forms.ClassicModeCompleteForm();
				cmcForm.ShowDialog();
			}

			System.Console.WriteLine();
			System.Console.WriteLine("Classic Mode has completed.");
		}
		#endregion

		/// <summary>
		/// Only UIU5 is tested anywhere, so UIUPM gets just the common switches.
		/// </summary>
		public enum UIUConsoleModes
		{
			UIU5,
			UIUPM,
		}
	}
}

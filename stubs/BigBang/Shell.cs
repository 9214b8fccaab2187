// Stand-in of the maker's BigBang library (console and taskbar): Linux has no Windows console
// or taskbar, so these do nothing but answer whether the standard streams are redirected.
using System;
using System.Collections.Generic;

namespace BigBang.Win32
{
    public static class Kernel32
    {
        public enum StandardHandle { Input = -10, Output = -11, Error = -12 }

        public enum FileType { Unknown = 0, Disk = 1, Char = 2, Pipe = 3 }

        private static readonly Dictionary<StandardHandle, IntPtr> handles = new Dictionary<StandardHandle, IntPtr>();

        public static bool AttachConsole(int processId) { return true; }

        public static bool FreeConsole() { return true; }

        public static IntPtr GetConsoleWindow() { return IntPtr.Zero; }

        public static IntPtr GetStdHandle(StandardHandle handle)
        {
            lock (handles)
                return handles.TryGetValue(handle, out IntPtr value) ? value : new IntPtr((int)handle);
        }

        public static bool SetStdHandle(StandardHandle handle, IntPtr value)
        {
            lock (handles)
                handles[handle] = value;
            return true;
        }

        /// <summary>Pipe when the stream behind the handle is redirected, Char for a terminal.</summary>
        public static FileType GetFileType(IntPtr handle)
        {
            switch ((StandardHandle)handle.ToInt32())
            {
                case StandardHandle.Input: return Console.IsInputRedirected ? FileType.Pipe : FileType.Char;
                case StandardHandle.Output: return Console.IsOutputRedirected ? FileType.Pipe : FileType.Char;
                case StandardHandle.Error: return Console.IsErrorRedirected ? FileType.Pipe : FileType.Char;
                default: return FileType.Unknown;
            }
        }
    }
}

namespace BigBang.Shell
{
    public static class TaskbarController
    {
        public enum TaskbarProgressState { NoProgress = 0, Indeterminate = 1, Normal = 2, Error = 4, Paused = 8 }

        public static void SetProgressState(IntPtr windowHandle, TaskbarProgressState state) { }

        public static void SetProgressValue(IntPtr windowHandle, ulong completed, ulong total) { }
    }
}

using System;
using System.IO;

namespace UIHelpers
{
    /// <summary>The folders the program keeps its data and its temporary work in.</summary>
    public static class UIUPath
    {
        /// <summary>The program's data folder: the repository and the logs live here.</summary>
        public static string ProgramData => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "UIU");

        /// <summary>The program's temporary folder: Windows PE builds are made and mounted here.</summary>
        public static string AppDataLocalTemp => Path.Combine(Path.GetTempPath(), "UIU");
    }
}

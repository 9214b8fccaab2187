// Stand-in of the maker's BigBang library (text log): written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace BigBang.Log
{
    /// <summary>An indented, timestamped text log file; safe to write from several threads.</summary>
    public class TextLog2
    {
        public enum LogLevels { INFO, WARNING, ERROR }

        private readonly object sync = new object();
        private readonly Stack<int> storedIndents = new Stack<int>();
        private int indent;

        public TextLog2(string path)
        {
            Path = path;
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        }

        public string Path { get; }

        public void Write() { Append(string.Empty); }

        public void Write(string message) { Write(LogLevels.INFO, message); }

        public void Write(LogLevels level, string message)
        {
            Append((level == LogLevels.INFO ? string.Empty : level + ": ") + message);
        }

        public void Write(Exception exception) { Write(LogLevels.ERROR, exception?.ToString()); }

        public void WriteSectionHeader(string title)
        {
            StoreIndent();
            Write(title);
            Write();
            IncreaseIndent();
        }

        public void WriteSectionEnd()
        {
            RestoreIndent();
            Write();
        }

        public void StoreIndent() { lock (sync) storedIndents.Push(indent); }

        public void RestoreIndent() { lock (sync) indent = storedIndents.Count > 0 ? storedIndents.Pop() : 0; }

        public void IncreaseIndent() { lock (sync) indent++; }

        public void DecreaseIndent() { lock (sync) indent = System.Math.Max(0, indent - 1); }

        private void Append(string line)
        {
            lock (sync)
                File.AppendAllText(Path, string.Format("{0:yyyy-MM-dd HH:mm:ss}  {1}{2}{3}", DateTime.Now, new string('\t', indent), line, Environment.NewLine));
        }
    }
}

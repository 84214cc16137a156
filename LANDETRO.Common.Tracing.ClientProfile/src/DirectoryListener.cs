using System;
using System.Diagnostics;
using System.IO;

namespace LANDETRO.Common
{
    /// <summary>
    /// Trace listener writing to a daily log file in a directory, one per process:
    /// &lt;directory&gt;\&lt;process name&gt;_&lt;yyyyMMdd&gt;.log. Configured with the directory as
    /// initializeData; the directory is created when missing.
    /// </summary>
    public class DirectoryListener : TraceListener
    {
        private readonly string _directory;
        private readonly object syncLock = new object();

        public DirectoryListener(string directory)
            : this(directory, null)
        {
        }

        public DirectoryListener(string directory, string name)
            : base(name)
        {
            _directory = directory;
        }

        public override bool IsThreadSafe
        {
            get { return true; }
        }

        public override void Write(string message)
        {
            lock (syncLock)
            {
                Directory.CreateDirectory(_directory);
                var fileName = string.Format("{0}_{1:yyyyMMdd}.log", Process.GetCurrentProcess().ProcessName, DateTime.Now);
                File.AppendAllText(Path.Combine(_directory, fileName), message);
            }
        }

        /// <summary>
        /// Each line starts with the time and the thread; the category, when given, stands before
        /// the message.
        /// </summary>
        public override void WriteLine(string message)
        {
            Write(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, Environment.CurrentManagedThreadId, message, Environment.NewLine));
        }
    }
}

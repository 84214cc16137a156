/*
 * Serializable settings for a task that runs an external command: its type, command, parameters,
 * an output-streaming flag, and the output file and folder.
 */
using System;
using System.Xml.Serialization;
using System.DirectoryServices;

namespace TroubleShooter.Core
{
    [Serializable()]
    public class ExternalProcess : BaseTask
    {
        public string ExternalProcessType { get; set; }
        public string Command { get; set; }
        public string Parameters { get; set; }
        public bool IsOutputStreamed { get; set; }
        public string File { get; set; }
        public string Folder { get; set; }
    }
}

/*
 * A serializable task that carries an assembly name, an arbitrary object held for it, and a
 * folder.
 */
using System;
using System.Xml.Serialization;
using System.DirectoryServices;

namespace TroubleShooter.Core
{
    [Serializable()]
    public class CustomTask : BaseTask
    {
        public string AssemblyName { get; set; }
        public object AssemblyObject { get; set; }
        public string Folder { get; set; }
    }
}

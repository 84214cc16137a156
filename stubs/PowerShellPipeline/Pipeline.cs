// Stand-in for the Pipeline part of Windows PowerShell 5.1's System.Management.Automation, which the
// compile-only PowerShellStandard.Library leaves out: Runspace.CreatePipeline(command), Invoke and
// Dispose, handed on to the PowerShell class that PowerShellStandard holds.
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public sealed class Pipeline : IDisposable
    {
        private readonly PowerShell powerShell = PowerShell.Create();

        internal Pipeline(Runspace runspace, string command)
        {
            powerShell.Runspace = runspace;
            powerShell.AddScript(command);
        }

        public Collection<PSObject> Invoke()
        {
            return powerShell.Invoke();
        }

        public void Dispose()
        {
            powerShell.Dispose();
        }
    }

    public static class RunspacePipelineExtensions
    {
        public static Pipeline CreatePipeline(this Runspace runspace, string command)
        {
            return new Pipeline(runspace, command);
        }
    }
}

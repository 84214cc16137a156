using System.Diagnostics;

namespace BradaTro.WCF.Base
{
    /// <summary>
    /// Base of the hosted WCF services: the host calls Init with its configuration folder before
    /// opening the service and UnInit after closing it. Output goes to Trace under TraceCategory.
    /// </summary>
    public abstract class WCFServiceBase
    {
        public string TraceCategory { get; set; }

        public abstract bool Init(string ConfigDir);

        public abstract void UnInit();

        public void Alive()
        {
            Debug("Alive");
        }

        protected void Debug(string format, params object[] args)
        {
            Trace.WriteLine(args.Length > 0 ? string.Format(format, args) : format, TraceCategory);
        }
    }
}

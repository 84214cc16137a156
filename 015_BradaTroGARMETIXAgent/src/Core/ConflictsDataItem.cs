namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// A local file and the server's other version of it, saved beside it as the "_theirs" copy.
    /// </summary>
    public class ConflictsDataItem
    {
        public string FullFileName { get; set; }
        public string TheirsFileName { get; set; }
    }
}

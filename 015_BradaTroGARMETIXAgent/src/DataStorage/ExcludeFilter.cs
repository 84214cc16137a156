/*
 * Holds one exclude filter's type and text, with its own ID and FilterSetID.
 */
namespace BradaTro.GARMETIX.Agent.DataStorage {
    public class ExcludeFilter {
        public int ExcludeFilterID { get; set; }
        public int FilterSetID { get; set; }
        public string ExcludeFilterType { get; set; }
        public string ExcludeFilterText { get; set; }
    }
}

/*
 * Describes one file set by SetID, name and path, with include and exclude filters as SqlCeFilter
 * objects.
 */
namespace BradaTro.GARMETIX.Agent.DataStorage {
    public class FilesetEntry {
        public string SetID { get; set; }
        public string FilesetName { get; set; }
        public string PathName { get; set; }
        public SqlCeFilter FileFilter { get; set; }   
        public SqlCeFilter ExcludeFilter { get; set; }   
    }
}

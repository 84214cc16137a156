/*
 * Holds one file filter's settings within a filter set. Every criterion, sizes and dates included,
 * is kept as a string, so callers needing numbers or dates must parse it.
 */
namespace BradaTro.GARMETIX.Agent.DataStorage {
    public class FileFilter {
        public int FilterSetID { get; set; }
        public int FilterID { get; set; }
        public string Include { get; set; }
        public string FileType { get; set; }
        public string MinFileSize { get; set; }
        public string MaxFileSize { get; set; }
        public string LastModifiedOlder { get; set; }
        public string LastModifiedNewer { get; set; }
        public string FileAttributes { get; set; }
        public string ModeOfCreation { get; set; }
    }
}

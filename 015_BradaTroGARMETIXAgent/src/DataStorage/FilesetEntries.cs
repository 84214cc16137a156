/*
 * Pairs a list of file set entries with ErrorText; Entries starts null.
 */
using System.Collections.Generic;

namespace BradaTro.GARMETIX.Agent.DataStorage {
    public class FilesetEntries {
        public List<FilesetEntry> Entries { get; set; }       
        public string ErrorText { get; set; }
    }
}

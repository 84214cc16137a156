/*
 * Groups exclude and file filter lists; neither list is created, so both start null.
 */
using System.Collections.Generic;

namespace BradaTro.GARMETIX.Agent.DataStorage {
    public class SqlCeFilter {
        public IList<ExcludeFilter> ExcludeFilters { get; set; }
        public IList<FileFilter> FileFilters { get; set; }       
    }
}

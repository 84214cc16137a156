/*
 * Serializable settings for a file-copy task: include and exclude lists, a source folder and
 * recursion flag, a target folder, structure and product-file flags, and a size limit.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.DirectoryServices;

namespace TroubleShooter.Core
{
    [Serializable()]
    public class FileCopy : BaseTask
    {
        public string FileCopyType { get; set; }
        public List<string> IncludeFiles { get; set; }
        public List<string> ExcludeFiles { get; set; }
        public string SourceFolder { get; set; }
        public bool Recursive { get; set; }
        public string Folder { get; set; }
        public bool IsProductFilesCopy { get; set; }
        public bool CreateSourceFolderStructure { get; set; }
        public int FileSizeLimit { get; set; }
    }
}

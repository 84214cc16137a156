namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// File name arithmetic on paths as text.
    /// </summary>
    public static class FilesHelper
    {
        /// <summary>
        /// Puts the postfix before the extension: "C:\a\b.txt" with "_theirs" gives "C:\a\b_theirs.txt";
        /// a name without an extension ("b", ".profile") gets it at the end.
        /// </summary>
        public static string PostfixFilename(string fileName, string postfix)
        {
            int nameStart = fileName.LastIndexOfAny(new[] { '\\', '/' }) + 1;
            int dot = fileName.LastIndexOf('.');
            return dot > nameStart ? fileName.Insert(dot, postfix) : fileName + postfix;
        }

        public static string ChangeFilename(string path, string postfix)
        {
            return PostfixFilename(path, postfix);
        }

        public static string AddExtension(string path, string extension)
        {
            return path + extension;
        }
    }
}

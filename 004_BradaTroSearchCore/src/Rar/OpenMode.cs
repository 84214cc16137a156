namespace BradaTro.Search.Core.Rar
{
    /// <summary>
    /// Type which defines in which mode to open the archive.
    /// Corresponds to native RAR_OM_LIST and RAR_OM_EXTRACT.
    /// </summary>
    public enum OpenMode : int
    {
        /// <summary>
        /// Archive is used to read archive information. Corresponds to native RAR_OM_LIST.
        /// </summary>
        List = 0,

        /// <summary>
        /// Archive is used to extract archive information. Corresponds to native RAR_OM_EXTRACT.
        /// </summary>
        Extract = 1,
    }
}

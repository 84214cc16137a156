namespace BradaTro.Search.Core.Rar
{
    /// <summary>
    /// Native type describing in what to do with the archive information.
    /// Corresponds to native RAR_SKIP, RAR_TEST and RAR_EXTRACT.
    /// </summary>
    public enum Operation : uint
    {
        /// <summary>
        /// Corresponds to native RAR_SKIP.
        /// </summary>
        Skip = 0U,

        /// <summary>
        /// Corresponds to native RAR_TEST.
        /// </summary>
        Test = 1U,

        /// <summary>
        /// Corresponds to native RAR_EXTRACT.
        /// </summary>
        Extract = 2U
    }
}

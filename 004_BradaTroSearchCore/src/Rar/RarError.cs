namespace BradaTro.Search.Core.Rar
{
    /// <summary>
    /// Possible error conditions.
    /// Corresponds to native ERAR_*.
    /// </summary>
    public enum RarError : uint
    {
        /// <summary>
        /// Corresponds to native ERAR_END_ARCHIVE.
        /// </summary>
        EndOfArchive = 10,

        /// <summary>
        /// Corresponds to native ERAR_NO_MEMORY.
        /// </summary>
        InsufficientMemory = 11,

        /// <summary>
        /// Corresponds to native ERAR_BAD_DATA.
        /// </summary>
        BadData = 12,

        /// <summary>
        /// Corresponds to native ERAR_BAD_ARCHIVE.
        /// </summary>
        BadArchive = 13,

        /// <summary>
        /// Corresponds to native ERAR_UNKNOWN_FORMAT.
        /// </summary>
        UnknownFormat = 14,

        /// <summary>
        /// Corresponds to native ERAR_EOPEN.
        /// </summary>
        OpenError = 15,

        /// <summary>
        /// Corresponds to native ERAR_ECREATE.
        /// </summary>
        CreateError = 16,

        /// <summary>
        /// Corresponds to native ERAR_ECLOSE.
        /// </summary>
        CloseError = 17,

        /// <summary>
        /// Corresponds to native ERAR_EREAD.
        /// </summary>
        ReadError = 18,

        /// <summary>
        /// Corresponds to native ERAR_EWRITE.
        /// </summary>
        WriteError = 19,

        /// <summary>
        /// Corresponds to native ERAR_SMALL_BUF.
        /// </summary>
        BufferTooSmall = 20,

        /// <summary>
        /// Corresponds to native ERAR_UNKNOWN.
        /// </summary>
        UnknownError = 21,

        /// <summary>
        /// Corresponds to native ERAR_MISSING_PASSWORD.
        /// </summary>
        MissingPassword = 22,
    }
}

namespace BradaTro.Search.Core.Rar
{
    using System;

    /// <summary>
    /// Volume attributes. Part of native structure RAROpenArchiveDataEx.
    /// </summary>
    [Flags]
    public enum ArchiveFlags : uint
    {
        /// <summary>
        /// Volume attribute (archive volume)
        /// </summary>
        Volume = 0x0001,

        /// <summary>
        /// Archive comment present
        /// </summary>
        CommentPresent = 0x0002,

        /// <summary>
        /// Archive lock attribute
        /// </summary>
        Lock = 0x0004,

        /// <summary>
        /// Solid attribute (solid archive)
        /// </summary>
        SolidArchive = 0x0008,

        /// <summary>
        /// New volume naming scheme ('volname.partN.rar')
        /// </summary>
        NewNamingScheme = 0x0010,

        /// <summary>
        /// Authenticity information present
        /// </summary>
        AuthenticityPresent = 0x0020,

        /// <summary>
        /// Recovery record present
        /// </summary>
        RecoveryRecordPresent = 0x0040,

        /// <summary>
        /// Block headers are encrypted
        /// </summary>
        EncryptedHeaders = 0x0080,

        /// <summary>
        /// First volume (set only by RAR 3.0 and later)
        /// </summary>        
        FirstVolume = 0x0100,
    }
}

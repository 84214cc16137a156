using System;
using System.IO;
using BradaTro.Common.Utilities;
using BradaTro.Search.Core.Legacy;

namespace BradaTro.Search.Core
{
    /// <summary>
    /// The indexing settings: numbers from the host's appSettings (sizes given in megabytes are
    /// returned in bytes, the unit of the message and attachment sizes they are compared with),
    /// the attachment types from searchcore.xml beside the program.
    /// </summary>
    public class IndexingSettings
    {
        private const int Megabyte = 1024 * 1024;
        private static readonly Lazy<IndexingSettings> instance = new Lazy<IndexingSettings>(() => new IndexingSettings());

        private readonly GenericSearchConfiguration.IndexingOptions.AttachmentsIndexing attachments;

        public static IndexingSettings Instance
        {
            get { return instance.Value; }
        }

        public int MaxSubindices { get; } = new ConfigKey("MaxSubindices").GetAsInt32(10);
        public int NewIndexVersion { get; } = new ConfigKey("NewIndexVersion").GetAsInt32(2);
        public int BatchSize { get; } = new ConfigKey("BatchSize").GetAsInt32(500);
        public int MaxEmailsInSubindex { get; } = new ConfigKey("MaxEmailsInSubindex").GetAsInt32(100000);
        public int AutoCommitIntervalMB { get; } = new ConfigKey("AutoCommitIntervalMB").GetAsInt32(0);
        public int MaxMessageMemoryMb { get; } = new ConfigKey("MaxMessageMemoryMb").GetAsInt32(10) * Megabyte;
        public int MaxAttachmentSizeMb { get; } = new ConfigKey("MaxAttachmentSizeMb").GetAsInt32(50) * Megabyte;
        public int MaxAttachments { get; } = new ConfigKey("MaxAttachments").GetAsInt32(100);
        public int MaxDisplayNameLength { get; } = new ConfigKey("MaxDisplayNameLength").GetAsInt32(64);
        public int MaxCompressedAttachmentRecursion { get; } = new ConfigKey("MaxCompressedAttachmentRecursion").GetAsInt32(2);
        public string TempPath { get; }
        public string DecompressionFolderName { get; } = "Decompressed";

        private IndexingSettings()
        {
            TempPath = Directory.CreateDirectory(new ConfigKey("TempPath").GetAsString(Path.Combine(Path.GetTempPath(), "SearchCore"))).FullName;
            attachments = GenericSearchConfiguration.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "searchcore.xml")).IndexOptions.Attachments;
        }

        /// <summary>
        /// The converter's input type for the extension; 0 lets the converter tell.
        /// </summary>
        public int GetDtSearchInputType(string extension)
        {
            GenericSearchConfiguration.IndexingOptions.AttachmentsIndexing.AttachmentType type;
            return attachments.WhitelistDictionary.TryGetValue(extension, out type) || attachments.CompressedDictionary.TryGetValue(extension, out type) ? type.InputType : 0;
        }

        public bool IsCompressedType(string extension)
        {
            return attachments.CompressedDictionary.ContainsKey(extension);
        }

        /// <summary>
        /// Attachments are indexed only when searchcore.xml turns indexing on, and then only the
        /// whitelisted types and, when isCompressed, archives.
        /// </summary>
        public bool IsSupportedAttachmentType(string extension, bool isCompressed)
        {
            return attachments.Index && (isCompressed || attachments.WhitelistDictionary.ContainsKey(extension));
        }
    }
}

using System;
using System.Runtime.InteropServices;
using System.IO;
using Logger = BradaTro.Common.Utilities.Logging.DebugLogger;

namespace BradaTro.Search.Core.Rar
{
    /// <summary>
    /// Encapsulates UNRAR.dll for basic file operations
    /// </summary>
    public class RarFile : IDisposable
    {
        /// <summary>
        /// Set once the native archive handle has been released, so a second Dispose call does
        /// nothing.
        /// </summary>
        private bool disposed;

        private delegate int UNRARCallback(uint msg, int UserData, IntPtr p1, int p2);

        [DllImport("unrar.dll", EntryPoint = "RAROpenArchive")]
        private static extern IntPtr RAROpenArchive(ref RarOpenArchiveData archiveData);

        [DllImport("unrar.DLL", EntryPoint = "RAROpenArchiveEx")]
        private static extern IntPtr RAROpenArchiveEx(ref RarOpenArchiveDataEx archiveData);

        [DllImport("unrar.dll", EntryPoint = "RARCloseArchive")]
        private static extern int RARCloseArchive(IntPtr hArcData);

        [DllImport("unrar.dll", EntryPoint = "RARReadHeader")]
        private static extern int RARReadHeader(IntPtr hArcData, ref RarHeaderData headerData);

        [DllImport("unrar.dll", EntryPoint = "RARReadHeaderEx")]
        private static extern int RARReadHeaderEx(IntPtr hArcData, ref RarHeaderDataEx headerData);

        [DllImport("unrar.dll", EntryPoint = "RARProcessFile")]
        private static extern int RARProcessFile(IntPtr hArcData, int operation, [MarshalAs(UnmanagedType.LPStr)] string destPath, [MarshalAs(UnmanagedType.LPStr)] string destName);

        [DllImport("unrar.dll", EntryPoint = "RARSetCallback")]
        private static extern void RARSetCallback(IntPtr hArcData, UNRARCallback callback, int userData);

        [DllImport("unrar.dll", EntryPoint = "RARSetPassword")]
        private static extern void RARSetPassword(IntPtr hArcData, [MarshalAs(UnmanagedType.LPStr)] string password);

        private IntPtr handle = IntPtr.Zero;
        private Logger logger;
        private RarHeaderDataEx currentHeader;

        public RarFile(string filePath)
        {
            logger = new Logger("RarFile");
            logger.Info(string.Format("Attempting to open {0}", filePath));
            RarOpenArchiveDataEx raroad = new RarOpenArchiveDataEx();
            raroad.Initialize();
            // Both names are given with an explicit null terminator because the native side reads
            // them as C strings.
            raroad.ArcName = filePath + "\0";
            raroad.ArcNameW = filePath + "\0";
            raroad.OpenMode = (uint)OpenMode.Extract;
            raroad.CmtBuf = new String('\0', 65536);// VOLS-4918 from UNRAR manual: (Important) Comment must have size not less than 64Kb. If you do not allocate the required size, unpredictable program crash can occur.
            raroad.CmtBufSize = 65536; // VOLS-4918 if CmtBufSize = 0, sometime it also cause unpredictable behavior.
            // A non-zero OpenResult is checked before the handle, so a known failure surfaces as
            // its specific exception rather than the generic one below.
            handle = RAROpenArchiveEx(ref raroad);

            // Error codes not listed in the switch fall through to the handle check instead of
            // throwing here.
            if (raroad.OpenResult != 0)
            {
                switch ((RarError)raroad.OpenResult)
                {
                    case RarError.InsufficientMemory: throw new OutOfMemoryException("Insufficient memory to perform operation.");
                    case RarError.BadData: throw new IOException("Archive header broken");
                    case RarError.BadArchive: throw new IOException("File is not a valid archive.");
                    case RarError.OpenError: throw new IOException("File could not be opened.");
                }
            }

            if (handle == IntPtr.Zero)
            {
                throw new IOException("Archive is not open.");
            }

            logger.Info("Opened archive {0}", new object[] { filePath });
            RarHeaderDataEx header = new RarHeaderDataEx();
            header.Initialize();
            return;
        }

        /// <summary>
        /// Reads one header and then either extracts or skips that entry, advancing to the next
        /// one. Returns null when iteration should stop (end of archive, missing password, split
        /// over volumes), the entry name when it was extracted, and an empty string when it was
        /// skipped.
        /// </summary>
        public string ExtractNextFile(string destinationFolderPath)
        {
            // The header is read into a field so later steps work on the same entry that
            // RARProcessFile acts on.
            int retCode = RARReadHeaderEx(handle, ref currentHeader);
            if (retCode == (int)RarError.EndOfArchive)
            {
                logger.Info("End of Archive");
                return null;
            }
            else if (retCode == (int)RarError.MissingPassword)
            {
                logger.Info("Archive is password protected");
                return null;
            }
            else if (retCode == (int)RarError.BadData)
            {
                throw new IOException("Archive data is corrupt.");
            }
            string filenameInRar = currentHeader.FileNameW;

            // A directory is flagged only when all three bits of 0xE0 are set, so a partial match
            // counts as a file.
            bool fileIsDirectory = (currentHeader.Flags & 0xE0) == 0xE0;
            bool fileIsContinued = (currentHeader.Flags & 0x01) != 0;
            bool splitFileBeforeVolume = (currentHeader.Flags & 0x02) != 0;
            bool fileHasPassword = (currentHeader.Flags & 0x04) != 0;

            string ext = Path.GetExtension(filenameInRar);
            bool isAttachmentCompression = IndexingSettings.Instance.IsCompressedType(ext);
            bool typeSupported = IndexingSettings.Instance.IsSupportedAttachmentType(ext, isAttachmentCompression);

            // Returns before any RARProcessFile call, so the remaining entries are never read.
            if (splitFileBeforeVolume)//Last file split over volume
            {
                logger.Info("Skipped {0} and rest of archive (split over multiple volumes)", filenameInRar);
                return null;
            }

            // Extraction needs all three conditions and a supported type; every other entry goes
            // to the skip call below.
            if (!fileIsDirectory && !fileIsContinued && !fileHasPassword)
            {
                if (typeSupported)
                {
                    // An empty destination name lets the library use the entry's own name under
                    // the destination folder.
                    if ((retCode = RARProcessFile(handle, (int)Operation.Extract, destinationFolderPath, string.Empty)) == 0)
                    {
                        logger.Info("Extracted {0}", filenameInRar);
                    }
                    else
                    {
                        logger.Error("Failed to process header for {0}", filenameInRar);
                    }
                    // The name is returned even when extraction failed, so callers may not find
                    // the file on disk.
                    return filenameInRar;
                }
            }
            // Skipped entries still have to be processed with Skip; otherwise the next header read
            // would not advance.
            if ((retCode = RARProcessFile(handle, (int)Operation.Skip, string.Empty, string.Empty)) == 0)
            {
                string skipReason = string.Empty;
                // Only the first matching reason is logged, in this order, even when several
                // apply.
                if (fileIsDirectory)
                {
                    skipReason = "directory";
                }
                else if (fileIsContinued) //files larger than 2 GB appear as multiple entries
                {
                    skipReason = "continuation";
                }
                else if (!typeSupported)
                {
                    skipReason = "unsupported type";
                }
                else if (fileHasPassword)
                {
                    skipReason = "password protected";
                }
                logger.Info("Skipped [{0}] ({1})", filenameInRar, skipReason);
            }
            else
            {
                logger.Error("Failed to process header for {0}", filenameInRar);
            }
            return string.Empty;
        }

        /// <summary>
        /// Closes the native handle whether or not disposing is true, since it is unmanaged.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                //Close archive
                if (handle != IntPtr.Zero)
                {
                    RARCloseArchive(handle);
                    handle = IntPtr.Zero;
                }
            }

            disposed = true;
        }

        #region IDisposable Members
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

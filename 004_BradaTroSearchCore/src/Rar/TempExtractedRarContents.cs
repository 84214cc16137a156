/*
 * Extracts one rar archive's entries into a given folder while it is constructed, calling
 * RarFile.ExtractNextFile until that returns null, and deletes the folder with everything in it on
 * disposal.
 */
using System;
using System.IO;

namespace BradaTro.Search.Core.Rar
{
    /// <summary>
    /// Extracts a rar archive's indexable entries into a folder, which is deleted again on
    /// disposal.
    /// </summary>
    public sealed class TempExtractedRarContents : IDisposable
    {
        private readonly string folderPath;

        public TempExtractedRarContents(string rarFilePath, string folderPath)
        {
            this.folderPath = folderPath;
            Directory.CreateDirectory(folderPath);
            try
            {
                using (RarFile rarFile = new RarFile(rarFilePath))
                {
                    // Each call extracts one entry, so the empty loop body is enough.
                    while (rarFile.ExtractNextFile(folderPath) != null)
                    {
                    }
                }
            }
            catch
            {
                // The caller never receives an instance to dispose when construction throws, so
                // the partly filled folder is deleted here before rethrowing.
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(folderPath))
            {
                Directory.Delete(folderPath, true);
            }
        }
    }
}

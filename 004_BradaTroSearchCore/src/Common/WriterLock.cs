/*
 * Takes a ReaderWriterLock's writer lock on construction, waiting without a timeout, and releases
 * it on Dispose, so a using block holds exclusive access for its scope.
 */
using System;
using System.Threading;

namespace BradaTro.Common.Utilities.Threading
{
    /// <summary>
    /// Holds the writer lock of a ReaderWriterLock until disposed.
    /// </summary>
    public sealed class WriterLock : IDisposable
    {
        private readonly ReaderWriterLock readerWriterLock;

        public WriterLock(ReaderWriterLock readerWriterLock)
        {
            this.readerWriterLock = readerWriterLock;
            readerWriterLock.AcquireWriterLock(Timeout.Infinite);
        }

        public void Dispose()
        {
            // Must run on the thread that acquired the lock, since ReaderWriterLock ties the
            // writer lock to that thread.
            readerWriterLock.ReleaseWriterLock();
        }
    }
}

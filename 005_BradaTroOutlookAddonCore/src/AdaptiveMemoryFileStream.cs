using System;
using System.IO;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Represents a stream that automatically switches between a memory stream and a file stream.
    /// </summary>
    /// <seealso cref="MemoryStream"/>
    /// <seealso cref="FileStream"/>
    public class AdaptiveMemoryFileStream : Stream
    {
        /// <summary>
        /// Trace category for this stream.
        /// </summary>
        private const string traceCat = "Outlook.Addon";

        /// <summary>
        /// 131072 bytes. Content at or below this size stays in memory.
        /// </summary>
        private const long ThresholdDefault = 128 * 1024; // 128 KiB

        #region properties

        /// <summary>
        /// Gets a value indicating whether the stream is currently open.
        /// </summary>
        private bool isOpen;

        /// <summary>
        /// Gets the threshold in bytes below which the stream is a <see cref="MemoryStream" />
        /// and above which it is a file stream.
        /// </summary>
        public long Threshold { get; set; }

        /// <summary>
        /// Gets the currently active underlying stream (a memory stream or a file stream).
        /// </summary>
        /// <value>The currently active underlying memory stream or file stream.</value>
        internal virtual Stream InnerStream { get; private set; }

        /// <summary>
        /// Gets the currently active underlying stream (a memory stream or a file stream).
        /// It verifies whether the underlying stream is still available.
        /// </summary>
        /// <value>The currently active underlying memory stream or file stream.</value>
        /// <exception cref="ObjectDisposedException">The underlying streams have been closed.</exception>
        internal virtual Stream InnerStreamVerified
        {
            // Every public member goes through this accessor, so any use after dispose throws
            // ObjectDisposedException.
            get
            {
                VerifyOpen();
                return InnerStream;
            }
        }

        /// <summary>
        /// Gets the path of the temporary file that gets used to back this AdaptiveMemoryFileStream instance.
        /// </summary>
        internal virtual string TempFilePath { get; private set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AdaptiveMemoryFileStream"/> class.
        /// </summary>
        /// <param name="threshold">The threshold in bytes below which the underlying stream is a <see cref="MemoryStream" />
        /// and above which it is a file stream.</param>
        /// <param name="tempFilePath">The path of the temporary file that gets used to back this AdaptiveMemoryFileStream instance.</param>
        public AdaptiveMemoryFileStream(long threshold = ThresholdDefault, string tempFilePath = null)
        {

            // The threshold can be changed later, but only growth after a change is checked
            // against it; content already on disk never moves back to memory.
            this.Threshold = threshold;
            // A file path is chosen up front, but the file is created only when the threshold is
            // first exceeded.
            this.TempFilePath = tempFilePath ?? PathHelper.GetRandomTempFilePath(".tmp");
            this.InnerStream = new MemoryStream();
            this.isOpen = true;
        }
        
        /// <summary>
        /// Verifies whether the current stream is open.
        /// </summary>
        /// <exception cref="ObjectDisposedException">The stream has already been closed.</exception>
        /// <seealso cref="InnerStreamVerified"/>
        protected virtual void VerifyOpen()
        {
            if (!isOpen)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        /// <summary>
        /// verifies the stream's capacity to be high enough to store a specific number of bytes.
        /// If it's a memory stream and not capable of storing the specified number of bytes
        /// it replaces the underlying memory stream with a file stream.
        /// </summary>
        /// <param name="capacity">The number of bytes to store.</param>
        /// <seealso cref="SwitchToFileStream"/>
        private void EnsureCapacity(long capacity)
        {
            // The switch happens once: after it the inner stream is a FileStream, and this check
            // never applies again.
            if (InnerStream is MemoryStream && capacity > this.Threshold) {
                SwitchToFileStream();
            }
        }

        /// <summary>
        /// Replaces the underlying memory stream with a file stream.
        /// </summary>
        /// <seealso cref="FileStream"/>
        /// <seealso cref="InnerStream"/>
        private void SwitchToFileStream()
        {
            // The memory stream is disposed here once its contents are copied. A failure to create
            // the file still disposes it, leaving InnerStream pointing to a disposed stream.
            using (MemoryStream memoryStream = (MemoryStream)InnerStream)
            {
                // FileMode.Create overwrites an existing file at the temporary path.
                var fileStream = new FileStream(TempFilePath, FileMode.Create);
                memoryStream.WriteTo(fileStream);
                // The current position is carried over, so a write that triggered the switch
                // continues at the same offset.
                fileStream.Position = memoryStream.Position;
                InnerStream = fileStream;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the stream supports reading.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the stream supports reading; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanRead
        {
            get
            {
                return isOpen;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the stream supports seeking.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the stream supports seeking; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanSeek
        {
            get
            {
                return isOpen;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the stream supports writing.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the stream supports writing; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanWrite
        {
            get
            {
                return isOpen;
            }
        }

        /// <summary>
        /// Gets the length in bytes of the stream.
        /// </summary>
        /// <returns>A long value representing the length of the stream in bytes.</returns>
        /// <exception cref="NotSupportedException">A class derived from Stream does not support seeking.</exception>
        /// <exception cref="ObjectDisposedException">Methods were called after the stream was closed.</exception>
        /// <seealso cref="InnerStreamVerified"/>
        public override long Length
        {
            get
            {
                return InnerStreamVerified.Length;
            }
        }

        /// <summary>
        /// Gets or sets the position within the current stream.
        /// </summary>
        /// <returns>The current position within the stream.</returns>
        /// <exception cref="IOException">An I/O error occurs.</exception>
        /// <exception cref="NotSupportedException">The stream does not support seeking.</exception>
        /// <exception cref="ObjectDisposedException">Methods were called after the stream was closed.</exception>
        /// <seealso cref="InnerStreamVerified"/>
        public override long Position
        {
            get
            {
                return InnerStreamVerified.Position;
            }
            set
            {
                // Setting a position past the threshold does not switch streams; only writes and
                // SetLength check capacity.
                InnerStreamVerified.Position = value;
            }
        }
        
        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="AdaptiveMemoryFileStream "/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (isOpen)
            {
                try
                {
                    if (disposing)
                    {
                        // Checked before disposing so the temporary file is deleted only if it was
                        // actually created.
                        bool tempFileInUse = InnerStream is FileStream;
                        InnerStream.Dispose();
                        if (tempFileInUse)
                        {
                            // delete the temp file if it has been used
                            FileHelper.SafeDelete(this.TempFilePath);
                        }
                    }
                    // Cleared after a dispose with or without disposing; any later access goes
                    // through VerifyOpen and throws.
                    InnerStream = null;
                }
                finally
                {
                    try
                    {
                        base.Dispose(disposing);
                    }
                    finally
                    {
                        // Set in a finally block so the stream counts as closed even if deleting
                        // the file or base.Dispose throws.
                        isOpen = false;
                    }
                }
            }
        }

        /// <summary>
        /// Flushes the data from the buffer to the disk (if switched to a file stream) or into the memory
        /// (if memory stream, but this is only provided for interface compatability).
        /// </summary>
        /// <exception cref="IOException">An I/O error occurs.</exception>
        /// <exception cref="ObjectDisposedException">Methods were called after the stream was closed.</exception>
        public override void Flush()
        {
            InnerStreamVerified.Flush();
        }

        /// <summary>
        /// Sets the position within the current stream.
        /// </summary>
        /// <param name="offset">A byte offset relative to the origin parameter.</param>
        /// <param name="origin">A value of type <see cref="SeekOrigin"/> indicating the reference point used to obtain the new position.</param>
        /// <returns>The new position within the current stream.</returns>
        /// <exception cref="IOException">An I/O error occurs.</exception>
        /// <exception cref="NotSupportedException">The stream does not support seeking.</exception>
        /// <exception cref="ObjectDisposedException">Methods were called after the stream was closed.</exception>
        /// <seealso cref="InnerStreamVerified"/>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return InnerStreamVerified.Seek(offset, origin);
        }

        /// <summary>
        /// Sets the length of the current stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
        /// <exception cref="IOException">An I/O error occurs.</exception>
        /// <exception cref="NotSupportedException">The stream does not support both writing and seeking, such as if the stream is constructed from a pipe or console output.</exception>
        /// <exception cref="ObjectDisposedException">Methods were called after the stream was closed.</exception>
        /// <seealso cref="EnsureCapacity(long)"/>
        public override void SetLength(long value)
        {
            VerifyOpen();
            // Checked before the length changes, so a memory stream is moved to disk before it
            // grows past the threshold.
            EnsureCapacity(value);
            InnerStream.SetLength(value);
        }
        
        /// <summary>
        /// Reads a block of bytes from the stream and writes the data in a given buffer.
        /// </summary>
        /// <param name="buffer">When this method returns, contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
        /// <param name="offset">The byte offset in array at which the read bytes will be placed.</param>
        /// <param name="count">The maximum number of bytes to read.</param>
        /// <returns>The total number of bytes read into the buffer. This might be less than the number of bytes requested if that number of bytes are not currently available, or zero (0) if the end of the stream has been reached.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="buffer "/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> or <paramref name="count"/> is negative.</exception>
        /// <exception cref="ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is larger than the buffer length.</exception>
        /// <exception cref="NotSupportedException">The stream does not support reading.</exception>
        /// <exception cref="ObjectDisposedException">Methods were called after the stream was closed.</exception>
        /// <exception cref="IOException">An I/O error occurs.</exception>
        /// <seealso cref="InnerStreamVerified"/>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return InnerStreamVerified.Read(buffer, offset, count);
        }
        
        /// <summary>
        /// Writes a block of bytes to the current stream using data from a buffer.
        /// </summary>
        /// <param name="buffer">The byte array from which to copy bytes to the current stream.</param>
        /// <param name="offset">The offset in the buffer at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        /// <exception cref="ArgumentException">The sum of offset and count is longer than the buffer length.</exception>
        /// <exception cref="ArgumentNullException">Buffer is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">offset or count is negative.</exception>
        /// <exception cref="IOException">An I/O error occurs.</exception>
        /// <exception cref="NotSupportedException">The stream does not support writing.</exception>
        /// <exception cref="ObjectDisposedException">Write(Byte[], Int32, Int32) was called after the stream was closed.</exception>
        /// <seealso cref="InnerStreamVerified"/>
        public override void Write(byte[] buffer, int offset, int count)
        {
            VerifyOpen();
            // The end offset of this write is checked, not the current length. Example: with the
            // 128 KiB threshold, writing 10 bytes at position 131070 gives 131080 and switches to
            // the file.
            EnsureCapacity(Position + count);
            // Read through InnerStream after EnsureCapacity, because the switch replaces the inner
            // stream.
            InnerStream.Write(buffer, offset, count);
        }
    }
}

namespace BradaTro.Hash
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Provides a way to concatenate multiple streams together.
    /// </summary>
    public class ConcatStream : Stream
    {
        #region Constructors (2)

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcatStream"/> class.
        /// </summary>
        /// <param name="baseStreams">The base streams.</param>
        /// <param name="closeBaseStreams">if set to <c>true</c>, the base streams will be closed when disposing.</param>
        /// <exception cref="System.ArgumentNullException">baseStreams is null.</exception>
        public ConcatStream(IEnumerable<Stream> baseStreams, bool closeBaseStreams = true)
        {
            // A null sequence is rejected here, before the checks below enumerate it.
            if (baseStreams == null)
            {
                throw new ArgumentNullException("baseStreams");
            }

            // The sequence is enumerated up to three times (two checks and ToArray), so a lazily
            // produced sequence must yield the same streams each time.
            if (baseStreams.Any(stream => !stream.CanRead))
            {
                throw new ArgumentException(
                    "Some of the specified underlying streams do not support reading.",
                    "baseStreams");
            }

            // Seeking is required because Read moves each base stream to the offset it computes,
            // and it reads each base stream's Length on every call.
            if (baseStreams.Any(stream => !stream.CanSeek))
            {
                throw new ArgumentException(
                    "Some of the specified underlying streams do not support seeking.",
                    "baseStreams");
            }


            // Copies the sequence into an array, so later changes to the caller's collection are
            // not seen. The streams themselves are shared with the caller, not copied.
            this.baseStreams = baseStreams.ToArray();
            this.closeBaseStreams = closeBaseStreams;

            // This flag drives CanRead, CanSeek and VerifyOpen. It is cleared only by Dispose.
            this.isOpen = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcatStream"/> class.
        /// </summary>
        /// <param name="baseStreams">The base streams.</param>
        public ConcatStream(params Stream[] baseStreams)
            : this(baseStreams, true)
        {
        }

        #endregion Constructors (2)

        #region Fields (4)

        private Stream[] baseStreams;

        private bool closeBaseStreams;

        private bool isOpen;

        /// <summary>
        /// Logical offset across all base streams combined. The positions of the base streams are
        /// not kept in step with it; Read sets them as needed.
        /// </summary>
        private long position;

        #endregion Fields (4)

        #region Properties (6)

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
        /// </summary>
        /// <returns>true if the stream supports reading; otherwise, false.</returns>
        public override bool CanRead
        {
            get
            {
                // Reports false once disposed, so callers can detect a closed stream without
                // catching an exception.
                return this.isOpen;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
        /// </summary>
        /// <returns>true if the stream supports seeking; otherwise, false.</returns>
        public override bool CanSeek
        {
            get
            {
                return this.isOpen;
            }
        }

        /// <summary>
        /// Gets a value that determines whether the current stream can time out.
        /// </summary>
        /// <returns>A value that determines whether the current stream can time out.</returns>
        public override bool CanTimeout
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
        /// </summary>
        /// <returns>true if the stream supports writing; otherwise, false.</returns>
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets the length in bytes of the stream.
        /// </summary>
        /// <returns>A long value representing the length of the stream in bytes.</returns>
        public override long Length
        {
            get
            {
                this.VerifyOpen();
                // Summed again on every call, so a base stream whose length changes is reflected.
                // Example: lengths 10 and 5 give 15; no streams give 0.
                return this.baseStreams.Sum(stream => stream.Length);
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets or sets the position within the current stream.
        /// </summary>
        /// <returns>The current position within the stream.</returns>
        public override long Position
        {
            get
            {
                this.VerifyOpen();
                return this.position;
            }

            set
            {
                this.VerifyOpen();

                // Values past Length are accepted. Read then returns 0, the usual end-of-stream
                // result.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(
                        "value",
                        "The specified position must be greater than or equal to zero.");
                }

                this.position = value;
            }
        }

        #endregion Properties (6)

        #region Methods (7)

        // Protected Methods (2) 

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.IO.Stream"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // A second Dispose does nothing, so base streams are never disposed twice by this
            // instance.
            if (!this.isOpen)
            {
                return;
            }

            // Base streams are disposed only on explicit disposal and only when this instance owns
            // them. Finalizer-driven disposal leaves them alone.
            if (disposing && this.closeBaseStreams)
            {
                foreach (var stream in this.baseStreams)
                {
                    stream.Dispose();
                }
            }

            base.Dispose(disposing);

            // Cleared after base disposal, so CanRead and CanSeek stay true while the base streams
            // are being closed.
            this.isOpen = false;
        }

        /// <summary>
        /// Verifies that this instance is open.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException"></exception>
        protected virtual void VerifyOpen()
        {
            if (!this.isOpen)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }

        // Public Methods (5) 

        /// <summary>
        /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
        /// </summary>
        public override void Flush()
        {
        }

        /// <summary>
        /// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
        /// </summary>
        /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between <paramref name="offset"/> and (<paramref name="offset"/> + <paramref name="count"/> - 1) replaced by the bytes read from the current source.</param>
        /// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin storing the data read from the current stream.</param>
        /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
        /// <returns>
        /// The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.
        /// </returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            this.VerifyOpen();

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(
                    "offset",
                    "The specified offset must be greater than or equal to zero.");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(
                    "count",
                    "The specified count must be greater than or equal to zero.");
            }

            if (buffer.Length < offset + count)
            {
                throw new ArgumentException(
                    "The specified buffer is not large enough to store the requested data.",
                    "buffer");
            }

            // Works out which base stream holds the logical position, and the offset within it.
            // Example: lengths 10 and 5 at position 12 skip the first stream (12 >= 10) and land
            // at offset 2 in the second.
            var curPosition = this.Position;

            Stream curStream = null;
            foreach (var baseStream in this.baseStreams)
            {
                // A zero-length stream never satisfies this test (0 < 0 is false), so empty
                // streams are skipped without special handling.
                if (curPosition < baseStream.Length)
                {
                    curStream = baseStream;
                    break;
                }
                curPosition -= baseStream.Length;
            }

            // The position lies at or past the combined length, so this is end of stream.
            if (curStream == null)
            {
                return 0;
            }

            // The base stream may have been moved by another caller or by an earlier read, so it
            // is moved back to the computed offset before reading.
            if (curStream.Position != curPosition)
            {
                curStream.Position = curPosition;
            }

            // A single call never crosses into the next stream; callers loop until 0 is returned.
            // Example: offset 8 in a 10-byte stream with count 4 reads at most 2 bytes.
            count = (int)Math.Min(count, curStream.Length - curPosition);

            var read = curStream.Read(buffer, offset, count);
            // Advances by the bytes actually read, through the Position setter, so the open check
            // and range check still apply.
            this.Position += read;

            return read;
        }

        /// <summary>
        /// When overridden in a derived class, sets the position within the current stream.
        /// </summary>
        /// <param name="offset">A byte offset relative to the <paramref name="origin"/> parameter.</param>
        /// <param name="origin">A value of type <see cref="T:System.IO.SeekOrigin"/> indicating the reference point used to obtain the new position.</param>
        /// <returns>
        /// The new position within the current stream.
        /// </returns>
        /// <exception cref="System.ArgumentException">The specified seek origin is not recognized.;origin</exception>
        public override long Seek(long offset, SeekOrigin origin)
        {
            this.VerifyOpen();

            switch (origin)
            {
                case SeekOrigin.Begin:
                    // A negative result is rejected by the Position setter, which leaves the
                    // position unchanged.
                    this.Position = offset;
                    break;
                case SeekOrigin.Current:
                    this.Position += offset;
                    break;
                case SeekOrigin.End:
                    // The offset is usually zero or negative here. Example: Length 15 with offset
                    // -5 gives position 10.
                    this.Position = this.Length + offset;
                    break;
                default:
                    throw new ArgumentException(
                        "The specified seek origin is not recognized.",
                        "origin");
            }

            return this.Position;
        }

        /// <summary>
        /// When overridden in a derived class, sets the length of the current stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
        public override void SetLength(long value)
        {
            // This stream is read-only, so its length always follows the base streams.
            throw new NotSupportedException("The current stream does not support writing.");
        }

        /// <summary>
        /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies <paramref name="count"/> bytes from <paramref name="buffer"/> to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        /// <exception cref="System.NotSupportedException">The current stream does not support writing.</exception>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("The current stream does not support writing.");
        }

        #endregion Methods (7)
    }
}

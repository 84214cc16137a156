using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Represents a stream that concatenates a sequence of underlying streams.
    /// </summary>
    public class ConcatStream : Stream
    {
        /// <summary>
        /// Copied to an array once in the constructor, so later changes to the caller's sequence do
        /// not affect this stream.
        /// </summary>
        private Stream[] baseStreams;
        /// <summary>
        /// When true, Dispose also disposes every underlying stream.
        /// </summary>
        private bool closeBaseStreams;
        private bool isOpen;
        /// <summary>
        /// The logical position across all underlying streams. It is kept here, not taken from any
        /// base stream, because base stream positions are re-synchronized on each read.
        /// </summary>
        private long position;

        /// <summary>
        /// Gets a value indicating whether the stream supports reading.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the stream supports reading; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanRead
        {
            // Reading and seeking are available exactly while the stream is open; the constructor
            // rejects base streams that cannot read or seek.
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
        /// Gets a value that determines whether the current stream can time out.
        /// </summary>
        public override bool CanTimeout
        {
            get
            {
                return false;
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
                return false;
            }
        }

        /// <summary>
        /// Gets the length of the stream.
        /// </summary>
        public override long Length
        {
            get
            {
                VerifyOpen();
                // Computed on every call, so a base stream that grows or shrinks changes the
                // total. Example: base lengths 10 and 5 give 15.
                return baseStreams.Sum(stream => stream.Length);
            }
        }
        
        /// <summary>
        /// Gets or sets the position of the stream.
        /// </summary>
        public override long Position
        {
            get
            {
                VerifyOpen();
                return this.position;
            }
            set
            {
                VerifyOpen();
                // Positions past Length are accepted; Read then returns 0.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", "The specified position must be greater than or equal to zero.");
                }
                this.position = value;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ConcatStream"/> class.
        /// </summary>
        /// <param name="baseStreams">Any number of non-null, readable and seekable streams.</param>
        /// <param name="closeBaseStreams">
        /// <c>true</c> to close the underlying streams when this stream is disposed;
        /// <c>false</c> otherwise.
        /// </param>
        public ConcatStream(IEnumerable<Stream> baseStreams, bool closeBaseStreams = true)
        {

            if (baseStreams == null)
            {
                throw new ArgumentNullException("baseStreams");
            }
            // Both checks enumerate the sequence again, so a lazy sequence is evaluated up to
            // three times including ToArray. A null element would throw NullReferenceException in
            // these lambdas.
            if (baseStreams.Any(stream => !stream.CanRead))
            {
                throw new ArgumentException("Some of the specified underlying streams do not support reading.", "baseStreams");
            }
            if (baseStreams.Any(stream => !stream.CanSeek))
            {
                throw new ArgumentException("Some of the specified underlying streams do not support seeking.", "baseStreams");
            }
            this.baseStreams = baseStreams.ToArray();
            this.closeBaseStreams = closeBaseStreams;
            this.isOpen = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcatStream"/> class.
        /// </summary>
        /// <param name="baseStreams">Any number of non-null, readable and seekable streams.</param>
        public ConcatStream(params Stream[] baseStreams) : this((IEnumerable<Stream>)baseStreams, true) {}
        
        /// <summary>
        /// Verifies this stream is open.
        /// </summary>
        protected virtual void VerifyOpen()
        {
            if (!isOpen)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
        
        /// <summary>
        /// Releases all resources used by the underlying streams (optional) and Stream object.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release all resources;
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // A second Dispose returns early, so base streams are never disposed twice by this
            // stream.
            if (!isOpen)
            {
                return;
            }
            
            // Base streams are disposed only on an explicit dispose and only if this stream owns
            // them.
            if (disposing && closeBaseStreams)
            {
                foreach (Stream stream in baseStreams)
                {
                    stream.Dispose();
                }
            }
            base.Dispose(disposing);
            // Cleared last so that VerifyOpen keeps passing while base.Dispose runs.
            isOpen = false;
        }
        
        /// <summary>
        /// Flushes all data from all underlying streams.
        /// </summary>
        /// <remarks>
        /// Calling this method has no effect if none of the underlying streams support writing.
        /// </remarks>
        public override void Flush()
        {
            // No implementation required. Base streams don't support writing by the aggregated stream anyway.
        }
        
        /// <summary>
        /// Sets the position within the current stream.
        /// </summary>
        /// <param name="offset">A byte offset relative to the origin parameter.</param>
        /// <param name="origin">A value of type <see cref="SeekOrigin"/> indicating the reference point
        /// used to obtain the new position.</param>
        /// <returns>The new position within the current stream.</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            VerifyOpen();
            switch (origin)
            {
                case SeekOrigin.Begin:
                    this.Position = offset;
                    break;
                case SeekOrigin.Current:
                    // Goes through the Position setter, so a result below zero throws and leaves
                    // the position unchanged.
                    this.Position += offset;
                    break;
                case SeekOrigin.End:
                    // Example: Length 15 with offset -3 gives position 12.
                    this.Position = this.Length + offset;
                    break;
                default:
                    throw new ArgumentException("The specified seek origin is not recognized.", "origin");
            }
            return Position;
        }
        
        /// <summary>
        /// Not supported.
        /// </summary>
        public override void SetLength(long value)
        {
            throw new NotSupportedException("The current stream does not support writing.");
        }
        
        /// <summary>
        /// Reads a sequence of bytes from the underlying streams and copies them
        /// to the specified <paramref name="buffer" />, starting at the given <paramref name="offset" />, for <paramref name="count"/> bytes.
        /// </summary>
        /// <param name="buffer">A byte array used to store the data.</param>
        /// <param name="offset">
        /// A zero-based offset into the specified <paramref name="buffer" /> indicating the starting position of the data.
        /// </param>
        /// <param name="count">The number of bytes requested. This is the maximum number of bytes that can be returned.</param>
        /// <returns>
        /// The total number of bytes copied into <paramref name="buffer" />. The result will be less than
        /// <paramref name="count"/> if that many bytes are not available currently, or zero (0) if the end of the stream has been reached.
        /// </returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            VerifyOpen();
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", "The specified offset must be greater than or equal to zero.");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", "The specified count must be greater than or equal to zero.");
            }
            // Example: a buffer of 10 bytes with offset 4 allows a count of at most 6.
            if (buffer.Length < (offset + count))
            {
                throw new ArgumentException("buffer", "The specified buffer is not large enough to store the requested data.");
            }

            // detect base stream relevant to current position
            int basePosition = (int)Position;
            // Walks the base streams, subtracting each length, until the remaining offset falls
            // inside one. Example: lengths 10 and 5 at position 12 select the second stream at
            // offset 2. Empty streams are skipped because offset < 0 never holds.
            Stream currentStream = null;
            foreach (Stream stream in baseStreams)
            {
                if (basePosition < stream.Length)
                {
                    currentStream = stream;
                    break;
                }
                basePosition -= (int)stream.Length;
            }

            // if all base streams reached, return end of aggregated stream
            if (currentStream == null)
            {
                // Reached when the position is at or beyond the total length, or when there are no
                // base streams.
                return 0;
            }
            
            // if current base stream has wrong position, fix it
            if (currentStream.Position != basePosition)
            {
                currentStream.Position = basePosition;
            }

            // limit bytes to current base stream end
            count = Math.Min(count, (int)currentStream.Length - basePosition);

            // read bytes from current base stream
            int readBytes = currentStream.Read(buffer, offset, count);
            // The logical position advances by what was actually read, not by the requested count.
            Position += readBytes;
            return readBytes;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("The current stream does not support writing.");
        }
    }
}

/*
 * Wraps a stream so that closing or disposing the wrapper only marks the wrapper as disposed and
 * leaves the inner stream open. Until then, each member forwards to the inner stream. StreamHelper
 * uses it so that disposing its compression and encoding chain leaves the returned stream usable.
 * The inner stream's owner must still dispose it.
 */
using System;
using System.IO;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// A decorator for <see cref="Stream"/> that prevents the inner stream
    /// from being disposed directly.
    /// </summary>
    public class StreamProtector : Stream
    {
        /// <summary>
        /// Set once by Dispose and never cleared, so a disposed wrapper stays unusable.
        /// </summary>
        private bool disposed;
        private Stream innerStream;

        /// <summary>
        /// This getter does not call VerifyOpen, so the inner stream can still be reached after the
        /// wrapper is disposed.
        /// </summary>
        public virtual Stream InnerStream
        {
            get { return innerStream; }
        }
        /// <summary>
        /// This reads through the virtual InnerStream, so a subclass override is honoured. It
        /// throws ObjectDisposedException once the wrapper is disposed.
        /// </summary>
        protected virtual Stream InnerStreamVerified
        {
            get
            {
                VerifyOpen();
                return InnerStream;
            }
        }

        /// <summary>
        /// Rejecting null here means every forwarding member can assume an inner stream exists.
        /// </summary>
        public StreamProtector(Stream innerStream)
        {
            if (innerStream == null)
            {
                throw new ArgumentNullException("innerStream");
            }
            this.innerStream = innerStream;
        }

        protected virtual void VerifyOpen()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }

        #region Stream - overrides

        public override bool CanRead
        {
            // The !disposed check short-circuits, so CanRead, CanSeek and CanWrite return false
            // after disposal instead of throwing.
            get { return !disposed && InnerStreamVerified.CanRead; }
        }

        public override bool CanSeek
        {
            get { return !disposed && InnerStreamVerified.CanSeek; }
        }

        public override bool CanTimeout
        {
            // CanTimeout has no disposed check, so it throws ObjectDisposedException after
            // disposal.
            get { return InnerStreamVerified.CanTimeout; }
        }

        public override bool CanWrite
        {
            get { return !disposed && InnerStreamVerified.CanWrite; }
        }

        public override long Length
        {
            get { return InnerStreamVerified.Length; }
        }

        public override long Position
        {
            get { return InnerStreamVerified.Position; }
            set { InnerStreamVerified.Position = value; }
        }

        public override int ReadTimeout
        {
            get { return InnerStreamVerified.ReadTimeout; }
            set { InnerStreamVerified.ReadTimeout = value; }
        }

        public override int WriteTimeout
        {
            get { return InnerStreamVerified.WriteTimeout; }
            set { InnerStreamVerified.WriteTimeout = value; }
        }

        /// <summary>
        /// Close and Dispose share one path, so calling either one, or both, marks the wrapper only
        /// once.
        /// </summary>
        public override void Close()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Marks this instance as disposed without disposing the inner stream.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // A repeated dispose is a no-op. Nothing here touches innerStream, which is what keeps
            // it open.
            if (!disposed)
            {
                disposed = true;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Flush still reaches the inner stream while the wrapper is open, so buffered writers
        /// above it can push data down.
        /// </summary>
        public override void Flush()
        {
            InnerStreamVerified.Flush();
        }

        /// <summary>
        /// The IAsyncResult comes from the inner stream, so EndRead must be given that same result.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return InnerStreamVerified.BeginRead(buffer, offset, count, callback, state);
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            return InnerStreamVerified.EndRead(asyncResult);
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return InnerStreamVerified.BeginWrite(buffer, offset, count, callback, state);
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            InnerStreamVerified.EndWrite(asyncResult);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return InnerStreamVerified.Seek(offset, origin);
        }

        /// <summary>
        /// SetLength, Seek and Position act directly on the inner stream, so changes made through
        /// the wrapper remain after it is disposed.
        /// </summary>
        public override void SetLength(long value)
        {
            InnerStreamVerified.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return InnerStreamVerified.Read(buffer, offset, count);
        }

        public override int ReadByte()
        {
            return InnerStreamVerified.ReadByte();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            InnerStreamVerified.Write(buffer, offset, count);
        }

        public override void WriteByte(byte value)
        {
            InnerStreamVerified.WriteByte(value);
        }

        #endregion
    }
}

using System;
using System.IO;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Read-only stream over data that arrives in pieces: it starts with an initial buffer and, once a read
    /// goes past the data it holds, asks its owner for the next piece through the NeedData event. The total
    /// length comes from the NeedSize event (or the initial buffer's length when nobody answers).
    /// </summary>
    public class SlidingStream : Stream
    {
        private const string _cat = "SlidingStream";

        /// <summary>
        /// Fills <paramref name="buffer"/> from <paramref name="bufferOffset"/> with up to <paramref name="count"/>
        /// bytes starting at <paramref name="position"/> of the whole data; returns the number of bytes given (0 at the end).
        /// </summary>
        public delegate int NeedDataHandler(object source, byte[] buffer, long position, int bufferOffset, int count);

        /// <summary>
        /// Returns the total length of the data.
        /// </summary>
        public delegate long NeedSizeHandler(object source);

        /// <summary>Raised when a read needs data past the current window.</summary>
        public event NeedDataHandler NeedData;

        /// <summary>Raised when the length of the data is needed.</summary>
        public event NeedSizeHandler NeedSize;

        private byte[] window;
        private long windowStart;
        private int windowLength;
        private long position;
        private bool disposed;

        /// <summary>
        /// Creates the stream with the first piece of the data.
        /// </summary>
        public SlidingStream(byte[] initialBuffer)
        {
            window = initialBuffer ?? new byte[0];
            windowStart = 0;
            windowLength = window.Length;
        }

        public override bool CanRead { get { return !disposed; } }
        public override bool CanSeek { get { return !disposed; } }
        public override bool CanWrite { get { return false; } }

        public override long Length
        {
            get
            {
                NeedSizeHandler handler = NeedSize;
                if (handler != null)
                    return handler(this);
                return windowStart + windowLength;
            }
        }

        public override long Position
        {
            get { return position; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("value");
                position = value;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (disposed) throw new ObjectDisposedException(_cat);
            if (buffer == null) throw new ArgumentNullException("buffer");
            if (offset < 0 || count < 0 || offset + count > buffer.Length) throw new ArgumentOutOfRangeException("count");
            if (count == 0) return 0;

            // Served from the current window
            if (position >= windowStart && position < windowStart + windowLength)
            {
                int available = (int)(windowStart + windowLength - position);
                int n = Math.Min(available, count);
                Buffer.BlockCopy(window, (int)(position - windowStart), buffer, offset, n);
                position += n;
                return n;
            }

            NeedDataHandler handler = NeedData;
            if (handler == null)
                return 0;

            // Slide the window: fetch the next piece at the current position
            int size = Math.Max(count, window.Length > 0 ? window.Length : count);
            byte[] next = window.Length >= size ? window : new byte[size];
            int got = handler(this, next, position, 0, size);
            if (got <= 0)
                return 0;
            window = next;
            windowStart = position;
            windowLength = Math.Min(got, size);

            int m = Math.Min(windowLength, count);
            Buffer.BlockCopy(window, 0, buffer, offset, m);
            position += m;
            return m;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            long target;
            switch (origin)
            {
                case SeekOrigin.Begin: target = offset; break;
                case SeekOrigin.Current: target = position + offset; break;
                default: target = Length + offset; break;
            }
            Position = target;
            return position;
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            disposed = true;
            window = new byte[0];
            windowLength = 0;
            base.Dispose(disposing);
        }
    }
}

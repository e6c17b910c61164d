using System;
using System.Data;
using System.Diagnostics;
using System.IO;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Read-only stream over a large database value, fetched section by section through an
    /// IDataReaderProvider, so the whole value never has to be held in memory. The provider is
    /// opened on the first read and closed with the stream.
    /// </summary>
    public class DataReaderStream : Stream
    {
        private const string _cat = "DataReaderStream";

        private IDataReaderProvider provider;
        private long position;
        private bool opened;

        public DataReaderStream(IDataReaderProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");
            this.provider = provider;
        }

        public override bool CanRead { get { return provider != null; } }

        public override bool CanSeek { get { return provider != null; } }

        public override bool CanWrite { get { return false; } }

        public override long Length
        {
            get
            {
                CheckOpen();
                return provider.Length;
            }
        }

        public override long Position
        {
            get { return position; }
            set { Seek(value, SeekOrigin.Begin); }
        }

        /// <summary>
        /// Reads up to count bytes from the current position; one section is fetched per call, so
        /// a read never returns more than the bytes left in the value.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            CheckOpen();
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (offset < 0 || count < 0 || offset + count > buffer.Length)
                throw new ArgumentOutOfRangeException("count");

            long left = provider.Length - position;
            if (left <= 0 || count == 0)
                return 0;
            int size = (int)Math.Min(left, count);

            if (!opened)
            {
                provider.Open();
                opened = true;
            }

            int read = 0;
            using (IDataReader reader = provider.GetReaderData((int)position, size))
            {
                if (reader != null && reader.Read() && !reader.IsDBNull(provider.DataIndex))
                {
                    // The section starts at the reader's first byte, whatever offset it came from.
                    long got;
                    while (read < size && (got = reader.GetBytes(provider.DataIndex, read, buffer, offset + read, size - read)) > 0)
                    {
                        read += (int)got;
                    }
                }
            }

            if (read == 0)
            {
                Trace.WriteLine(String.Format("warning: no data at offset {0} of {1}", position, provider.Length), _cat);
            }
            position += read;
            return read;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            CheckOpen();
            long target;
            switch (origin)
            {
                case SeekOrigin.Current:
                    target = position + offset;
                    break;
                case SeekOrigin.End:
                    target = provider.Length + offset;
                    break;
                default:
                    target = offset;
                    break;
            }
            if (target < 0)
                throw new IOException("An attempt was made to move the position before the beginning of the stream.");
            position = target;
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

        /// <summary>
        /// Closes the provider (and with it the connection it reads from).
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && provider != null)
                {
                    provider.Close();
                }
            }
            finally
            {
                provider = null;
                base.Dispose(disposing);
            }
        }

        private void CheckOpen()
        {
            if (provider == null)
                throw new ObjectDisposedException(_cat);
        }
    }
}

using System;
using System.IO;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Read-only System.IO.Stream over an ADODB stream (for example a message's default stream
    /// from Exchange OLE DB), so the bytes can be copied with ordinary stream code. Seeking moves
    /// the ADODB stream's position. With closeSource the ADODB stream is closed with this one.
    /// </summary>
    public class ADOStream : Stream
    {
        private ADODB.Stream source;
        private readonly bool closeSource;

        public ADOStream(ADODB.Stream source, bool closeSource)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            this.source = source;
            this.closeSource = closeSource;
        }

        public override bool CanRead
        {
            get { return source != null; }
        }

        public override bool CanSeek
        {
            get { return source != null; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { return Source.Size; }
        }

        public override long Position
        {
            get { return Source.Position; }
            set { Source.Position = checked((int)value); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (offset < 0 || count < 0 || offset + count > buffer.Length)
                throw new ArgumentOutOfRangeException("count");
            if (count == 0)
                return 0;
            byte[] data = (byte[])Source.Read(count);
            Array.Copy(data, 0, buffer, offset, data.Length);
            return data.Length;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            long target;
            switch (origin)
            {
                case SeekOrigin.Begin:
                    target = offset;
                    break;
                case SeekOrigin.Current:
                    target = Position + offset;
                    break;
                default:
                    target = Length + offset;
                    break;
            }
            Position = target;
            return target;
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
            try
            {
                if (disposing && source != null && closeSource &&
                    source.State == ADODB.ObjectStateEnum.adStateOpen)
                {
                    source.Close();
                }
                source = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private ADODB.Stream Source
        {
            get
            {
                if (source == null)
                    throw new ObjectDisposedException("ADOStream");
                return source;
            }
        }
    }
}

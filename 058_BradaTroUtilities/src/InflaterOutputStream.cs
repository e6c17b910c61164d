using System;
using System.IO;
using System.IO.Compression;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Write-only stream that takes compressed bytes (gzip, zlib or raw deflate, told apart by their first bytes)
    /// and writes the inflated data to the wrapped stream. The compressed bytes are collected as they are written
    /// and inflated when the stream is disposed (Flush does not end the data).
    /// </summary>
    public class InflaterOutputStream : Stream
    {
        private const string _cat = "InflaterOutputStream";

        private readonly Stream output;
        private readonly bool leaveOpen;
        private MemoryStream compressed = new MemoryStream();
        private bool disposed;

        /// <summary>
        /// Creates the inflater writing to <paramref name="output"/>; when <paramref name="leaveOpen"/> is false
        /// the wrapped stream is closed with this one.
        /// </summary>
        public InflaterOutputStream(Stream output, bool leaveOpen)
        {
            if (output == null) throw new ArgumentNullException("output");
            this.output = output;
            this.leaveOpen = leaveOpen;
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return !disposed; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (disposed) throw new ObjectDisposedException(_cat);
            compressed.Write(buffer, offset, count);
        }

        public override void Flush()
        {
        }

        private void Inflate()
        {
            byte[] data = compressed.GetBuffer();
            int length = (int)compressed.Length;
            if (length == 0) return;

            Stream source;
            if (length >= 2 && data[0] == 0x1f && data[1] == 0x8b)
            {
                source = new GZipStream(new MemoryStream(data, 0, length), CompressionMode.Decompress);
            }
            else if (length >= 2 && (data[0] & 0x0f) == 8 && ((data[0] << 8) | data[1]) % 31 == 0)
            {
                // zlib header: skip its two bytes, the rest is deflate (the trailing checksum is ignored)
                source = new DeflateStream(new MemoryStream(data, 2, length - 2), CompressionMode.Decompress);
            }
            else
            {
                source = new DeflateStream(new MemoryStream(data, 0, length), CompressionMode.Decompress);
            }
            using (source)
            {
                byte[] buffer = new byte[81920];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    output.Write(buffer, 0, read);
            }
            output.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed && disposing)
            {
                disposed = true;
                try
                {
                    Inflate();
                }
                catch (InvalidDataException ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: inflating failed: " + ex.Message, _cat);
                }
                finally
                {
                    compressed = new MemoryStream();
                    if (!leaveOpen) output.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}

using System;
using System.IO;
using System.Text;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Write-only stream that converts text written in one code page into another code page and writes
    /// the converted bytes to the wrapped stream. Characters split across writes are kept until complete.
    /// The wrapped stream is not closed.
    /// </summary>
    public class CPStream : Stream
    {
        private const string _cat = "CPStream";

        private readonly Stream output;
        private readonly Decoder decoder;
        private readonly Encoder encoder;
        private readonly bool passThrough;
        private bool disposed;

        /// <summary>
        /// Creates the converter; code pages are encoding names ("utf-8", "iso-8859-1") or numbers ("1252").
        /// </summary>
        public CPStream(Stream output, string sourceCodePage, string destCodePage)
        {
            if (output == null) throw new ArgumentNullException("output");
            this.output = output;
            Encoding source = GetEncoding(sourceCodePage);
            Encoding dest = GetEncoding(destCodePage);
            passThrough = source.CodePage == dest.CodePage;
            decoder = source.GetDecoder();
            encoder = dest.GetEncoder();
            System.Diagnostics.Trace.WriteLine("Converting from " + source.WebName + " to " + dest.WebName, _cat);
        }

        private static Encoding GetEncoding(string codePage)
        {
            if (string.IsNullOrEmpty(codePage))
                return Encoding.Default;
            int number;
            if (int.TryParse(codePage, out number))
                return Encoding.GetEncoding(number);
            return Encoding.GetEncoding(codePage);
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
            if (passThrough)
            {
                output.Write(buffer, offset, count);
                return;
            }
            Convert(buffer, offset, count, false);
        }

        private void Convert(byte[] buffer, int offset, int count, bool flush)
        {
            char[] chars = new char[decoder.GetCharCount(buffer, offset, count, flush)];
            int charCount = decoder.GetChars(buffer, offset, count, chars, 0, flush);
            byte[] bytes = new byte[encoder.GetByteCount(chars, 0, charCount, flush)];
            int byteCount = encoder.GetBytes(chars, 0, charCount, bytes, 0, flush);
            if (byteCount > 0)
                output.Write(bytes, 0, byteCount);
        }

        public override void Flush()
        {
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
                if (!passThrough)
                    Convert(new byte[0], 0, 0, true);
                output.Flush();
            }
            disposed = true;
            base.Dispose(disposing);
        }
    }
}

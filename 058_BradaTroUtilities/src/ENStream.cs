using System;
using System.IO;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Stream wrapper that encodes what is written and decodes what is read when encode is true,
    /// and passes bytes through unchanged when it is false. The coding is symmetric: each byte is
    /// combined with a key byte chosen by its position in the stream, so running encoded data
    /// through it again gives back the original, and any part of a seekable stream can be read
    /// on its own. Nothing is buffered; closing it closes the wrapped stream.
    /// </summary>
    public class ENStream : Stream
    {
        private const string _cat = "ENStream";
        private static readonly byte[] key = CreateKey();

        private Stream stream;
        private readonly bool encode;
        /// <summary>
        /// Position counted here for streams that cannot seek.
        /// </summary>
        private long position;

        public ENStream(Stream stream, bool encode)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            this.stream = stream;
            this.encode = encode;
            if (stream.CanSeek)
                position = stream.Position;
        }

        /// <summary>
        /// The file name of the wrapped FileStream, or an empty string for any other stream.
        /// </summary>
        public string Name
        {
            get
            {
                FileStream fs = stream as FileStream;
                return fs != null ? fs.Name : String.Empty;
            }
        }

        public override bool CanRead { get { return stream.CanRead; } }
        public override bool CanSeek { get { return stream.CanSeek; } }
        public override bool CanWrite { get { return stream.CanWrite; } }
        public override long Length { get { return stream.Length; } }

        public override long Position
        {
            get { return stream.CanSeek ? stream.Position : position; }
            set
            {
                stream.Position = value;
                position = value;
            }
        }

        public override void Flush()
        {
            stream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            position = stream.Seek(offset, origin);
            return position;
        }

        public override void SetLength(long value)
        {
            stream.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            long start = Position;
            int read = stream.Read(buffer, offset, count);
            if (read > 0)
            {
                if (encode)
                    Code(buffer, offset, read, start);
                position = start + read;
            }
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (count <= 0)
                return;
            long start = Position;
            if (encode)
            {
                byte[] coded = new byte[count];
                Buffer.BlockCopy(buffer, offset, coded, 0, count);
                Code(coded, 0, count, start);
                stream.Write(coded, 0, count);
            }
            else
            {
                stream.Write(buffer, offset, count);
            }
            position = start + count;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && stream != null)
                {
                    // The wrapped stream may already be closed by the caller; closing twice is
                    // harmless.
                    stream.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private static void Code(byte[] buffer, int offset, int count, long start)
        {
            for (int i = 0; i < count; i++)
            {
                buffer[offset + i] ^= key[(start + i) & 0xFF];
            }
        }

        /// <summary>
        /// 256 key bytes from a fixed linear congruential sequence.
        /// </summary>
        private static byte[] CreateKey()
        {
            byte[] k = new byte[256];
            uint seed = 0x4C414E44;
            for (int i = 0; i < k.Length; i++)
            {
                seed = seed * 1103515245 + 12345;
                k[i] = (byte)(seed >> 16);
            }
            return k;
        }
    }
}

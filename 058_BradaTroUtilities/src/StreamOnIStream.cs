using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Managed stream over a COM IStream. Unless told to keep it, closing this stream releases
    /// the IStream (its COM reference, or Dispose for a managed one).
    /// </summary>
    public class StreamOnIStream : Stream
    {
        private IStream source;
        private readonly bool keepSource;
        /// <summary>
        /// One unmanaged cell for the counts and positions IStream reports through pointers.
        /// </summary>
        private IntPtr cell;

        public StreamOnIStream(IStream source) : this(source, false)
        {
        }

        /// <param name="source">The COM stream read from and written to.</param>
        /// <param name="keepSource">True leaves the IStream alive when this stream is closed.</param>
        public StreamOnIStream(IStream source, bool keepSource)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            this.source = source;
            this.keepSource = keepSource;
            cell = Marshal.AllocHGlobal(8);
        }

        private IStream Source
        {
            get
            {
                if (source == null)
                    throw new ObjectDisposedException("StreamOnIStream");
                return source;
            }
        }

        public override bool CanRead { get { return source != null; } }
        public override bool CanSeek { get { return source != null; } }
        public override bool CanWrite { get { return source != null; } }

        public override long Length
        {
            get
            {
                STATSTG stat;
                // 1 = STATFLAG_NONAME: no name string to free.
                Source.Stat(out stat, 1);
                return stat.cbSize;
            }
        }

        public override long Position
        {
            get { return Seek(0, SeekOrigin.Current); }
            set { Seek(value, SeekOrigin.Begin); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0)
                return 0;
            byte[] chunk = offset == 0 ? buffer : new byte[count];
            Marshal.WriteInt32(cell, 0);
            Source.Read(chunk, count, cell);
            int read = Marshal.ReadInt32(cell);
            if (offset != 0)
                Buffer.BlockCopy(chunk, 0, buffer, offset, read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] chunk = buffer;
            if (offset != 0)
            {
                chunk = new byte[count];
                Buffer.BlockCopy(buffer, offset, chunk, 0, count);
            }
            Source.Write(chunk, count, IntPtr.Zero);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            Marshal.WriteInt64(cell, 0);
            // SeekOrigin and STREAM_SEEK_SET/CUR/END have the same values 0, 1, 2.
            Source.Seek(offset, (int)origin, cell);
            return Marshal.ReadInt64(cell);
        }

        public override void SetLength(long value)
        {
            Source.SetSize(value);
        }

        public override void Flush()
        {
            if (source != null)
                source.Commit(0);
        }

        protected override void Dispose(bool disposing)
        {
            if (source != null && !keepSource)
            {
                if (Marshal.IsComObject(source))
                    Marshal.ReleaseComObject(source);
                else if (source is IDisposable)
                    ((IDisposable)source).Dispose();
            }
            source = null;
            if (cell != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(cell);
                cell = IntPtr.Zero;
            }
            base.Dispose(disposing);
        }
    }
}

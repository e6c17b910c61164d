using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace BradaTro.Utilities
{
    /// <summary>
    /// COM IStream over a managed stream, for handing .NET streams to COM components. Disposing
    /// it does not close the wrapped stream, which stays the caller's.
    /// </summary>
    public class ManagedIStream : IStream, IDisposable
    {
        private const int STG_E_INVALIDFUNCTION = unchecked((int)0x80030001);
        private Stream stream;

        public ManagedIStream(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            this.stream = stream;
        }

        private Stream Stream
        {
            get
            {
                if (stream == null)
                    throw new ObjectDisposedException("ManagedIStream");
                return stream;
            }
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            // Stream.Read may return fewer bytes than asked before the end; IStream callers treat
            // a short read as the end, so the buffer is filled as far as the stream allows.
            int count = Math.Min(cb, pv.Length);
            int total = 0;
            while (total < count)
            {
                int n = Stream.Read(pv, total, count - total);
                if (n == 0)
                    break;
                total += n;
            }
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, total);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            Stream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            long pos = Stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
                Marshal.WriteInt64(plibNewPosition, pos);
        }

        public void SetSize(long libNewSize)
        {
            Stream.SetLength(libNewSize);
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            byte[] buffer = new byte[(int)Math.Min(cb, 65536)];
            long total = 0;
            while (total < cb)
            {
                int n = Stream.Read(buffer, 0, (int)Math.Min(buffer.Length, cb - total));
                if (n == 0)
                    break;
                pstm.Write(buffer, n, IntPtr.Zero);
                total += n;
            }
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt64(pcbRead, total);
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt64(pcbWritten, total);
        }

        public void Commit(int grfCommitFlags)
        {
            Stream.Flush();
        }

        public void Revert()
        {
            throw new COMException("Revert is not supported", STG_E_INVALIDFUNCTION);
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new COMException("Locking is not supported", STG_E_INVALIDFUNCTION);
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new COMException("Locking is not supported", STG_E_INVALIDFUNCTION);
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new STATSTG();
            pstatstg.type = 2; // STGTY_STREAM
            pstatstg.cbSize = Stream.CanSeek ? Stream.Length : 0;
            pstatstg.grfMode = Stream.CanWrite ? (Stream.CanRead ? 2 : 1) : 0; // STGM_READWRITE / STGM_WRITE / STGM_READ
        }

        public void Clone(out IStream ppstm)
        {
            throw new COMException("Clone is not supported", STG_E_INVALIDFUNCTION);
        }

        public void Dispose()
        {
            stream = null;
        }
    }
}

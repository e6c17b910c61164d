// Stand-in for mimecom.dll (LANDETRO.MimeCOM), the maker's native MIME library, which can't be had here (no
// binary, Windows-only COM). Its interfaces are implemented for real by handing on to MimeKit.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace LANDETRO.MimeCOM
{
	/// <summary>
	/// The COM stream handed out by <see cref="IMimeEntity.GetData"/>: an IStream over the
	/// entity's bytes held in memory.
	/// </summary>
	internal class ComStream : IStream, IDisposable
	{
		private const int STG_E_INVALIDFUNCTION = unchecked((int)0x80030001);
		private MemoryStream data;

		public ComStream(byte[] bytes)
		{
			data = new MemoryStream(bytes, false);
		}

		private MemoryStream Data
		{
			get
			{
				if (data == null)
				{
					throw new ObjectDisposedException("ComStream");
				}
				return data;
			}
		}

		public void Read(byte[] pv, int cb, IntPtr pcbRead)
		{
			int read = Data.Read(pv, 0, Math.Min(cb, pv.Length));
			if (pcbRead != IntPtr.Zero)
			{
				Marshal.WriteInt32(pcbRead, read);
			}
		}

		public void Write(byte[] pv, int cb, IntPtr pcbWritten)
		{
			throw new COMException("The stream is read-only", STG_E_INVALIDFUNCTION);
		}

		public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
		{
			long pos = Data.Seek(dlibMove, (SeekOrigin)dwOrigin);
			if (plibNewPosition != IntPtr.Zero)
			{
				Marshal.WriteInt64(plibNewPosition, pos);
			}
		}

		public void SetSize(long libNewSize)
		{
			throw new COMException("The stream is read-only", STG_E_INVALIDFUNCTION);
		}

		public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
		{
			byte[] buffer = new byte[(int)Math.Min(cb, 65536)];
			long total = 0;
			while (total < cb)
			{
				int n = Data.Read(buffer, 0, (int)Math.Min(buffer.Length, cb - total));
				if (n == 0)
				{
					break;
				}
				pstm.Write(buffer, n, IntPtr.Zero);
				total += n;
			}
			if (pcbRead != IntPtr.Zero)
			{
				Marshal.WriteInt64(pcbRead, total);
			}
			if (pcbWritten != IntPtr.Zero)
			{
				Marshal.WriteInt64(pcbWritten, total);
			}
		}

		public void Commit(int grfCommitFlags)
		{
		}

		public void Revert()
		{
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
			pstatstg.cbSize = Data.Length;
		}

		public void Clone(out IStream ppstm)
		{
			ComStream clone = new ComStream(Data.ToArray());
			clone.data.Position = Data.Position;
			ppstm = clone;
		}

		public void Dispose()
		{
			data = null;
		}
	}
}

// Stand-in for mimecom.dll (LANDETRO.MimeCOM), the maker's native MIME library, which can't be had here (no
// binary, Windows-only COM). Its interfaces are implemented for real by handing on to MimeKit.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace LANDETRO.MimeCOM
{
	/// <summary>
	/// Managed counterpart of the library's exported functions InitW, CreateMimeMessage and
	/// Uninit. A context is a GCHandle to the library state (the temp folder).
	/// </summary>
	public static class MimeEngine
	{
		private class Context
		{
			public string TempPath;
		}

		/// <summary>
		/// Creates a library context using tempPath as temporary folder (created when missing).
		/// </summary>
		public static void InitW(string tempPath, out IntPtr context)
		{
			Context ctx = new Context();
			ctx.TempPath = tempPath;
			if (!string.IsNullOrEmpty(tempPath) && !Directory.Exists(tempPath))
			{
				Directory.CreateDirectory(tempPath);
			}
			context = GCHandle.ToIntPtr(GCHandle.Alloc(ctx));
		}

		/// <summary>
		/// Creates an empty message; IntPtr.Zero (no InitW) is accepted.
		/// </summary>
		public static IMimeMessage CreateMimeMessage(IntPtr context)
		{
			if (context != IntPtr.Zero && !(GCHandle.FromIntPtr(context).Target is Context))
			{
				throw new ArgumentException("Not a MIME library context", "context");
			}
			return new MimeMessageObject();
		}

		/// <summary>
		/// Releases a context made by InitW.
		/// </summary>
		public static void Uninit(IntPtr context)
		{
			if (context != IntPtr.Zero)
			{
				GCHandle.FromIntPtr(context).Free();
			}
		}

		/// <summary>
		/// Releases an object handed out by the library: a COM object's reference is released,
		/// a managed one is disposed. Releasing twice is harmless.
		/// </summary>
		public static void Release(object o)
		{
			if (o == null)
			{
				return;
			}
			if (Marshal.IsComObject(o))
			{
				Marshal.ReleaseComObject(o);
			}
			else if (o is IDisposable)
			{
				((IDisposable)o).Dispose();
			}
		}
	}
}

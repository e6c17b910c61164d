using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace LANDETRO.MimeCOM
{
	/// <summary>
	/// Hands each call to the stand-in of the native mimecom.dll over MimeKit (stubs/MimeCOM); the
	/// native 32-bit and 64-bit entry points are declared but not called.
	/// </summary>
	public class MimeLibrary
	{
		/// <summary>
		/// With PreserveSig false, a failing HRESULT from the native call is thrown as an exception
		/// instead of being returned.
		/// </summary>
		[DllImport("mimecom.dll", EntryPoint = "CreateMimeMessage", SetLastError = false,
			ExactSpelling = false,
			CallingConvention = CallingConvention.StdCall, PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		private static extern IMimeMessage CreateMimeMessage32(IntPtr context);

		[DllImport("mimecom.dll", CallingConvention = CallingConvention.StdCall,
			CharSet = CharSet.Unicode, EntryPoint = "InitW")]
		private static extern void InitW32(String TempPath, out IntPtr context);

		[DllImport("mimecom.dll", CallingConvention = CallingConvention.StdCall,
			EntryPoint = "Uninit")]
		private static extern void Uninit32(IntPtr context);


		[DllImport("mimecom_x64.dll", EntryPoint = "CreateMimeMessage", SetLastError = false,
			ExactSpelling = false,
			CallingConvention = CallingConvention.StdCall, PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		private static extern IMimeMessage CreateMimeMessage64(IntPtr context);

		[DllImport("mimecom_x64.dll", CallingConvention = CallingConvention.StdCall,
			CharSet = CharSet.Unicode, EntryPoint = "InitW")]
		private static extern void InitW64(String TempPath, out IntPtr context);

		[DllImport("mimecom_x64.dll", CallingConvention = CallingConvention.StdCall,
			EntryPoint = "Uninit")]
		private static extern void Uninit64(IntPtr context);

		/// <summary>
		/// Pass a context obtained from InitW.
		/// </summary>
		public static IMimeMessage CreateMimeMessage(IntPtr context)
		{
			// The native mimecom.dll can't be had: its stand-in over MimeKit (stubs/MimeCOM) answers.
			return MimeEngine.CreateMimeMessage(context);
		}

		/// <summary>
		/// The out context must later be released through Uninit.
		/// </summary>
		public static void InitW(String TempPath, out IntPtr context)
		{
			MimeEngine.InitW(TempPath, out context);
		}

		public static void Uninit(IntPtr context)
		{
			MimeEngine.Uninit(context);
		}

		/// <summary>
		/// Releases a message or stream handed out by the library (Marshal.ReleaseComObject
		/// throws for the stand-in's managed objects).
		/// </summary>
		public static void Release(object o)
		{
			MimeEngine.Release(o);
		}
	}
}

/*
 * Exposes three entry points of a native MIME library and routes each call at run time to the
 * 32-bit or the 64-bit build of the DLL, chosen by the process's pointer size. InitW yields the
 * context handle that CreateMimeMessage and Uninit take as input.
 */
using System;
using System.Runtime.InteropServices; 

namespace LANDETRO.MimeCOM
{
   public class Library
   {
      /// <summary>
      /// PreserveSig=false makes the runtime throw an exception for a failing HRESULT and return
      /// the interface from the native call's final out parameter.
      /// </summary>
      [DllImport("mimecom.dll", EntryPoint="CreateMimeMessage", CallingConvention=CallingConvention.StdCall, PreserveSig=false)]
      [return: MarshalAs(UnmanagedType.Interface)]
      private static extern IMimeMessage CreateMimeMessage32(IntPtr context);
      [DllImport("mimecom.dll", EntryPoint="InitW", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
      private static extern void InitW32(string TempPath, out IntPtr context);
      [DllImport("mimecom.dll", EntryPoint="Uninit", CallingConvention=CallingConvention.StdCall)]
      private static extern void Uninit32(IntPtr context);
      [DllImport("mimecom_x64.dll", EntryPoint="CreateMimeMessage", CallingConvention=CallingConvention.StdCall, PreserveSig=false)]
      [return: MarshalAs(UnmanagedType.Interface)]
      private static extern IMimeMessage CreateMimeMessage64(IntPtr context);
      [DllImport("mimecom_x64.dll", EntryPoint="InitW", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
      private static extern void InitW64(string TempPath, out IntPtr context);
      [DllImport("mimecom_x64.dll", EntryPoint="Uninit", CallingConvention=CallingConvention.StdCall)]
      private static extern void Uninit64(IntPtr context);
      public static IMimeMessage CreateMimeMessage(IntPtr context)
      {
      // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, and a process can load only a
      // DLL of its own bitness, so any size other than 4 goes to the x64 export.
      if (IntPtr.Size == 4){
      return Library.CreateMimeMessage32(context);
      }
      return Library.CreateMimeMessage64(context);
      }
      public static void InitW(string TempPath, out IntPtr context)
      {
      if (IntPtr.Size == 4){
      Library.InitW32(TempPath, out context);
      return;
      }
      Library.InitW64(TempPath, out context);
      }
      public static void Uninit(IntPtr context)
      {
      if (IntPtr.Size == 4){
      Library.Uninit32(context);
      return;
      }
      Library.Uninit64(context);
      }

   }
}

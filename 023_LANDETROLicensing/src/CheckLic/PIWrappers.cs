/*
 * Declares P/Invoke signatures for the native checklic library, each entry returning an Int32
 * status code. LICCHECKInit2 hands back an opaque handle through an out IntPtr. Every other entry
 * takes that handle as its first argument, so Init2 must succeed before any query, and
 * LICCHECKUnInit releases the handle afterwards. Yes/no answers come back as Int32 out values, and
 * day counts come back as UInt32.
 */
using System;
using System.Runtime.InteropServices;

namespace LANDETRO.Licensing.CheckLic
{
	/// <summary>
	/// Exposes unmanaged entry points of checklic.dll
	/// </summary>
	class PIWrappers
	{
		/// <summary>
		/// Status code for success; CheckLicense treats any other value returned by the entries
		/// below as failure.
		/// </summary>
		internal const Int32 S_OK = 0;

		/// <summary>
		/// CharSet.Ansi marshals szSerKey and szBaseDir as null-terminated ANSI strings. The native
		/// side writes pHandle, and that value must be kept for all later calls.
		/// </summary>
		[DllImport("checklic.dll",  EntryPoint="LICCHECKInit2", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKInit2(out IntPtr pHandle, UInt32 nProdID, String szSerKey, String szBaseDir);

        [DllImport("checklic.dll",  EntryPoint="LICCHECKUnInit", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKUnInit(IntPtr pHandle);

        [DllImport("checklic.dll", EntryPoint = "LICCHECKIsEvalExpired", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKIsEvalExpired(IntPtr pHandle, out Int32 bExpired);

        [DllImport("checklic.dll",  EntryPoint="LICCHECKIsFreeVersionExpired", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKIsFreeVersionExpired(IntPtr pHandle, out Int32 bExpired);

		[DllImport("checklic.dll",  EntryPoint="LICCHECKIsGracePeriodExpired", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKIsGracePeriodExpired(IntPtr pHandle, out Int32 bExpired);

		[DllImport("checklic.dll",  EntryPoint="LICCHECKIsAboveUserLimit", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKIsAboveUserLimit(IntPtr pHandle, out Int32 bLimitReached);

		[DllImport("checklic.dll",  EntryPoint="LICCHECKIsLicKeyValid", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKIsLicKeyValid(IntPtr pHandle, out Int32 bValid);
             
		[DllImport("checklic.dll",  EntryPoint="LICCHECKGetNumLicUsers", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKGetNumLicUsers(IntPtr pHandle, out Int32 nUsers);

  		/// <summary>
  		/// dwParam2 is passed by reference, so the native side can read it and also write a value
  		/// back into the caller's variable.
  		/// </summary>
  		[DllImport("checklic.dll",  EntryPoint="LICCHECKSetParams", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKSetParams(IntPtr pHandle, UInt32 dwParam1, ref UInt32 dwParam2);

		/// <summary>
		/// pDummy2 is passed through as a raw pointer with no marshalling applied.
		/// </summary>
		[DllImport("checklic.dll",  EntryPoint="LICCHECKPublish", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKPublish(IntPtr pHandle, UInt32 dwProductType, UInt32 dwProductID, ref UInt32 pDummy, IntPtr pDummy2);

		[DllImport("checklic.dll",  EntryPoint="LICCHECKSendEvalNotification", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKSendEvalNotification(IntPtr pHandle, out Int32 bSend);

		[DllImport("checklic.dll",  EntryPoint="LICCHECKSendEvalExpiredNotification", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKSendEvalExpiredNotification(IntPtr pHandle, out Int32 bSend);

		[DllImport("checklic.dll",  EntryPoint="LICCHECKGetGracePeriodDays", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKGetGracePeriodDays(IntPtr pHandle, out Int32 lGpd);
	
		/// <summary>
		/// These three entries return a flag and an unsigned day count in one call, and the wrapper
		/// class casts the count to int.
		/// </summary>
		[DllImport("checklic.dll",  EntryPoint="LICCHECKEvalExpiredNotification", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKEvalExpiredNotification(IntPtr pHandle, out Int32 bEval, out UInt32 dwDaysLeft);

		[DllImport("checklic.dll",  EntryPoint="LICCHECKEvalGPExpiredNotification", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKEvalGPExpiredNotification(IntPtr pHandle, out Int32 bEval, out UInt32 dwDaysLeft);
	
        [DllImport("checklic.dll",  EntryPoint="LICCHECKAboveUserLimitGPNotification", CharSet = CharSet.Ansi)]
		internal static extern Int32 LICCHECKAboveUserLimitGPNotification(IntPtr pHandle, out Int32 bAboveUL, out UInt32 dwDaysLeft);
	}
}

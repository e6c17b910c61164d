using System;
using System.Runtime.InteropServices;

namespace BradaTro.UMPolling.Core
{
	/// <summary>
	/// Win32 calls MonitorPolling needs to start a poller under the mailbox-sync account:
	/// LogonUser, token duplication, user profiles, process creation and the wait on the poller
	/// and the stop event. Windows only (advapi32/kernel32/userenv).
	/// </summary>
	internal static class ProcessUtility
	{
		public const int STARTF_USESHOWWINDOW = 0x00000001;
		public const short SW_HIDE = 0;
		public const uint GENERIC_ALL_ACCESS = 0x10000000;
		public const int TokenPrimary = 1;

		[StructLayout(LayoutKind.Sequential)]
		public struct SECURITY_ATTRIBUTES
		{
			public int Length;
			public IntPtr lpSecurityDescriptor;
			public bool bInheritHandle;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct STARTUPINFO
		{
			public int cb;
			public string lpReserved;
			public string lpDesktop;
			public string lpTitle;
			public int dwX;
			public int dwY;
			public int dwXSize;
			public int dwYSize;
			public int dwXCountChars;
			public int dwYCountChars;
			public int dwFillAttribute;
			public int dwFlags;
			public short wShowWindow;
			public short cbReserved2;
			public IntPtr lpReserved2;
			public IntPtr hStdInput;
			public IntPtr hStdOutput;
			public IntPtr hStdError;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct PROCESS_INFORMATION
		{
			public IntPtr hProcess;
			public IntPtr hThread;
			public int dwProcessId;
			public int dwThreadId;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct PROFILEINFO
		{
			public int dwSize;
			public int dwFlags;
			public string lpUserName;
			public string lpProfilePath;
			public string lpDefaultPath;
			public string lpServerName;
			public string lpPolicyPath;
			public IntPtr hProfile;
		}

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
			int dwLogonType, int dwLogonProvider, out int phToken);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr handle);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool DuplicateTokenEx(IntPtr hExistingToken, uint dwDesiredAccess, ref SECURITY_ATTRIBUTES lpThreadAttributes,
			int ImpersonationLevel, int dwTokenType, ref IntPtr phNewToken);

		[DllImport("userenv.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool LoadUserProfile(IntPtr hToken, ref PROFILEINFO lpProfileInfo);

		[DllImport("userenv.dll", SetLastError = true)]
		public static extern bool UnloadUserProfile(IntPtr hToken, IntPtr hProfile);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine,
			ref SECURITY_ATTRIBUTES lpProcessAttributes, ref SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandles,
			int dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo,
			ref PROCESS_INFORMATION lpProcessInformation);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool CreateProcessWithLogonW(string lpUsername, string lpDomain, string lpPassword, int dwLogonFlags,
			string lpApplicationName, string lpCommandLine, int dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory,
			ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool CreateProcess(string lpApplicationName, string lpCommandLine,
			ref SECURITY_ATTRIBUTES lpProcessAttributes, ref SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandles,
			int dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo,
			ref PROCESS_INFORMATION lpProcessInformation);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern uint WaitForMultipleObjects(uint nCount, IntPtr[] lpHandles, bool bWaitAll, uint dwMilliseconds);
	}
}

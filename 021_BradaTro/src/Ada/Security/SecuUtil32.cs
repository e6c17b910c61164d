/*
 * P/Invoke declarations for the Win32 logon and token calls that NetworkSecurity uses; they can
 * load only on Windows.
 */
using System;
using System.Runtime.InteropServices;

namespace BradaTro.Ada.Security;

internal class SecuUtil32
{
    /// <summary>
    /// SetLastError lets callers read the failure code through Marshal after a false return;
    /// without a CharSet, the strings are marshalled as ANSI.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError=true)]
    public static extern bool LogonUser(String lpszUsername,
                                        String lpszDomain,
                                        String lpszPassword,
                                        int dwLogonType,
                                        int dwLogonProvider,
                                        ref IntPtr TokenHandle);

    [DllImport("kernel32.dll" , CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public static extern bool CloseHandle(IntPtr handle);

    [DllImport("advapi32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
    public static extern bool DuplicateToken(IntPtr ExistingTokenHandle,
                                                int SECURITY_IMPERSONATION_LEVEL,
                                                ref IntPtr DuplicateTokenHandle);
}

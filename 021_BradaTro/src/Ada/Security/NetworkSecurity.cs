/*
 * Logs a user on with a password through the Win32 LogonUser call, duplicates the resulting token
 * as an impersonation token and starts impersonating it on the calling thread.
 * AdaFormsIdentity.ImpersonateUser is the caller here; the returned context stays active until
 * that caller undoes it.
 */
using System;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

namespace BradaTro.Ada.Security;

internal class NetworkSecurity
{
    public static WindowsImpersonationContext ImpersonateUser(string strDomain,
                                                              string strLogin,
                                                              string strPwd,
                                                              LogonType logonType,
                                                              LogonProvider logonProvider)
    {
        // advapi32 LogonUser exists only on Windows: elsewhere nothing is impersonated and the
        // caller goes on as the current user (callers treat a null context as "not impersonated").
        if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
        {
            System.Diagnostics.Trace.WriteLine("Impersonation not available on this platform: " + strLogin, "AdaClient");
            return null;
        }

        IntPtr logon_token_handle = new System.IntPtr(0);
        IntPtr dup_token_handle = new System.IntPtr(0);

        logon_token_handle = IntPtr.Zero;
        dup_token_handle = IntPtr.Zero;

        var logonRes = SecuUtil32.LogonUser(strLogin,
            (!String.IsNullOrEmpty(strDomain)) ? strDomain : null,
            strPwd,
            (int)logonType,
            (int)logonProvider,
            ref logon_token_handle);

        // Failure becomes a .NET exception built from the last Win32 error, which LogonUser
        // records because its import sets SetLastError.
        if (!logonRes)
            throw Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());

        // Both SafeFileHandle wrappers own their handles, so the logon token and its duplicate are
        // closed when the using blocks end, whether the method returns or throws.
        using (var safeTokenHandle = new SafeFileHandle(logon_token_handle, true))
        {
            // The level argument 2 is SecurityImpersonation, the level a token needs before the
            // thread can impersonate it.
            var securityImpersonation = SecuUtil32.DuplicateToken(logon_token_handle,
                 2,
                 ref dup_token_handle);

            if (!securityImpersonation)
                throw Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());

            using (var safeHandleToCheck = new SafeFileHandle(dup_token_handle, true))
            {
                using (var newId = new WindowsIdentity(dup_token_handle))
                {
                    WindowsImpersonationContext impersonationContext = newId.Impersonate();
                    return impersonationContext;
                }
            }
        }
    }
}

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DeploymentManager
{
    /// <summary>
    /// Service configuration through the Windows service control manager (advapi32), which the
    /// ServiceController class does not expose.
    /// </summary>
    internal static class Interop
    {
        private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;
        private const uint SERVICE_AUTO_START = 0x00000002;
        private const uint SERVICE_DISABLED = 0x00000004;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ChangeServiceConfig(SafeHandle hService, uint dwServiceType, uint dwStartType,
            uint dwErrorControl, string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId,
            string lpDependencies, string lpServiceStartName, string lpPassword, string lpDisplayName);

        /// <summary>
        /// Sets the account the service logs on as and its start mode (automatic or disabled).
        /// A predefined account (".\LocalSystem") takes no password. Throws Win32Exception on failure.
        /// </summary>
        public static void ConfigureService(SafeHandle service, string accountName, string password, bool enabled)
        {
            if (string.IsNullOrEmpty(password))
                password = null;
            if (!ChangeServiceConfig(service, SERVICE_NO_CHANGE, enabled ? SERVICE_AUTO_START : SERVICE_DISABLED,
                SERVICE_NO_CHANGE, null, null, IntPtr.Zero, null, accountName, password, null))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}

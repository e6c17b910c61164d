/*
 * Wraps a native user and time counting library in a disposable class whose constructor gets an
 * opaque handle from the library and whose other members each pass that handle to one native call.
 * Each wrapper checks the call's integer result and turns any nonzero value into an
 * ApplicationException carrying the code, so callers never see raw return codes. Dispose releases
 * the handle and clears the field, so an instance must be constructed successfully before use and
 * should be disposed when done.
 */
using System;
using System.Runtime.InteropServices;
namespace LANDETRO.Licensing
{
    public class UserCount : IDisposable
    {
        #region Private Data
        /// <summary>
        /// Opaque native handle; zero means not yet initialized or already released.
        /// </summary>
        private IntPtr pHandle =  IntPtr.Zero;

        #endregion

        #region Construct / Destruct

        /// <summary>
        /// A nonzero code from initialization aborts construction; for example, code 5 yields the
        /// message "Licensing failed: 5".
        /// </summary>
        public UserCount(uint nProdID, string szBaseDir)
        {
            // The native call writes the handle straight into the field through the out argument,
            // while nProdID and szBaseDir are passed through unchanged.
            int retValue = LANDETRO.Licensing.UserCnt.PIWrappers.USERTIMEInitEx(out pHandle, nProdID,szBaseDir);
            if(retValue != 0)
            {
                throw new ApplicationException("Licensing failed: " + retValue);	
            }
        }
        /// <summary>
        /// Clearing the field after release makes a second Dispose call a no-op. The release call's
        /// return code is not checked, so Dispose does not throw on a failed release.
        /// </summary>
        public void Dispose()
        {
            if(pHandle != IntPtr.Zero) // check for not yet initialized USERTIME
            {
                LANDETRO.Licensing.UserCnt.PIWrappers.USERTIMEUnInit(pHandle);
                pHandle = IntPtr.Zero;
            }
        }

        #endregion

        // Public methods
        public void SetParams(uint dwParam1, ref uint dwParam2)
        {
            // Because dwParam2 is passed by reference, the native call can overwrite the caller's
            // variable.
            int retValue = LANDETRO.Licensing.UserCnt.PIWrappers.USERTIMESetParams(pHandle, dwParam1,ref dwParam2);
            if(retValue != 0)
            {
                throw new ApplicationException("Licensing failed: " + retValue);
            }
        }
        public void StartTimeCounting()
        {
            int retValue = LANDETRO.Licensing.UserCnt.PIWrappers.USERTIMEStartTimeCounting(pHandle);
            if(retValue != 0)
            {
                throw new ApplicationException("Licensing failed: " + retValue);
            }
        }
        public void StopTimeCounting()
        {
            int retValue = LANDETRO.Licensing.UserCnt.PIWrappers.USERTIMEStopTimeCounting(pHandle);
            if(retValue != 0)
            {
                throw new ApplicationException("Licensing failed: " + retValue);
            }
        }

        /// <summary>
        /// The count mode is forwarded unchanged, and the library decides what each value means.
        /// </summary>
        public void StartUserCounting(uint dwCountMode)
        {
            int retValue = LANDETRO.Licensing.UserCnt.PIWrappers.USERTIMEStartUserCounting(pHandle, dwCountMode);
            if(retValue != 0)
            {
                throw new ApplicationException("Licensing failed: " + retValue);
            }
        }
        public void StopUserCounting()
        {
            int retValue = LANDETRO.Licensing.UserCnt.PIWrappers.USERTIMEStopUserCounting(pHandle);
            if(retValue != 0)
            {
                throw new ApplicationException("Licensing failed: " + retValue);
            }
        }

        /// <summary>
        /// Each read makes a fresh native call, so a failure shows up as an exception from the
        /// getter rather than as a sentinel value.
        /// </summary>
        public int LastCountedTime
        {
            get
            {
                int nDays;
                int retValue = LANDETRO.Licensing.UserCnt.PIWrappers.USERTIMEGetLastCountedTime(pHandle, out nDays);
                if(retValue != 0)
                {
                    throw new ApplicationException("Licensing failed: " + retValue);
                }
                return nDays;
            }
        }
        /// <summary>
        /// Follows the same pattern as LastCountedTime and returns the value the native call writes
        /// into nUsers.
        /// </summary>
        public int LastCountedUsers
        {
            get
            {
                int nUsers;
                int retValue = LANDETRO.Licensing.UserCnt.PIWrappers.USERTIMEGetLastCountedUsers(pHandle, out nUsers);
                if(retValue != 0)
                {
                    throw new ApplicationException("Licensing failed: " + retValue);
                }
                return nUsers;
            }
        }
        /// <summary>
        /// Returns nothing: the native call either succeeds silently or its nonzero code is thrown.
        /// </summary>
        public void CountUsers()
        {
            int retValue = LANDETRO.Licensing.UserCnt.PIWrappers.USERTIMECountUsers(pHandle);
            if(retValue != 0)
            {
                throw new ApplicationException("Licensing failed: " + retValue);
            }
        }
    }
}
namespace LANDETRO.Licensing.UserCnt
{
    /// <summary>
    /// With no access modifier this class is internal, so code outside the assembly reaches these
    /// native functions only through UserCount.
    /// </summary>
    class PIWrappers
    {
        /// <summary>
        /// Success code of the native functions; the wrappers compare against the literal zero,
        /// which has the same value.
        /// </summary>
        internal const int S_OK   = 0;        // completed successfully

        /// <summary>
        /// CharSet.Ansi marshals szBaseDir as a narrow ANSI string, and every declaration here
        /// loads its entry point from the same library file.
        /// </summary>
        [DllImport("usrtimecnt.dll", CharSet=CharSet.Ansi)]
        internal static extern int USERTIMEInitEx(
            out IntPtr pHandle,		// this pointer will be passed to all subsequent function calls
            uint nProdID,
            string szBaseDir);

        [DllImport("usrtimecnt.dll", CharSet=CharSet.Ansi)]
        internal static extern int USERTIMEUnInit(IntPtr pHandle);

        [DllImport("usrtimecnt.dll", CharSet=CharSet.Ansi)]
        internal static extern int USERTIMESetParams(
            IntPtr pHandle, 
            uint dwParam1, 
            ref uint dwParam2);

        [DllImport("usrtimecnt.dll", CharSet=CharSet.Ansi)]
        internal static extern int USERTIMEStartTimeCounting(IntPtr pHandle);

        [DllImport("usrtimecnt.dll", CharSet=CharSet.Ansi)]
        internal static extern int USERTIMEStopTimeCounting(IntPtr pHandle);

        [DllImport("usrtimecnt.dll", CharSet=CharSet.Ansi)]
        internal static extern int USERTIMEStartUserCounting(
            IntPtr pHandle, 
            uint dwCountMode);

        [DllImport("usrtimecnt.dll", CharSet=CharSet.Ansi)]
        internal static extern int USERTIMEStopUserCounting(IntPtr pHandle);

        [DllImport("usrtimecnt.dll", CharSet=CharSet.Ansi)]
        internal static extern int USERTIMEGetLastCountedTime(
            IntPtr pHandle, 
            out int nDays);

        [DllImport("usrtimecnt.dll", CharSet=CharSet.Ansi)]
        internal static extern int USERTIMEGetLastCountedUsers(
            IntPtr pHandle, 
            out int nUsers);
        
        [DllImport("usrtimecnt.dll", CharSet=CharSet.Ansi)]
        internal static extern int USERTIMECountUsers(IntPtr pHandle);
    }
}

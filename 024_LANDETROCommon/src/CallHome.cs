/*
 * Reports a product event through a native AdvancedAutoCheck export, choosing the 32-bit or 64-bit
 * library by the process's pointer size. Send traces its arguments, converts the enum to an
 * integer and returns the native result unchanged.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

using Microsoft.Win32;


namespace LANDETRO.Common {
    public class CallHome {
        private const string CATEGORY = "CallHome";

        /// <summary>
        /// These values reach native code as their integers, so renumbering a member changes what
        /// the library receives.
        /// </summary>
        public enum CallHomeType {
            CheckForUpdated = 0,
            CheckForBuilds = 1,
            Install = 2,
            Uninstall = 3,
            LicenseKeyChange = 4,
            BuyNow = 5
        };

        public static int Send(string URL, string productCode, string key, int eval, string langId,  CallHomeType callType, string value, string installId, int evalDays) {
            // The key, language id and value are not traced, and evalDays appears under the label
            // running.
            Trace.WriteLine(String.Format("Send - url:[{0}], product:[{1}], eval:[{2}], running:[{3}], callType:[{4}], install:[{5}]", URL, productCode, eval, evalDays, callType, installId), CATEGORY);
            // A 4-byte IntPtr means a 32-bit process, which cannot load the x64 library; any other
            // size takes the x64 import.
            if (IntPtr.Size == 4) {
                return CallHomeX86.AdvancedAutoCheck(URL, productCode, key, eval, langId, (int) callType, value, installId, evalDays);
            } else {
                return CallHomeX64.AdvancedAutoCheck(URL, productCode, key, eval, langId, (int)callType, value, installId, evalDays);
            }
        }
    }


    internal static class CallHomeX64 {
        /// <summary>
        /// Both imports share one signature, UTF-16 strings and stdcall, so the two libraries must
        /// export matching functions.
        /// </summary>
        [DllImport("autocheck2_x64.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
        public static extern int AdvancedAutoCheck(string URL, string prodcode, string key, int eval, string langid, int checktype, string value, string installid, int evaldays);
        
    }

    internal static class CallHomeX86 {
        [DllImport("autocheck2.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int AdvancedAutoCheck(string URL, string prodcode, string key, int eval, string langid, int checktype, string value, string installid, int evaldays);
        
    }

}

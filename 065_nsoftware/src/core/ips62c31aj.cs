using System;
using System.ComponentModel;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Licence key loader. Stand-in for the product's key store and trial loader, which are not
    /// part of the tree: it finds no saved or trial key, and refuses every run-time key.
    /// </summary>
    internal class ips62c31aj {
        /// <summary>
        /// Loads the saved or trial key of the product; remaining gets the trial days left.
        /// Always null here: no key is found.
        /// </summary>
        internal static string a(int product, Type type, ref int remaining) {
            remaining = 0;
            return null;
        }

        /// <summary>
        /// Records the licence of this session; the stand-in keeps it (null or invalid) only.
        /// </summary>
        internal static void a(int product, Type type, ips62c31aa license) {
            lock (typeof(ips62c31aj)) {
                session = license;
            }
        }

        /// <summary>
        /// Sets a run-time licence key given to the component's constructor: refused.
        /// </summary>
        internal static void a(int product, Type type, string runtimeKey) {
            throw new LicenseException(type, null, "The runtime license key was not accepted.");
        }

        private static ips62c31aa session;
    }
}

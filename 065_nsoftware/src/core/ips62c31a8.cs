using System;
using System.ComponentModel;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// The run-time LicenseContext used inside web requests; it holds no saved keys.
    /// </summary>
    internal class ips62c31a8 : LicenseContext {
        public override LicenseUsageMode UsageMode {
            get { return LicenseUsageMode.Runtime; }
        }

        public override string GetSavedLicenseKey(Type type, System.Reflection.Assembly resourceAssembly) {
            return null;
        }

        public override void SetSavedLicenseKey(Type type, string key) {
        }
    }
}

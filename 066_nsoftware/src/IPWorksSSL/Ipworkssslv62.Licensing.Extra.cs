using nsoftware.core;    using nsoftware.core.j2cs;

using System;
using System.ComponentModel;

namespace nsoftware.IPWorksSSL {

internal class SmtpsExtraValues : LicenseProvider {
  public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
  {
    int remainingTrialDays = 0; tlicfile lic = null;

    // A null context yields null rather than an invalid licence object.
    if (context == null) return lic;

    if (context.UsageMode == LicenseUsageMode.Runtime) // Try to get a runtime license.
    {
      string license = context.GetSavedLicenseKey(type, null);
      // A trial key is read here only when nothing was saved and there is no entry assembly, as
      // when hosted without a managed startup program.
      if (license == null && System.Reflection.Assembly.GetEntryAssembly() == null)
        license = trial.LoadLicenseKey(23, type, ref remainingTrialDays);

      // The key is NUL-terminated before conversion, so the parser sees an explicit end marker.
      if (license != null) lic = new tlicfile(TextCodec.ToBytes(JavaString.FromText(license + "\0"))); // Load saved/entered license.
      // Runs even when lic is null, so the session licence is set to null when no key was found.
      trial.SetSessionLicense(23, type, lic); // Set saved license for this session.

      if (lic != null) return lic; // If loaded, return.
    }

    // For runtime, will only get this far if no license was saved or entered.
    if (lic == null)
    {
      String s = null;
      // Any failure loading the trial key is swallowed, and the method still returns an invalid
      // licence below.
      try { s = trial.LoadLicenseKey(23, type, ref remainingTrialDays); } catch (Exception) { } // Load trial license.
      if (s != null) context.SetSavedLicenseKey(type, s); // Save license key.
    }

    // Always non-null, so callers must check validity rather than test for null.
    return new tlicfile(null); // Return (invalid or no) license.

  }
}
}

using System;
using nsoftware.core;
using nsoftware.core.j2cs;
using System.Reflection;
using System.ComponentModel;
namespace nsoftware.IPWorksSSL {
	/// <summary>
	/// Runs at design time and at run time; it never returns null unless the context is null.
	/// </summary>
	internal class ImapsExtraValues : LicenseProvider {

	public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
		System.Int32 licError = 0;

		ips62c31aa result = null;
		// Without a context there is nothing to query or save a key into, so null is returned.
		if (context == null)
			{ return result; }
		if (context.UsageMode == LicenseUsageMode.Runtime) {
			string key = context.GetSavedLicenseKey(type, null);
			// A missing entry assembly means the host is not a normal executable, so the key is
			// looked up directly instead of from saved keys.
			if (key == null && Assembly.GetEntryAssembly() == null)
				{ key = ips62c31aj.a(31, type, ref licError); }
			if (key != null) {
				// The key gets a trailing NUL before it is passed on.
				result = new ips62c31aa(ips62c31a.b(nsoftware.core.j2cs.ips62c31b.a(key + "\0")));
			}
			// This call runs even when no key was found, so result may be null here.
			ips62c31aj.a(0x0000001f, type, result);
			if (result != null)
				{ return result; }
		}
		// Run-time failures fall through to here as well, so the lookup is retried and the key
		// saved for later runs.
		if (result == null) {
			string key = null;
			try {
				key = ips62c31aj.a(31, type, ref licError); }
			catch (Exception e) { }
			if (key != null) {
				context.SetSavedLicenseKey(type, key);
			}
		}
		return new ips62c31aa(null); //  a license object is returned here so that the runtime can still create an instance of the
                            // control and load it into the editor.
	}

}//end class
 

} // namespace

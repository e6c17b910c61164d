using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// Trial and saved key loader of Smtps. Stand-in for the product's loader, which is not part
	/// of the tree: it finds no key and runs no evaluation.
	/// </summary>
	internal class trial {
		private static tlicfile session;

		/// <summary>No saved or trial key is found: null, no days left.</summary>
		internal static string LoadLicenseKey(int product, Type type, ref int remainingDays) {
			remainingDays = 0;
			return null;
		}

		/// <summary>Records the licence of this session (null or invalid here).</summary>
		internal static void SetSessionLicense(int product, Type type, tlicfile license) {
			lock (typeof(trial)) {
				session = license;
			}
		}
	}
}

/*
 * Holds DAL-wide limits and static helpers for a lazily fetched full-access token, recipient
 * strings, trace categories and error tracing. Both GetRecipients overloads keep only To and CC
 * entries, cut each email to 100 and each display name to 50 characters, and pass 512 as the limit
 * to the collection's ToString. TraceError writes a one-line summary under the provider category,
 * then the whole exception chain to the console and the DAL log category.
 */
using System;
using System.Text;

using BradaTro.Enveloping;
using BradaTro.Ada.Security;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;

namespace Store.Dal {
	/// <summary>
	/// Store DAL globals class.
	/// From here you can set most important Dal configurations.
	/// </summary>
	class Globals {
		/// <summary>
		/// Current application name
		/// </summary>
		public const string APP_NAME = "LANDETRO MailArchiver";
		public const string DAL_LOG = "ErrorsDal";
		public const string EMAIL_PROVIDER_CATEGORY = "EmailMessageProvider";
		public const int MAX_NAME_LENGTH = 50;
		public const int MAX_EMAIL_LENGTH = 100;
		public const int MAX_TOTAL_LENGTH = 512;		//total size of a collection of EmailAddress

		/// <summary>
		/// Cache for the token, filled on the first read of FullAccessToken.
		/// </summary>
		private static AdaToken? fa = null;

		/// <summary>
		/// This token represent the Full access user.
		/// </summary>
		internal static AdaToken FullAccessToken {
			get {
				// Only the first read creates the authentication instance; later reads return the
				// cached value.
				if (fa == null)
					fa = AdaAuthentication.CreateInstance().FullAccessToken;
				return fa.Value;
			}
		}

		internal static string GetRecipients(EmailAddresses addresses) {
			EmailAddressCollection realAddresses = new EmailAddressCollection();
			int count = 0;
			// The guard stops the do-while from reading index 0 on an empty collection, which then
			// yields the string of an empty collection.
			if (addresses.Count > 0) {
				do {
					if (addresses[count].Type == BradaTro.Enveloping.AddressType.To || addresses[count].Type == BradaTro.Enveloping.AddressType.CC) {
						string mail = addresses[count].Email;
						string displayName = addresses[count].DisplayName;
						// Example: a 120-character address keeps only its first 100 characters.
						if (mail.Length > MAX_EMAIL_LENGTH)
							mail = mail.Substring(0, MAX_EMAIL_LENGTH);
						if (displayName.Length > MAX_NAME_LENGTH)
							displayName = displayName.Substring(0, MAX_NAME_LENGTH);
						realAddresses.Add(new Store.Dal.Elements.Email.EmailAddress(displayName, mail));
					}
					count++;
				} while (count < addresses.Count);
			}

			return realAddresses.ToString(MAX_TOTAL_LENGTH);
		}

		internal static string GetRecipients(Address[] addressCollection) {
			EmailAddressCollection realAddresses = new EmailAddressCollection();
			int count = 0;
			if (addressCollection.Length > 0) {
				do {
					// Same steps as the other overload, but the type is compared against this
					// DAL's own AddressType enum.
					if (addressCollection[count].Type == Store.Dal.Elements.Email.AddressType.To || addressCollection[count].Type == Store.Dal.Elements.Email.AddressType.CC) {
						string mail = addressCollection[count].Email;
						string displayName = addressCollection[count].DisplayName;
						if (mail.Length > MAX_EMAIL_LENGTH)
							mail = mail.Substring(0, MAX_EMAIL_LENGTH);
						if (displayName.Length > MAX_NAME_LENGTH)
							displayName = displayName.Substring(0, MAX_NAME_LENGTH);
						realAddresses.Add(new Store.Dal.Elements.Email.EmailAddress(displayName, mail));
					}
					count++;
				} while (count < addressCollection.Length);
			}

			return realAddresses.ToString(MAX_TOTAL_LENGTH);
		}

		/// <summary>
		/// Builds the trace category from the email provider category and the current program name.
		/// </summary>
		internal static string EmailProviderCategory() {
			// Example: a domain name "Archiver.exe" becomes "Archiver", giving
			// "EmailMessageProviderArchiver"; every ".exe" is removed, not only a trailing one.
			string programName = System.AppDomain.CurrentDomain.FriendlyName.Replace(".exe", "").Replace("/", "").Replace(@"\", "").Replace("*", "").Replace("?", "");
			programName = string.Format("{0}{1}", EMAIL_PROVIDER_CATEGORY, programName);
			return programName;
		}

		/// <summary>
		/// This method shows an error message to the output console.
		/// </summary>
		internal static void TraceError(string provider, string method, Exception ex) {
			// An empty description leaves a double space between "()" and the dash in the header.
			TraceError(provider, method, string.Empty, ex);
		}

		/// <summary>
		/// This method shows an error message to the output console.
		/// </summary>
		internal static void TraceError(string provider, string method, string description, Exception ex) {
			string messageHeader = string.Format("error: ({0}) {1}() {2} - ", provider, method, description);
			// The summary uses the fixed category constant, not the program-specific name from
			// EmailProviderCategory.
			System.Diagnostics.Trace.WriteLine(messageHeader + ex.Message, EMAIL_PROVIDER_CATEGORY);

			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0} ", messageHeader);
			sb.AppendLine();

			// Walks from the outer exception through each InnerException; a missing stack trace
			// prints "-none-".
			while (ex != null) {
				sb.AppendFormat("message: {0} ", ex.Message);
				sb.AppendLine();
				sb.AppendFormat("stack trace: {0} ", ex.StackTrace == null ? "-none-" : ex.StackTrace);
				sb.AppendLine();

				ex = ex.InnerException;
			}

			Console.Out.WriteLine(sb.ToString());
			System.Diagnostics.Trace.WriteLine(sb.ToString(), Globals.DAL_LOG);
		}
	}
}

/*
 * Value type holding a person's ID, names, mail and untyped proxy-email list.
 */
using System.Collections;

namespace BradaTro.Ada.DE
{
	public struct Person {
		public string ID;
		public System.Collections.ArrayList ProxyEmails;
		public string DisplayName;
		public string UserName;
		public string Mail;
	}
}

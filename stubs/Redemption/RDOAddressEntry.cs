// Stand-in for Redemption's RDOAddressEntry (see MailStore.cs): an SMTP address of a message.
using MimeKit;

namespace Redemption
{
	public class RDOAddressEntry
	{
		private readonly MailboxAddress address;

		internal RDOAddressEntry(MailboxAddress address)
		{
			this.address = address;
		}

		public string SMTPAddress
		{
			get { return address.Address; }
		}
	}
}

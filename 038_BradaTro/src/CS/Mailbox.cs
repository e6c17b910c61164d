/*
 * Serializable pair of a data string and a MailboxType. The parameterless constructor sets an
 * empty string and MailboxType.Email, and the other constructor takes both values as given.
 */
using System;

namespace BradaTro.CS
{
	[Serializable]
	public class Mailbox
	{
		string				data;

		MailboxType			mailboxType;
	
		public string Data
		{
			get	{ return data; }
			set	{ data = value; }
		}

		public MailboxType Type
		{
			get	{ return mailboxType; }
			set	{ mailboxType = value; }
		}

		public Mailbox()
		{
			data		= string.Empty;

			mailboxType = MailboxType.Email;
		}

		public Mailbox(string user, MailboxType mailboxType)
		{
			this.data		= user;

			this.mailboxType = mailboxType;
		}

	}
}

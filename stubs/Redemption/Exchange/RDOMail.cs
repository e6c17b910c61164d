// Stand-in for Redemption's RDOMail and RDOAddressEntry (see MailboxFolders.cs): a message of a
// mailbox folder, read from its .eml file's headers with MimeKit, and an SMTP address.
using System;
using System.IO;
using System.Linq;
using MimeKit;
using MimeKit.Utils;

namespace Redemption
{
	public class RDOMail
	{
		private const int PR_INTERNET_MESSAGE_ID = 0x1035001E;
		private const int PR_SENDER_NAME = 0x0C1A001F;
		private const int PR_SENDER_ADDRTYPE = 0x0C1E001F;
		private const int PR_SENDER_EMAIL_ADDRESS = 0x0C1F001F;

		private readonly string file;
		private HeaderList headers;

		internal RDOMail(string file)
		{
			this.file = file;
		}

		private HeaderList Headers
		{
			get
			{
				if (this.headers == null)
				{
					if (!File.Exists(this.file))
						throw MailboxFolders.NotFound("message " + Path.GetFileName(this.file));
					using (FileStream stream = File.OpenRead(this.file))
						this.headers = HeaderList.Load(stream);
				}
				return this.headers;
			}
		}

		public string Subject
		{
			get { return this.Headers[HeaderId.Subject] ?? ""; }
		}

		/// <summary>The Date header in local time (the file's time when it has none).</summary>
		public DateTime SentOn
		{
			get
			{
				DateTimeOffset date;
				string value = this.Headers[HeaderId.Date];
				return value != null && DateUtils.TryParse(value, out date) ? date.LocalDateTime : File.GetLastWriteTime(this.file);
			}
		}

		/// <summary>The date of the newest Received header in local time, else SentOn.</summary>
		public DateTime ReceivedTime
		{
			get
			{
				DateTimeOffset date;
				string received = this.Headers[HeaderId.Received];
				if (received != null && received.LastIndexOf(';') >= 0 && DateUtils.TryParse(received.Substring(received.LastIndexOf(';') + 1), out date))
					return date.LocalDateTime;
				return this.SentOn;
			}
		}

		public bool UnRead
		{
			get { return !MailboxFolders.IsRead(this.file); }
		}

		private MailboxAddress Address(HeaderId id)
		{
			InternetAddressList list;
			string value = this.Headers[id];
			return value != null && InternetAddressList.TryParse(value, out list) ? list.Mailboxes.FirstOrDefault() : null;
		}

		private MailboxAddress SenderAddress
		{
			get { return this.Address(HeaderId.Sender) ?? this.Address(HeaderId.From); }
		}

		/// <summary>The author the message was sent for (From); null when it has none.</summary>
		public RDOAddressEntry SentOnBehalfOf
		{
			get
			{
				MailboxAddress from = this.Address(HeaderId.From);
				return from == null ? null : new RDOAddressEntry(from);
			}
		}

		/// <summary>The sender (Sender, else From); null for a message never sent.</summary>
		public RDOAddressEntry Sender
		{
			get
			{
				MailboxAddress sender = this.SenderAddress;
				return sender == null ? null : new RDOAddressEntry(sender);
			}
		}

		/// <summary>
		/// PR_INTERNET_MESSAGE_ID and the PR_SENDER_* properties; other tags are not kept (null).
		/// </summary>
		public object get_Fields(object PropTag)
		{
			if (!(PropTag is int))
				return null;
			MailboxAddress sender;
			switch ((int)PropTag)
			{
				case PR_INTERNET_MESSAGE_ID:
					string id = this.Headers[HeaderId.MessageId];
					return String.IsNullOrEmpty(id) ? null : id.Trim();
				case PR_SENDER_ADDRTYPE:
					return this.SenderAddress == null ? null : "SMTP";
				case PR_SENDER_EMAIL_ADDRESS:
					sender = this.SenderAddress;
					return sender == null ? null : sender.Address;
				case PR_SENDER_NAME:
					sender = this.SenderAddress;
					return sender == null ? null : (String.IsNullOrEmpty(sender.Name) ? sender.Address : sender.Name);
				default:
					return null;
			}
		}
	}

	public class RDOAddressEntry
	{
		private readonly MailboxAddress address;

		internal RDOAddressEntry(MailboxAddress address)
		{
			this.address = address;
		}

		public string Name
		{
			get { return String.IsNullOrEmpty(this.address.Name) ? this.address.Address : this.address.Name; }
		}

		public string SMTPAddress
		{
			get { return this.address.Address; }
		}
	}
}

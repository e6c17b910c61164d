// Stand-in for mimecom.dll (LANDETRO.MimeCOM), the maker's native MIME library, which can't be had here (no
// binary, Windows-only COM). Its interfaces are implemented for real by handing on to MimeKit.
using System;
using System.Text;
using MimeKit;

namespace LANDETRO.MimeCOM
{
	/// <summary>
	/// A header field over a MimeKit <see cref="Header"/>.
	/// </summary>
	internal class HeaderField : IHeaderField
	{
		private readonly Header header;
		private string value;

		public HeaderField(Header header)
		{
			this.header = header;
		}

		public string Name
		{
			get { return header.Field; }
		}

		public string Value
		{
			get
			{
				if (value == null)
				{
					value = IsAddressField(header.Id) ? AddressValue() : null;
					if (value == null)
					{
						value = (header.Value ?? string.Empty).Trim();
					}
				}
				return value;
			}
		}

		private static bool IsAddressField(HeaderId id)
		{
			switch (id)
			{
				case HeaderId.From:
				case HeaderId.Sender:
				case HeaderId.ReplyTo:
				case HeaderId.To:
				case HeaderId.Cc:
				case HeaderId.Bcc:
				case HeaderId.ResentFrom:
				case HeaderId.ResentSender:
				case HeaderId.ResentReplyTo:
				case HeaderId.ResentTo:
				case HeaderId.ResentCc:
				case HeaderId.ResentBcc:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// The mailboxes of an address field (groups flattened), decoded, joined with ", ";
		/// null when the field does not parse as an address list.
		/// </summary>
		private string AddressValue()
		{
			InternetAddressList list;
			if (!InternetAddressList.TryParse(ParserOptions.Default, header.RawValue, out list))
			{
				return null;
			}
			StringBuilder sb = new StringBuilder();
			foreach (MailboxAddress mailbox in list.Mailboxes)
			{
				if (sb.Length > 0)
				{
					sb.Append(", ");
				}
				sb.Append(mailbox.ToString(false));
			}
			return sb.ToString();
		}
	}
}

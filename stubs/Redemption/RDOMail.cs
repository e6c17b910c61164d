// Stand-in for Redemption's RDOMail (see MailStore.cs): a message kept as an RFC 822 file (or a
// .msg file, converted by MsgKit) plus its ".<file>.props" side file; headers are read with
// MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using MimeKit.Utils;

namespace Redemption
{
	public class RDOMail
	{
		private const int PR_SUBJECT = 0x0037001F;
		private const int PR_CONVERSATION_TOPIC = 0x0070001E;
		private const int PR_CONVERSATION_INDEX = 0x00710102;
		private const int PR_TRANSPORT_MESSAGE_HEADERS = 0x007D001F;
		private const int PR_INTERNET_MESSAGE_ID = 0x1035001E;
		private const int PR_SENDER_NAME = 0x0C1A001F;
		private const int PR_SENDER_ADDRTYPE = 0x0C1E001F;
		private const int PR_SENDER_EMAIL_ADDRESS = 0x0C1F001F;

		private readonly string folder;
		private string file;
		private readonly string msgFile;
		private byte[] content;
		private MimeMessage parsed;
		private Dictionary<string, string> props;

		private RDOMail(string folder, string file, string msgFile)
		{
			this.folder = folder;
			this.file = file;
			this.msgFile = msgFile;
		}

		internal static RDOMail FromFile(string file)
		{
			return new RDOMail(Path.GetDirectoryName(file), file, null);
		}

		internal static RDOMail NewInFolder(string folder, string messageClass)
		{
			RDOMail mail = new RDOMail(folder, null, null);
			mail.content = new byte[0];
			mail.props = new Dictionary<string, string>();
			mail.props["MessageClass"] = messageClass;
			mail.props["UnRead"] = "True";
			return mail;
		}

		internal static RDOMail ForMsgFile(string msgFile, bool createNew)
		{
			RDOMail mail = new RDOMail(null, null, msgFile);
			mail.props = new Dictionary<string, string>();
			if (createNew)
				mail.content = new byte[0];
			else
				using (MemoryStream eml = new MemoryStream())
				{
					using (FileStream msg = File.OpenRead(msgFile))
						MsgKit.Converter.ConvertMsgToEml(msg, eml);
					mail.content = eml.ToArray();
				}
			return mail;
		}

		private byte[] Content
		{
			get
			{
				if (content == null)
				{
					if (!File.Exists(file))
						throw MailStore.NotFound("message " + Path.GetFileName(file));
					content = File.ReadAllBytes(file);
				}
				return content;
			}
		}

		private MimeMessage Message
		{
			get
			{
				if (parsed == null)
					using (MemoryStream stream = new MemoryStream(Content))
						parsed = Content.Length == 0 ? new MimeMessage() : MimeMessage.Load(stream);
				return parsed;
			}
		}

		private string PropsFile
		{
			get { return Path.Combine(Path.GetDirectoryName(file), "." + Path.GetFileName(file) + ".props"); }
		}

		internal Dictionary<string, string> Props
		{
			get
			{
				if (props == null)
				{
					props = new Dictionary<string, string>();
					if (file != null && File.Exists(PropsFile))
						foreach (string line in File.ReadAllLines(PropsFile, Encoding.UTF8))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0)
								props[line.Substring(0, tab)] = Uri.UnescapeDataString(line.Substring(tab + 1));
						}
				}
				return props;
			}
		}

		private string Prop(string name)
		{
			string value;
			return Props.TryGetValue(name, out value) ? value : null;
		}

		public string Subject
		{
			get { return Message.Subject ?? ""; }
		}

		/// <summary>
		/// The Date header in local time; else the file's time, DateTime.MinValue for a new message.
		/// </summary>
		public DateTime SentOn
		{
			get
			{
				DateTimeOffset date;
				string value = Message.Headers[HeaderId.Date];
				if (value != null && DateUtils.TryParse(value, out date))
					return date.LocalDateTime;
				return file == null ? DateTime.MinValue : File.GetLastWriteTime(file);
			}
		}

		/// <summary>The date of the newest Received header in local time, else SentOn.</summary>
		public DateTime ReceivedTime
		{
			get
			{
				DateTimeOffset date;
				string received = Message.Headers[HeaderId.Received];
				if (received != null && received.LastIndexOf(';') >= 0 && DateUtils.TryParse(received.Substring(received.LastIndexOf(';') + 1), out date))
					return date.LocalDateTime;
				return SentOn;
			}
		}

		public string MessageClass
		{
			get { return Prop("MessageClass") ?? "IPM.Note"; }
			set { Props["MessageClass"] = value; }
		}

		/// <summary>
		/// The read state kept in the side file; without one, a file named "*.seen.eml" is read.
		/// </summary>
		public bool UnRead
		{
			get
			{
				string value = Prop("UnRead");
				if (value == null)
					return file == null || !MailStore.IsSeen(file);
				return string.Equals(value, "True", StringComparison.OrdinalIgnoreCase);
			}
			set { Props["UnRead"] = value.ToString(); }
		}

		private MailboxAddress Address(HeaderId id)
		{
			InternetAddressList list;
			string value = Message.Headers[id];
			return value != null && InternetAddressList.TryParse(value, out list) ? list.Mailboxes.FirstOrDefault() : null;
		}

		private MailboxAddress SenderAddress
		{
			get { return Address(HeaderId.Sender) ?? Address(HeaderId.From); }
		}

		/// <summary>The author the message was sent for (From); null when it has none.</summary>
		public RDOAddressEntry SentOnBehalfOf
		{
			get
			{
				MailboxAddress from = Address(HeaderId.From);
				return from == null ? null : new RDOAddressEntry(from);
			}
		}

		/// <summary>The sender (Sender, else From); null for a message never sent.</summary>
		public RDOAddressEntry Sender
		{
			get
			{
				MailboxAddress sender = SenderAddress;
				return sender == null ? null : new RDOAddressEntry(sender);
			}
		}

		public int FlagIcon
		{
			get { string value = Prop("FlagIcon"); return value == null ? 0 : int.Parse(value); }
			set { Props["FlagIcon"] = value.ToString(); }
		}

		public RDOUserProperties UserProperties
		{
			get { return new RDOUserProperties(this); }
		}

		/// <summary>
		/// Subject, conversation topic and index, the transport headers, the Internet message id
		/// and the PR_SENDER_* properties come from the MIME text; named properties (string tags)
		/// from the side file; anything else is null.
		/// </summary>
		public object get_Fields(object PropTag)
		{
			if (PropTag is string)
				return Prop("Field:" + PropTag);
			switch (Convert.ToInt32(PropTag))
			{
				case PR_SUBJECT:
					return Subject;
				case PR_CONVERSATION_TOPIC:
					return Message.Headers["Thread-Topic"];
				case PR_CONVERSATION_INDEX:
					string index = Message.Headers["Thread-Index"];
					if (index == null)
						return null;
					try { return Convert.FromBase64String(index.Trim()); }
					catch (FormatException) { return null; }
				case PR_TRANSPORT_MESSAGE_HEADERS:
					return HeaderBlock();
				case PR_INTERNET_MESSAGE_ID:
					string id = Message.Headers[HeaderId.MessageId];
					return string.IsNullOrEmpty(id) ? null : id.Trim();
				case PR_SENDER_ADDRTYPE:
					return SenderAddress == null ? null : "SMTP";
				case PR_SENDER_EMAIL_ADDRESS:
					return SenderAddress == null ? null : SenderAddress.Address;
				case PR_SENDER_NAME:
					MailboxAddress sender = SenderAddress;
					return sender == null ? null : (string.IsNullOrEmpty(sender.Name) ? sender.Address : sender.Name);
				default:
					return null;
			}
		}

		/// <summary>
		/// Named properties (string tags) only; they are written by Save.
		/// </summary>
		public void set_Fields(object PropTag, object Value)
		{
			if (!(PropTag is string))
				throw new System.Runtime.InteropServices.COMException("MAPI_E_NO_ACCESS: the stand-in keeps named properties only",
					unchecked((int)0x80070005));
			if (Value == null)
				Props.Remove("Field:" + PropTag);
			else
				Props["Field:" + PropTag] = Value.ToString();
		}

		/// <summary>
		/// The header block of the MIME text (up to the first empty line), CRLF separated.
		/// </summary>
		private string HeaderBlock()
		{
			string text = Encoding.GetEncoding("iso-8859-1").GetString(Content).Replace("\r\n", "\n");
			int end = text.IndexOf("\n\n", StringComparison.Ordinal);
			string block = end < 0 ? text : text.Substring(0, end + 1);
			return block.Length == 0 ? null : block.Replace("\n", "\r\n");
		}

		/// <summary>
		/// Replaces the message's content with the file at Path (RFC 822 or .msg).
		/// </summary>
		public void Import(string Path, object Type)
		{
			if (Convert.ToInt32(Type) == (int)rdoSaveAsType.olMSG)
				using (MemoryStream eml = new MemoryStream())
				{
					using (FileStream msg = File.OpenRead(Path))
						MsgKit.Converter.ConvertMsgToEml(msg, eml);
					content = eml.ToArray();
				}
			else
				content = File.ReadAllBytes(Path);
			parsed = null;
		}

		/// <summary>
		/// Writes the message to Path as RFC 822 or .msg.
		/// </summary>
		public void SaveAs(string Path, object Type = null)
		{
			if (Type != null && Convert.ToInt32(Type) == (int)rdoSaveAsType.olMSG)
				WriteMsg(Path);
			else
				File.WriteAllBytes(Path, Content);
		}

		private void WriteMsg(string path)
		{
			using (MemoryStream eml = new MemoryStream(Content))
			using (FileStream msg = File.Create(path))
				MsgKit.Converter.ConvertEmlToMsg(eml, msg);
		}

		/// <summary>
		/// Writes the message (a new one gets a file of its own) and its side file.
		/// </summary>
		public void Save()
		{
			if (msgFile != null)
			{
				WriteMsg(msgFile);
				return;
			}
			byte[] bytes = Content;
			Dictionary<string, string> values = Props;
			if (file == null)
				file = System.IO.Path.Combine(folder, Guid.NewGuid().ToString("N") + ".eml");
			File.WriteAllBytes(file, bytes);
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in values)
				sb.Append(pair.Key).Append('\t').Append(Uri.EscapeDataString(pair.Value)).Append('\n');
			File.WriteAllText(PropsFile, sb.ToString(), Encoding.UTF8);
		}
	}
}

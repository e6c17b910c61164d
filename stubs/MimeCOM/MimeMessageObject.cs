// Stand-in for mimecom.dll (LANDETRO.MimeCOM), the maker's native MIME library, which can't be had here (no
// binary, Windows-only COM). Its interfaces are implemented for real by handing on to MimeKit.
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using MimeKit;

namespace LANDETRO.MimeCOM
{
	/// <summary>
	/// A message over a MimeKit <see cref="MimeMessage"/>. As an entity it is the top-level
	/// entity: its headers are the message's, its type, parts and data those of its body.
	/// </summary>
	public class MimeMessageObject : IMimeMessage, IMimeEntity, IDisposable
	{
		private MimeMessage message;
		private bool mimeFormatted;

		public void Load(object source)
		{
			Stream stream = source as Stream;
			IStream comStream = source as IStream;
			MemoryStream copy = null;
			if (stream == null)
			{
				if (comStream == null)
				{
					throw new ArgumentException("Expected an IStream or a Stream", "source");
				}
				copy = ReadAll(comStream);
				stream = copy;
			}

			try
			{
				MimeMessage loaded;
				try
				{
					loaded = MimeMessage.Load(ParserOptions.Default, stream, false);
				}
				catch (ParseException ex)
				{
					throw new FormatException("Not a mail message: " + ex.Message, ex);
				}
				// Text that does not start with header fields is no mail.
				if (loaded.Headers.Count == 0)
				{
					loaded.Dispose();
					throw new FormatException("Not a mail message: no header fields");
				}
				if (message != null)
				{
					message.Dispose();
				}
				message = loaded;
				mimeFormatted = message.Headers.Contains(HeaderId.MimeVersion) || message.Headers.Contains(HeaderId.ContentType);
			}
			finally
			{
				if (copy != null)
				{
					copy.Dispose();
				}
			}
		}

		private static MemoryStream ReadAll(IStream source)
		{
			MemoryStream ms = new MemoryStream();
			byte[] buffer = new byte[65536];
			IntPtr pcbRead = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(int));
			try
			{
				while (true)
				{
					source.Read(buffer, buffer.Length, pcbRead);
					int n = System.Runtime.InteropServices.Marshal.ReadInt32(pcbRead);
					if (n <= 0)
					{
						break;
					}
					ms.Write(buffer, 0, n);
				}
			}
			finally
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(pcbRead);
			}
			ms.Position = 0;
			return ms;
		}

		private MimeMessage Message
		{
			get
			{
				if (message == null)
				{
					throw new InvalidOperationException("No message loaded");
				}
				return message;
			}
		}

		public bool MimeFormatted
		{
			get { return mimeFormatted; }
			set { mimeFormatted = value; }
		}

		public IHeaderCollection GetHeader(string name)
		{
			MimeMessage m = Message;
			return new HeaderCollection(name, m.Headers, m.Body != null ? m.Body.Headers : null);
		}

		public string ContentType
		{
			get { return MimeEntityObject.TypeOf(Message.Body); }
		}

		public string Charset
		{
			get { return MimeEntityObject.CharsetOf(Message.Body); }
		}

		public string FileName
		{
			get { return MimeEntityObject.FileNameOf(Message.Body); }
		}

		public string ContentDisposition
		{
			get { return MimeEntityObject.DispositionOf(Message.Body); }
		}

		public IMimeEntityCollection Children
		{
			get { return MimeEntityObject.ChildrenOf(Message.Body); }
		}

		public object GetData()
		{
			return MimeEntityObject.DataOf(Message.Body);
		}

		public void Dispose()
		{
			if (message != null)
			{
				message.Dispose();
				message = null;
			}
		}
	}
}

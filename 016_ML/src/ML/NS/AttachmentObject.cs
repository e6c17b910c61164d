using System;
using System.IO;

using MimeKit;

namespace ML.NS
{
	/// <summary>
	/// An attachment of a notification (NotificationObject.AddAttachment): its data is written in
	/// chunks, compressed as the store keeps it or not, and ends with Flush. The data stays with
	/// the notification until it is submitted, Dispose only ends the writing.
	/// </summary>
	public class AttachmentObject : IDisposable
	{
		private readonly string m_sContentType;
		private readonly string m_sName;
		private SourceBuffer m_Data;

		internal AttachmentObject(string contentType, string name, bool compressed)
		{
			m_sContentType = (contentType == null || contentType.Length == 0) ? "application/octet-stream" : contentType;
			m_sName = name;
			m_Data = new SourceBuffer(compressed);
		}

		/// <summary>
		/// Appends a chunk of the attachment's data.
		/// </summary>
		public void Write(byte[] data)
		{
			m_Data.Write(data);
		}

		/// <summary>
		/// Ends the data; compressed data is decompressed.
		/// </summary>
		public void Flush()
		{
			m_Data.Flush();
		}

		public void Dispose()
		{
			m_Data.Flush();
		}

		/// <summary>
		/// The MIME part: a message/rfc822 attachment is carried as the message itself, anything
		/// else as a base64 part; both as attachments under the given file name.
		/// </summary>
		internal MimeEntity ToEntity()
		{
			MemoryStream data = m_Data.GetData();
			ContentType type = ContentType.Parse(m_sContentType);
			MimeEntity entity;
			if (type.IsMimeType("message", "rfc822"))
			{
				entity = new MessagePart(type.MediaSubtype) { Message = MimeMessage.Load(data) };
			}
			else
			{
				entity = new MimePart(type)
				{
					Content = new MimeContent(data),
					ContentTransferEncoding = ContentEncoding.Base64,
				};
			}
			entity.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment);
			if (m_sName != null && m_sName.Length > 0)
			{
				entity.ContentDisposition.FileName = m_sName;
				entity.ContentType.Name = m_sName;
			}
			return entity;
		}

		internal void Release()
		{
			m_Data.Release();
		}
	}
}

using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;

using MimeKit;

namespace ML.NS
{
	/// <summary>
	/// A whole message sent on as it is (a message restored from the store): its source is
	/// written in chunks, compressed as the store keeps it or not, ends with Flush, may have
	/// headers set or replaced, and is submitted to the notification services.
	/// </summary>
	public class MessageObject : IDisposable
	{
		private const string _cat = "NotificationServices";

		private SourceBuffer m_Data;
		private MimeMessage m_Message;
		private readonly List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();

		public MessageObject(bool compressed)
		{
			m_Data = new SourceBuffer(compressed);
		}

		/// <summary>
		/// Appends a chunk of the message source.
		/// </summary>
		public void Write(byte[] data)
		{
			m_Data.Write(data);
		}

		/// <summary>
		/// Ends the source: compressed data is decompressed and the message is read.
		/// </summary>
		public void Flush()
		{
			if (m_Message != null)
				return;
			m_Data.Flush();
			m_Message = MimeMessage.Load(m_Data.GetData());
		}

		/// <summary>
		/// A header of the message; setting it replaces the first header of that name or adds it.
		/// </summary>
		public string this[string header]
		{
			get
			{
				for (int i = m_Headers.Count - 1; i >= 0; i--)
				{
					if (string.Equals(m_Headers[i].Key, header, StringComparison.OrdinalIgnoreCase))
						return m_Headers[i].Value;
				}
				return m_Message == null ? null : m_Message.Headers[header];
			}
			set
			{
				m_Headers.Add(new KeyValuePair<string, string>(header, value));
			}
		}

		/// <summary>
		/// Queues the message for the envelope's recipients.
		/// </summary>
		public void Submit(MessageEnvelope envelope)
		{
			Flush();
			foreach (KeyValuePair<string, string> header in m_Headers)
			{
				SetHeader(m_Message, header.Key, header.Value);
			}

			byte[] bytes = NotificationObject.ToBytes(m_Message);
			Trace.WriteLine("Submit: message of " + bytes.Length + " bytes", _cat);
			new NotificationServices().Submit(envelope, bytes);
		}

		/// <summary>
		/// Sets or replaces a header; a null value removes it.
		/// </summary>
		internal static void SetHeader(MimeMessage message, string name, string value)
		{
			if (value == null)
			{
				message.Headers.RemoveAll(name);
				return;
			}
			// Header values are single lines.
			message.Headers[name] = value.Replace("\r", " ").Replace("\n", " ");
		}

		public void Dispose()
		{
			m_Data.Release();
			m_Message = null;
		}
	}
}

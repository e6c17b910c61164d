using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

using MimeKit;
using MimeKit.Utils;

namespace ML.NS
{
	/// <summary>
	/// A notification mail made from a template.
	/// The template is named by a URI "http://templates.landetro.com/&lt;product&gt;[/&lt;locale&gt;]/&lt;name&gt;"
	/// and kept as the file Templates/&lt;product&gt;[/&lt;locale&gt;]/&lt;name&gt;.eml beside this assembly:
	/// a plain message (Subject and Content-Type headers, a blank line, the text) whose
	/// "[TOKEN]" placeholders ResolveTemplates fills in. A URI without a locale takes the language
	/// the product is set to (LocalizationProvider.GetLocalizedTemplateName); a locale without its
	/// own template falls back to the plain one.
	/// Submit addresses the mail from the envelope and hands it to the notification services,
	/// which queue it for the SMTP sender.
	/// </summary>
	public class NotificationObject : IDisposable
	{
		private const string _cat = "NotificationServices";

		/// <summary>
		/// Folder of the template files, beside the assembly.
		/// </summary>
		internal const string TemplatesFolder = "Templates";

		private const string TemplateExtension = ".eml";

		private MimeMessage m_Message;
		private readonly List<AttachmentObject> m_Attachments = new List<AttachmentObject>();
		private readonly List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();
		private bool m_bSubmitted;

		/// <summary>
		/// Loads the template named by the URI.
		/// </summary>
		/// <exception cref="FileNotFoundException">No template file for the URI.</exception>
		public NotificationObject(string templateUri)
		{
			string sFile = FindTemplate(templateUri);
			Trace.WriteLine("Template [" + templateUri + "] -> [" + sFile + "]", _cat);
			m_Message = MimeMessage.Load(sFile);
		}

		/// <summary>
		/// A header of the mail; setting it replaces the first header of that name or adds it.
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
				return m_Message.Headers[header];
			}
			set
			{
				m_Headers.Add(new KeyValuePair<string, string>(header, value));
			}
		}

		/// <summary>
		/// Fills the template's placeholders: each key (for example "[ADDRESS]") is replaced by its
		/// value in the subject and the text parts. Values in HTML parts are HTML-encoded; line
		/// breaks in the subject become spaces.
		/// </summary>
		public void ResolveTemplates(Hashtable values)
		{
			if (values == null || values.Count == 0)
				return;

			string sSubject = m_Message.Subject;
			if (sSubject != null)
			{
				m_Message.Subject = Replace(sSubject, values, false, true);
			}

			foreach (MimeEntity entity in m_Message.BodyParts)
			{
				TextPart text = entity as TextPart;
				if (text == null || text.IsAttachment)
					continue;
				text.Text = Replace(text.Text, values, text.IsHtml, false);
			}
		}

		private static string Replace(string text, Hashtable values, bool html, bool singleLine)
		{
			foreach (DictionaryEntry entry in values)
			{
				if (entry.Key == null)
					continue;
				string sKey = entry.Key.ToString();
				if (sKey.Length == 0)
					continue;
				string sValue = entry.Value == null ? "" : entry.Value.ToString();
				if (html)
					sValue = WebUtility.HtmlEncode(sValue);
				if (singleLine)
					sValue = sValue.Replace("\r", " ").Replace("\n", " ");
				text = text.Replace(sKey, sValue);
			}
			return text;
		}

		/// <summary>
		/// Adds an attachment whose data the caller writes into the returned object.
		/// </summary>
		/// <param name="contentType">MIME type, for example "message/rfc822".</param>
		/// <param name="name">File name of the attachment.</param>
		/// <param name="compressed">The data is written as the store keeps compressed sources.</param>
		public AttachmentObject AddAttachment(string contentType, string name, bool compressed)
		{
			AttachmentObject attachment = new AttachmentObject(contentType, name, compressed);
			m_Attachments.Add(attachment);
			return attachment;
		}

		/// <summary>
		/// Queues the mail: From and To come from the envelope where the template has none,
		/// Date and Message-ID are set, the headers set on this object and the attachments added.
		/// </summary>
		public void Submit(MessageEnvelope envelope)
		{
			if (envelope == null)
				throw new ArgumentNullException("envelope");
			if (m_bSubmitted)
				throw new InvalidOperationException("The notification was already submitted");

			if (m_Message.From.Count == 0 && envelope.Sender != null && envelope.Sender.Length > 0)
			{
				m_Message.From.Add(InternetAddress.Parse(envelope.Sender));
			}
			if (m_Message.To.Count == 0)
			{
				foreach (string recipient in envelope.Recipients)
				{
					m_Message.To.Add(InternetAddress.Parse(recipient));
				}
			}
			m_Message.Date = DateTimeOffset.Now;
			if (string.IsNullOrEmpty(m_Message.MessageId))
			{
				m_Message.MessageId = MimeUtils.GenerateMessageId();
			}
			foreach (KeyValuePair<string, string> header in m_Headers)
			{
				MessageObject.SetHeader(m_Message, header.Key, header.Value);
			}

			if (m_Attachments.Count > 0)
			{
				Multipart mixed = new Multipart("mixed");
				mixed.Add(m_Message.Body);
				foreach (AttachmentObject attachment in m_Attachments)
				{
					mixed.Add(attachment.ToEntity());
				}
				m_Message.Body = mixed;
			}

			// Template text may be 8 bit; the queued mail is 7 bit clean.
			m_Message.Prepare(EncodingConstraint.SevenBit);
			byte[] bytes = ToBytes(m_Message);
			m_bSubmitted = true;

			Trace.WriteLine("Submit: message of " + bytes.Length + " bytes", _cat);
			new NotificationServices().Submit(envelope, bytes);
		}

		public void Dispose()
		{
			foreach (AttachmentObject attachment in m_Attachments)
			{
				attachment.Release();
			}
			m_Attachments.Clear();
		}

		/// <summary>
		/// The message as written to the wire, CRLF line ends.
		/// </summary>
		internal static byte[] ToBytes(MimeMessage message)
		{
			FormatOptions options = FormatOptions.Default.Clone();
			options.NewLineFormat = NewLineFormat.Dos;
			using (MemoryStream ms = new MemoryStream())
			{
				message.WriteTo(options, ms);
				return ms.ToArray();
			}
		}

	#region Templates
		/// <summary>
		/// The template file for a URI: "&lt;product&gt;/&lt;locale&gt;/&lt;name&gt;.eml" when the locale
		/// has its own, else "&lt;product&gt;/&lt;name&gt;.eml", under the first templates folder that
		/// holds one. Only the URI's path counts.
		/// </summary>
		internal static string FindTemplate(string templateUri)
		{
			if (templateUri == null)
				throw new ArgumentNullException("templateUri");

			Uri uri = new Uri(templateUri, UriKind.Absolute);
			string[] segments = uri.AbsolutePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (segments.Length < 2)
				throw new ArgumentException("Template URI has no product and name: " + templateUri, "templateUri");

			string sProduct = Uri.UnescapeDataString(segments[0]);
			string sName = Uri.UnescapeDataString(segments[segments.Length - 1]);
			string sLocale = segments.Length > 2
				? Uri.UnescapeDataString(string.Join("/", segments, 1, segments.Length - 2))
				: ProductLocale(sProduct);

			List<string> candidates = new List<string>();
			foreach (string sFolder in TemplateFolders())
			{
				if (sLocale != null && sLocale.Length > 0)
					candidates.Add(Path.Combine(Path.Combine(Path.Combine(sFolder, sProduct), sLocale), sName + TemplateExtension));
				candidates.Add(Path.Combine(Path.Combine(sFolder, sProduct), sName + TemplateExtension));
			}
			foreach (string sCandidate in candidates)
			{
				if (File.Exists(sCandidate))
					return sCandidate;
			}
			throw new FileNotFoundException("No notification template for " + templateUri,
				candidates.Count > 0 ? candidates[candidates.Count - 1] : sName + TemplateExtension);
		}

		/// <summary>
		/// The locale the product's templates are set to, from the localized template URI
		/// (".../mailarchiver/de" gives "de", ".../mailarchiver" none).
		/// </summary>
		private static string ProductLocale(string product)
		{
			if (!string.Equals(product, "mailarchiver", StringComparison.OrdinalIgnoreCase))
				return null;
			try
			{
				string sLocalized = LANDETRO.Common.Win.Localization.LocalizationProvider.GetLocalizedTemplateName("MAR6");
				string[] segments = new Uri(sLocalized, UriKind.Absolute).AbsolutePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				return segments.Length > 1 ? Uri.UnescapeDataString(segments[1]) : null;
			}
			catch (Exception e)
			{
				Trace.WriteLine("WARNING: no template language: " + e.Message, _cat);
				return null;
			}
		}

		/// <summary>
		/// Where template folders are looked for: beside this assembly (its original place, not a
		/// shadow copy), then the application's base folder and its bin folder.
		/// </summary>
		private static IEnumerable<string> TemplateFolders()
		{
			List<string> folders = new List<string>();
			try
			{
				Uri codeBase = new Uri(typeof(NotificationObject).Assembly.CodeBase);
				if (codeBase.IsFile)
					folders.Add(Path.Combine(Path.GetDirectoryName(codeBase.LocalPath), TemplatesFolder));
			}
			catch (Exception)
			{
			}
			string sLocation = typeof(NotificationObject).Assembly.Location;
			if (sLocation != null && sLocation.Length > 0)
				folders.Add(Path.Combine(Path.GetDirectoryName(sLocation), TemplatesFolder));
			string sBase = AppDomain.CurrentDomain.BaseDirectory;
			folders.Add(Path.Combine(sBase, TemplatesFolder));
			folders.Add(Path.Combine(Path.Combine(sBase, "bin"), TemplatesFolder));
			return folders;
		}
	#endregion
	}
}

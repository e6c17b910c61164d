using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices.ComTypes;
using LANDETRO.MimeCOM;
using BradaTro.Utilities;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Finds the body parts of a message: the first text/plain and the first text/html part
	/// that is not an attachment, searching through multiparts in order (not into attached
	/// messages). A message that is not multipart is its own body part.
	/// </summary>
	public class BodyExtractor
	{
		private IMimeEntity root;

		public BodyExtractor(IMimeMessage msg)
		{
			root = (IMimeEntity)msg;
		}

		/// <summary>
		/// The first body part of that media type (e.g. "text/html"); null when there is none.
		/// </summary>
		public IMimeEntity FindPart(string mimeType)
		{
			return Find(root, mimeType.ToLower());
		}

		private static IMimeEntity Find(IMimeEntity entity, string mimeType)
		{
			if (entity.ContentType.StartsWith("multipart/"))
			{
				IMimeEntityCollection children = entity.Children;
				for (int i = 0; i < children.Length; i++)
				{
					IMimeEntity found = Find(children[i], mimeType);
					if (found != null)
					{
						return found;
					}
				}
				return null;
			}
			if (entity.ContentType == mimeType && entity.ContentDisposition != "attachment")
			{
				return entity;
			}
			return null;
		}

		/// <summary>
		/// Text of the text/plain body; null when there is none.
		/// </summary>
		public string GetTextBody()
		{
			return GetText(FindPart("text/plain"));
		}

		/// <summary>
		/// Text of the text/html body; null when there is none.
		/// </summary>
		public string GetHtmlBody()
		{
			return GetText(FindPart("text/html"));
		}

		/// <summary>
		/// Decodes the part's bytes with its charset; no charset or an unknown one reads as UTF-8.
		/// </summary>
		private static string GetText(IMimeEntity part)
		{
			if (part == null)
			{
				return null;
			}

			Encoding enc = Encoding.UTF8;
			try
			{
				if (part.Charset != null && part.Charset.Length > 0)
				{
					enc = Encoding.GetEncoding(part.Charset);
				}
			}
			catch (ArgumentException)
			{
				enc = Encoding.UTF8;
			}

			using (StreamOnIStream stream = new StreamOnIStream((IStream)part.GetData()))
			using (StreamReader reader = new StreamReader(stream, enc))
			{
				return reader.ReadToEnd();
			}
		}
	}
}

using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace dtSearch.Engine
{
	/// <summary>
	/// Turns document bytes or text into plain text: HTML and XML through HtmlAgilityPack, RTF by
	/// dropping its control words, text in any of the usual encodings as it is. Other formats
	/// (PDF, Office, images, archives) are not supported and raise an error, which callers take as
	/// "not converted".
	/// </summary>
	internal static class TextExtractor
	{
		internal const int HtmlType = (int)TypeId.it_HTML;

		private static readonly Regex HtmlSniff = new Regex(@"<\s*(html|!doctype\s+html|head|body|p|div|br|table|span|font|title|meta|a\s)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// How the caller asks for HTML: forced on, forced off, or left to detection.
		/// </summary>
		internal enum HtmlMode { Detect, Html, NotHtml }

		internal static HtmlMode ModeOf(ConvertFlags flags, int inputTypeId)
		{
			bool isHtml = (flags & ConvertFlags.dtsConvertInputIsHtml) != 0;
			bool notHtml = (flags & ConvertFlags.dtsConvertInputIsNotHtml) != 0;
			if (isHtml && !notHtml)
			{
				return HtmlMode.Html;
			}
			if (notHtml && !isHtml)
			{
				return HtmlMode.NotHtml;
			}
			if (inputTypeId == (int)TypeId.it_HTML || inputTypeId == (int)TypeId.it_UnformattedHTML || inputTypeId == (int)TypeId.it_EncryptedHtml)
			{
				return HtmlMode.Html;
			}
			return HtmlMode.Detect;
		}

		/// <summary>
		/// The text of a document given as bytes; detected tells what it was taken for.
		/// </summary>
		internal static string FromBytes(byte[] data, HtmlMode mode, out TypeId detected)
		{
			if (data == null || data.Length == 0)
			{
				detected = TypeId.it_Ascii;
				return String.Empty;
			}
			if (mode != HtmlMode.Html)
			{
				TypeId binary = BinaryType(data);
				if (binary != TypeId.it_None)
				{
					detected = binary;
					throw new NotSupportedException("Document type " + binary + " is not supported");
				}
			}
			Encoding encoding;
			string text = Decode(data, out encoding, out detected);
			if (detected == TypeId.it_RTF)
			{
				return FromRtf(text);
			}
			return FromText(text, mode, ref detected);
		}

		/// <summary>
		/// The text of a document given as a string.
		/// </summary>
		internal static string FromText(string text, HtmlMode mode, ref TypeId detected)
		{
			if (text == null)
			{
				return String.Empty;
			}
			if (mode == HtmlMode.Html || (mode == HtmlMode.Detect && LooksLikeMarkup(text)))
			{
				detected = text.TrimStart().StartsWith("<?xml", StringComparison.OrdinalIgnoreCase) && !HtmlSniff.IsMatch(Head(text)) ? TypeId.it_XML : TypeId.it_HTML;
				return FromHtml(text);
			}
			if (mode == HtmlMode.Detect && text.StartsWith(@"{\rtf", StringComparison.Ordinal))
			{
				detected = TypeId.it_RTF;
				return FromRtf(text);
			}
			return text;
		}

		internal static string FromFile(string path, HtmlMode mode, out TypeId detected)
		{
			return FromBytes(File.ReadAllBytes(path), mode, out detected);
		}

		private static string Head(string text)
		{
			return text.Length > 2048 ? text.Substring(0, 2048) : text;
		}

		private static bool LooksLikeMarkup(string text)
		{
			string head = Head(text).TrimStart();
			return HtmlSniff.IsMatch(head) || head.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The formats recognised by their first bytes that cannot be turned into text here.
		/// </summary>
		private static TypeId BinaryType(byte[] data)
		{
			if (StartsWith(data, 0x25, 0x50, 0x44, 0x46))
			{
				return TypeId.it_PDF;
			}
			if (StartsWith(data, 0x50, 0x4B, 0x03, 0x04))
			{
				return TypeId.it_ZIP;
			}
			if (StartsWith(data, 0xD0, 0xCF, 0x11, 0xE0))
			{
				return TypeId.it_CompoundDoc;
			}
			if (StartsWith(data, 0x1F, 0x8B))
			{
				return TypeId.it_Gzip;
			}
			if (StartsWith(data, 0xFF, 0xFE) || StartsWith(data, 0xFE, 0xFF))
			{
				return TypeId.it_None;
			}
			// Text has no NUL bytes, except UTF-16 without a byte order mark, which has them in every
			// other byte.
			int length = Math.Min(data.Length, 4096);
			int zeros = 0, evenZeros = 0, oddZeros = 0;
			for (int i = 0; i < length; i++)
			{
				if (data[i] == 0)
				{
					zeros++;
					if (i % 2 == 0) evenZeros++; else oddZeros++;
				}
			}
			if (zeros == 0)
			{
				return TypeId.it_None;
			}
			if ((oddZeros > length / 4 && evenZeros == 0) || (evenZeros > length / 4 && oddZeros == 0))
			{
				return TypeId.it_None;
			}
			return TypeId.it_Binary;
		}

		private static bool StartsWith(byte[] data, params int[] prefix)
		{
			if (data.Length < prefix.Length)
			{
				return false;
			}
			for (int i = 0; i < prefix.Length; i++)
			{
				if (data[i] != prefix[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Byte order mark first, then UTF-16 by its NUL bytes, then a charset the HTML declares,
		/// then strict UTF-8, and Windows-1252 for the rest.
		/// </summary>
		private static string Decode(byte[] data, out Encoding encoding, out TypeId detected)
		{
			if (StartsWith(data, 0xEF, 0xBB, 0xBF))
			{
				encoding = Encoding.UTF8;
				detected = TypeId.it_Utf8;
				return Encoding.UTF8.GetString(data, 3, data.Length - 3);
			}
			if (StartsWith(data, 0xFF, 0xFE))
			{
				encoding = Encoding.Unicode;
				detected = TypeId.it_Unicode;
				return Encoding.Unicode.GetString(data, 2, data.Length - 2);
			}
			if (StartsWith(data, 0xFE, 0xFF))
			{
				encoding = Encoding.BigEndianUnicode;
				detected = TypeId.it_Unicode;
				return Encoding.BigEndianUnicode.GetString(data, 2, data.Length - 2);
			}
			if (data.Length >= 2 && data[1] == 0 && data[0] != 0)
			{
				encoding = Encoding.Unicode;
				detected = TypeId.it_Unicode;
				return Encoding.Unicode.GetString(data);
			}
			if (data.Length >= 2 && data[0] == 0 && data[1] != 0)
			{
				encoding = Encoding.BigEndianUnicode;
				detected = TypeId.it_Unicode;
				return Encoding.BigEndianUnicode.GetString(data);
			}
			if (StartsWith(data, 0x7B, 0x5C, 0x72, 0x74, 0x66))
			{
				encoding = Latin();
				detected = TypeId.it_RTF;
				return encoding.GetString(data);
			}
			Encoding declared = DeclaredCharset(data);
			if (declared != null)
			{
				encoding = declared;
				detected = TypeId.it_Ansi;
				return declared.GetString(data);
			}
			try
			{
				encoding = new UTF8Encoding(false, true);
				string text = encoding.GetString(data);
				detected = IsAscii(data) ? TypeId.it_Ascii : TypeId.it_Utf8;
				return text;
			}
			catch (DecoderFallbackException)
			{
				encoding = Latin();
				detected = TypeId.it_Ansi;
				return encoding.GetString(data);
			}
		}

		private static bool IsAscii(byte[] data)
		{
			foreach (byte b in data)
			{
				if (b > 0x7F)
				{
					return false;
				}
			}
			return true;
		}

		private static readonly Regex CharsetPattern = new Regex(@"charset\s*=\s*[""']?([A-Za-z0-9_\-:.]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		private static Encoding DeclaredCharset(byte[] data)
		{
			string head = Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 2048));
			if (head.IndexOf('<') < 0)
			{
				return null;
			}
			Match m = CharsetPattern.Match(head);
			if (!m.Success)
			{
				return null;
			}
			try
			{
				return Encoding.GetEncoding(m.Groups[1].Value);
			}
			catch (ArgumentException)
			{
				return null;
			}
			catch (NotSupportedException)
			{
				return null;
			}
		}

		private static Encoding Latin()
		{
			try
			{
				return Encoding.GetEncoding(1252);
			}
			catch (Exception)
			{
				return Encoding.GetEncoding(28591);
			}
		}

		/// <summary>
		/// The visible text of an HTML page: scripts, styles and comments left out, block elements
		/// on lines of their own, entities decoded, image alt texts kept.
		/// </summary>
		internal static string FromHtml(string html)
		{
			HtmlDocument doc = new HtmlDocument();
			doc.OptionFixNestedTags = true;
			doc.LoadHtml(html);
			StringBuilder sb = new StringBuilder(html.Length / 2 + 16);
			AppendText(doc.DocumentNode, sb);
			return Regex.Replace(sb.ToString(), @"[ \t]*\n[ \t\n]*\n", "\n\n").Trim();
		}

		private static void AppendText(HtmlNode node, StringBuilder sb)
		{
			switch (node.NodeType)
			{
				case HtmlNodeType.Comment:
					return;
				case HtmlNodeType.Text:
					string text = HtmlEntity.DeEntitize(((HtmlTextNode)node).Text);
					sb.Append(Regex.Replace(text, @"\s+", " "));
					return;
			}
			string name = node.Name.ToLowerInvariant();
			if (name == "script" || name == "style" || name == "noscript")
			{
				return;
			}
			if (name == "img")
			{
				string alt = node.GetAttributeValue("alt", null);
				if (!String.IsNullOrEmpty(alt))
				{
					sb.Append(' ').Append(HtmlEntity.DeEntitize(alt)).Append(' ');
				}
				return;
			}
			bool block = IsBlock(name);
			if (block || name == "br")
			{
				sb.Append('\n');
			}
			foreach (HtmlNode child in node.ChildNodes)
			{
				AppendText(child, sb);
			}
			if (block)
			{
				sb.Append('\n');
			}
			else if (name == "td" || name == "th")
			{
				sb.Append(' ');
			}
		}

		private static bool IsBlock(string name)
		{
			switch (name)
			{
				case "p": case "div": case "tr": case "li": case "ul": case "ol": case "table":
				case "h1": case "h2": case "h3": case "h4": case "h5": case "h6": case "title":
				case "blockquote": case "pre": case "hr": case "body": case "head": case "dl": case "dt": case "dd":
				case "section": case "article": case "header": case "footer": case "address":
					return true;
			}
			return false;
		}

		/// <summary>
		/// The text of an RTF document: groups that hold no text (font tables, pictures, \* groups)
		/// dropped, \par as line breaks, \'hh and \uN characters decoded.
		/// </summary>
		internal static string FromRtf(string rtf)
		{
			StringBuilder sb = new StringBuilder(rtf.Length / 2);
			Encoding ansi = Latin();
			int skipDepth = -1;
			int depth = 0;
			int i = 0;
			int ucSkip = 1;
			while (i < rtf.Length)
			{
				char c = rtf[i];
				if (c == '{')
				{
					depth++;
					i++;
					if (skipDepth < 0 && i + 1 < rtf.Length && rtf[i] == '\\' && rtf[i + 1] == '*')
					{
						skipDepth = depth;
					}
					continue;
				}
				if (c == '}')
				{
					if (depth == skipDepth)
					{
						skipDepth = -1;
					}
					depth--;
					i++;
					continue;
				}
				if (c == '\\')
				{
					i++;
					if (i >= rtf.Length)
					{
						break;
					}
					char n = rtf[i];
					if (n == '\\' || n == '{' || n == '}')
					{
						if (skipDepth < 0) sb.Append(n);
						i++;
						continue;
					}
					if (n == '\'')
					{
						if (i + 2 < rtf.Length && skipDepth < 0)
						{
							int code;
							if (Int32.TryParse(rtf.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out code))
							{
								sb.Append(ansi.GetString(new byte[] { (byte)code }));
							}
						}
						i += 3;
						continue;
					}
					if (!Char.IsLetter(n))
					{
						i++;
						continue;
					}
					int start = i;
					while (i < rtf.Length && Char.IsLetter(rtf[i]))
					{
						i++;
					}
					string word = rtf.Substring(start, i - start);
					int numStart = i;
					if (i < rtf.Length && (rtf[i] == '-' || Char.IsDigit(rtf[i])))
					{
						i++;
						while (i < rtf.Length && Char.IsDigit(rtf[i]))
						{
							i++;
						}
					}
					string number = rtf.Substring(numStart, i - numStart);
					if (i < rtf.Length && rtf[i] == ' ')
					{
						i++;
					}
					if (skipDepth >= 0)
					{
						continue;
					}
					switch (word)
					{
						case "fonttbl": case "colortbl": case "stylesheet": case "info": case "pict": case "object": case "header": case "footer":
							skipDepth = depth;
							break;
						case "par": case "line": case "row":
							sb.Append('\n');
							break;
						case "tab": case "cell":
							sb.Append('\t');
							break;
						case "uc":
							Int32.TryParse(number, out ucSkip);
							break;
						case "u":
							int u;
							if (Int32.TryParse(number, out u))
							{
								sb.Append((char)(u < 0 ? u + 65536 : u));
								// The characters that stand in for \u in older readers are skipped.
								for (int k = 0; k < ucSkip && i < rtf.Length; k++)
								{
									if (rtf[i] == '\\' && i + 1 < rtf.Length && rtf[i + 1] == '\'')
									{
										i += 4;
									}
									else
									{
										i++;
									}
								}
							}
							break;
					}
					continue;
				}
				if (c != '\r' && c != '\n' && skipDepth < 0)
				{
					sb.Append(c);
				}
				i++;
			}
			return sb.ToString().Trim();
		}
	}
}

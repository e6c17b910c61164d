/*
 * Streams one stored email body to the browser. Page_Load checks the ID (an int) and ConnectionID
 * (a Guid) query values, then checks the Guid against the configured store databases. Display then
 * fetches the first chunk of the body and picks the text or HTML path. Both paths wrap that chunk
 * in a SlidingStream whose NeedData and NeedSize events call back into this page for more bytes
 * and the total length. Those callbacks use the messageId, connectionId, emailRetrieval and
 * fullSize fields, so Display must set them first.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Web.UI;
using BradaTro.Ada.Security;

namespace BradaTro.Web
{
	public class MailBody : Page
	{
		/// <summary>
		/// Trace category
		/// </summary>
		private const string _cat = "messagebody";

		/// <summary>
		/// Maximum size of memory chunk which isn't belonging to Large Object Heap (LOH)
		/// </summary>
		int MAX_NON_LOH = 80 * 1024;
		private CSHelper settings;

		/// <summary>
		/// Message ID
		/// </summary>
		int messageId;

		/// <summary>
		/// Connection ID (store id)
		/// </summary>
		Guid connectionId;

		/// <summary>
		/// Holds the length reported by the first GetBodyStream call; ss_NeedSize gives it to the
		/// SlidingStream as the total body size.
		/// </summary>
		long fullSize;
		/// <summary>
		/// Created in Display and reused by ss_NeedData for every later chunk of the same message.
		/// </summary>
		global::Store.Core.EmailMessageRetrieval emailRetrieval;
		
		/// <summary>
		/// Drops any buffered output, writes the message HTML-encoded, and ends the response, so no
		/// page output follows it.
		/// </summary>
		public void DisplayWarningMessage(string message)
		{
			this.Response.Clear();
			this.Response.Write(HttpUtility.HtmlEncode(message));
			this.Response.End();
		}

		/// <summary>
		/// A LocalizedException is shown with its event log ID and localized text; any other
		/// exception is shown with its raw Message in the generic format.
		/// </summary>
		public void DisplayException(Exception se)
		{
			LANDETRO.Common.LocalizedException locex = se as LANDETRO.Common.LocalizedException;

			string message;

			if (locex != null)
				message = String.Format(ResourceHelper.Common.ErrorFormat, locex.GetMessageEventLogID(), locex.GetLocalizedMessage());
			else
				message = String.Format(ResourceHelper.Common.ErrorUnknownFormat, se.Message);

			DisplayWarningMessage( message );
		}

		/// <summary>
		/// Copies in 1024-byte steps until Read returns 0; neither stream is closed here.
		/// </summary>
		private void WriteStream(Stream inStream, Stream outStream)
		{
			byte[] buffer = new byte[1024];

			System.Diagnostics.Trace.WriteLine("Writing started", _cat);

			int read = inStream.Read(buffer, 0, buffer.Length);

			while (read > 0)
			{
				outStream.Write(buffer, 0, read);
				read = inStream.Read(buffer, 0, buffer.Length);
			}

			System.Diagnostics.Trace.WriteLine("Done", _cat);
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("Loading. SessionID: " + Session.SessionID + ", user:" + User.Identity.Name + ", ip:" + Request.UserHostAddress,  _cat);

			//prepare & check input
			this.settings = new CSHelper(base.Context);
			// A missing or empty ID, a non-numeric value such as "abc", or one too large for Int32
			// all end with the same InvalidID warning.
			string id = Request.QueryString["ID"];

			if (id == null || id == "")
			{
				DisplayWarningMessage(ResourceHelper.Common.InvalidID);
				return;
			}

			try
			{
				messageId = Convert.ToInt32(id);
			}
			catch
			{
				DisplayWarningMessage(ResourceHelper.Common.InvalidID);
				return;
			}

			string connectionIdStr = Request.QueryString["ConnectionID"];

			if (connectionIdStr == null || connectionIdStr == "")
			{
				DisplayWarningMessage(ResourceHelper.Common.InvalidID);
				return;
			}

			try
			{
				// Any string the Guid constructor rejects is reported with the same InvalidID text
				// as a bad message ID.
				connectionId = new Guid(connectionIdStr);
			}
			catch
			{
				DisplayWarningMessage(ResourceHelper.Common.InvalidID);
				return;
			}

			bool printMode = false;

			// Only the exact lowercase value "true" turns on print mode; the same holds for
			// noimages below.
			if (this.Page.Request.QueryString["print"] == "true")
				printMode = true;

			bool removeImages = false;

			if (this.Page.Request.QueryString["noimages"] == "true")
				removeImages = true;

			System.Diagnostics.Trace.WriteLine("MessageID: " + messageId +", connection:" + connectionId, _cat);

			try
			{
				bool correctConnectionGuid = false;
				// Guid.ToString() yields lowercase hyphenated text, so the match ignores case in
				// case database Guids are stored in upper case.
				foreach (BradaTro.CS.Database databse in settings.Store.Databases)
					if (databse.Guid.Equals(connectionId.ToString(), StringComparison.InvariantCultureIgnoreCase))
					{
						correctConnectionGuid = true;
						break;
					}

				if (!correctConnectionGuid)
				{
					// ArgumentException is not a LocalizedException, so this is shown through
					// ErrorUnknownFormat.
					this.DisplayException(new ArgumentException(ResourceHelper.Common.ErrorInvalidConnectionGuid, "value"));
					return;
				}

				// cp is optional; DisplayText and DisplayHtml each pick their own default when it
				// is missing.
				string destCodePage = Request.QueryString["cp"];
				this.Display(destCodePage, printMode, removeImages);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: " + ex.Message, _cat);
				this.DisplayException(ex);
			}
		}

		private void Display(string destCodePage, bool printMode, bool removeImages)
		{
			using (AdaCallContext ctx = AdaCallContext.Enter(false))
            {
				System.Diagnostics.Trace.WriteLine("Connecting to Store", _cat);

				emailRetrieval = global::Store.Core.EmailMessageRetrieval.CreateInstance();

				//check size

				int maxLength = MAX_NON_LOH;

				global::Store.Dal.Elements.Email.Body body;
				byte[] buffer;

				using (AuditWrapper auditWrapper = new AuditWrapper(this.Context, this.ViewState, false))
				{
					// Asks for at most maxLength bytes from offset 0; maxLength comes back through
					// ref and is taken as the full body size.
					buffer = emailRetrieval.GetBodyStream(connectionId, messageId, 0, ref maxLength, out body);

					System.Diagnostics.Trace.WriteLine("Size: " + maxLength + ", type: " + body.Type, _cat);

					fullSize = maxLength;

					// For an Empty body nothing is written to the response here.
					if (body.Type != global::Store.Dal.Elements.Email.BodyType.Empty)
					{
						//get stream

						Response.Buffer = false;
						Response.Clear();

						string sourceCodePage = body.Charset;

						// A missing charset is read as windows-1252, and the label "unicode" is
						// treated as utf-8.
						if (sourceCodePage == null || sourceCodePage == "")
							sourceCodePage = "windows-1252";
						if (sourceCodePage == "unicode")
							sourceCodePage = "utf-8";

						System.Diagnostics.Trace.WriteLine("Source encoding: " + sourceCodePage, _cat);

						// Any body type other than Html goes through the plain text path.
						if (body.Type == global::Store.Dal.Elements.Email.BodyType.Html)
							this.DisplayHtml(buffer, sourceCodePage, destCodePage, printMode, removeImages);
						else
							this.DisplayText(buffer, sourceCodePage, destCodePage, printMode);
					}
				}
			}
		}

		/// <summary>
		/// Renders text as HTML: each block is decoded with the source encoding, HTML-encoded, and
		/// has its line breaks and spacing turned into markup.
		/// </summary>
		private void DisplayText(byte[] initialBuffer, string sourceCodePage, string destCodePage, bool printMode)
		{
			System.Diagnostics.Trace.WriteLine("Writing plain data", _cat);

			using (Utilities.SlidingStream ss = new BradaTro.Utilities.SlidingStream(initialBuffer))
			{
				ss.NeedData += new BradaTro.Utilities.SlidingStream.NeedDataHandler(this.ss_NeedData);
				ss.NeedSize += new BradaTro.Utilities.SlidingStream.NeedSizeHandler(ss_NeedSize);

				//destination encoding
				if (destCodePage == null || destCodePage == "")
					destCodePage = "utf-8";

				System.Diagnostics.Trace.WriteLine("Destination encoding: " + destCodePage, _cat);

				Response.ContentType = "text/html";

				try
				{
					Response.ContentEncoding = System.Text.Encoding.GetEncoding(destCodePage);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Warning: encoding not supported " + ex.Message, _cat);
					Response.ContentEncoding = System.Text.Encoding.Default;
				}

				Response.Write("<html><head><meta HTTP-EQUIV=\"Content-Type\" Content=\"text-html; charset=" + destCodePage + "\"></head>"  +
					"<body><div style='font-family:monospace'>");

				StreamReader reader;

				try
				{
					reader = new StreamReader(ss, System.Text.Encoding.GetEncoding(sourceCodePage));
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Warning: encoding not supported " + ex.Message, _cat);
					reader = new StreamReader(ss, System.Text.Encoding.Default);
				}

				// 40960 chars is 81920 bytes, which keeps the block off the Large Object Heap.
				char[] block = new char[MAX_NON_LOH/2];

				int read = 0;

				while ((read = reader.Read(block, 0, block.Length)) > 0)
				{
					// Encoding comes before the replacements, so the <BR> and &nbsp; added below
					// are not escaped themselves.
					string enc = this.Server.HtmlEncode(new String(block, 0, read));

					// Example: "a\r\nb" becomes "a<BR>b"; if \r were replaced first, it would give
					// "a<BR><BR>b".
					enc = enc.Replace("\r\n", "<BR>");	//this replacement must be first
					enc = enc.Replace("\r", "<BR>");
					enc = enc.Replace("\n", "<BR>");
					enc = enc.Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; ");
					// Only space pairs are replaced, so three spaces become "&nbsp;&nbsp; " and
					// the line can still wrap.
					enc = enc.Replace("  ", "&nbsp;&nbsp;");

					Response.Output.Write(enc);
				}

				Response.Write("</div></body></html>");
			}

			System.Diagnostics.Trace.WriteLine("Done", _cat);
			Response.Flush();
		}

		/// <summary>
		/// Without a cp value the output keeps the source code page, so CPStream has no conversion
		/// to make.
		/// </summary>
		private void DisplayHtml(byte[] initialBuffer, string sourceCodePage, string destCodePage, bool printMode, bool removeImages)
		{
			System.Diagnostics.Trace.WriteLine("Writing html data", _cat);

			Response.ContentType = "text/html";

			using (Utilities.SlidingStream ss = new BradaTro.Utilities.SlidingStream(initialBuffer))
			{
				ss.NeedData += new BradaTro.Utilities.SlidingStream.NeedDataHandler(this.ss_NeedData);
				ss.NeedSize += new BradaTro.Utilities.SlidingStream.NeedSizeHandler(ss_NeedSize);

				// An unknown charset or code page is read and written as Encoding.Default, as in DisplayText.
				try
				{
					// Only checks that the name resolves; if it does not, the Default encoding's
					// WebName is used, which CPStream is then given as the source.
					System.Text.Encoding.GetEncoding(sourceCodePage);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Warning: encoding not supported " + ex.Message, _cat);
					sourceCodePage = System.Text.Encoding.Default.WebName;
				}

				//destination encoding
				if (destCodePage == null || destCodePage == "")
					destCodePage = sourceCodePage;

				System.Diagnostics.Trace.WriteLine("Destination encoding: " + destCodePage, _cat);

				Response.ContentType = "text/html";
				try
				{
					Response.ContentEncoding = System.Text.Encoding.GetEncoding(destCodePage);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Warning: encoding not supported " + ex.Message, _cat);
					Response.ContentEncoding = System.Text.Encoding.Default;
					// Keeps the name passed to CPStream equal to the encoding actually set on the
					// response.
					destCodePage = Response.ContentEncoding.WebName;
				}

				try
				{
					// CPStream converts from the source to the destination code page as it writes
					// to the response output stream.
					using (Utilities.CPStream converter = new BradaTro.Utilities.CPStream(Response.OutputStream, sourceCodePage, destCodePage))
					{
						this.WriteHtmlData(ss, converter, printMode, removeImages);
					}
				}
				catch (Exception ex)
				{
					// Streaming errors are only traced; the client keeps whatever output was
					// already written.
					System.Diagnostics.Trace.WriteLine("Error: stream failed, message: " + ex.Message, _cat);
				}
			}

			System.Diagnostics.Trace.WriteLine("Done", _cat);
		}

		long ss_NeedSize(object source)
		{
			return fullSize;
		}

		/// <summary>
		/// Fetches up to count bytes at position and copies them into buffer at bufferOffset. It
		/// returns the number of bytes copied; 0 is returned when the store gives no data.
		/// </summary>
		int ss_NeedData(object source, byte[] buffer, long position, int bufferOffset, int count)
		{
			int getLength = count;
			byte[] data;
			global::Store.Dal.Elements.Email.Body body;
			using (AuditWrapper auditWrapper = new AuditWrapper(this.Context, this.ViewState, false))
			{
				data = emailRetrieval.GetBodyStream(connectionId, messageId, (int) position, ref getLength, out body);
			}

			if (data != null && data.Length > 0)
			{
				data.CopyTo(buffer, bufferOffset);
				return data.Length;
			}
			else
				return 0;
		}

		private void WriteHtmlData(Stream source, Stream destination, bool printMode, bool removeImages)
		{
			// The noScrubber setting "true" sends the HTML without filtering.
			if (ConfigurationManager.AppSettings["noScrubber"] == "true")
			{
				System.Diagnostics.Trace.WriteLine("Warning: Scrubber is disabled. Output will not be filtered", _cat);
				this.WriteStream(source, destination);
			}
			else
			{
				bool illegalContent = false;
				
				// Print wins over noimages: if both flags are set, Print mode is used.
				Code.ScrubberMode scrubberMode = printMode ? Code.ScrubberMode.Print : (removeImages ? Code.ScrubberMode.NoImages : Code.ScrubberMode.Normal);

				using (Code.ScrubHelper scrubber = new BradaTro.Web.Code.ScrubHelper(scrubberMode))
				{
					base.Response.BufferOutput = true;
					// When ScrubStream returns false, the rest of the source is copied as it is
					// through WriteStream.
					if (!scrubber.ScrubStream(source, destination, out illegalContent))
					{
						System.Diagnostics.Trace.WriteLine("Warning: Scrubber failed, try direct", _cat);
						this.WriteStream(source, destination);
					}

					base.Response.Flush();
				}
			}
		}
	}
}

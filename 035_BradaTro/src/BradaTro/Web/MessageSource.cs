/*
 * Streams the stored source of one archived email to the browser as a file download, in .eml or
 * .msg form. Page_Load validates the ID, ConnectionID, Size and type query values, matches the
 * connection GUID against the store's database list to find a database name, and then calls
 * FillData. FillData fetches the message in pieces from EmailMessageRetrieval and logs an audit
 * download entry. It sets the content type and a file name from GetFileName, then writes each
 * piece to the response, inflating it on the server when the stored data is compressed and the
 * client did not ask for it compressed. Failures are written as HTML-encoded text with status 500
 * through DisplayWarningMessage.
 */
#region Using directives.
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Text;

using LANDETRO.Common;
using Store.Core;
using Store.Dal.Elements.Email;
using BradaTro.Ada.Security;
using BradaTro.Ada.Services;
using BradaTro.Ada.Elements;
using Store.Audit;
using BradaTro.CS;
using BradaTro.Exceptions;
using BradaTro.Utilities;
#endregion

namespace BradaTro.Web
{
    /// <summary>
    /// Returns the source of an email.
    /// </summary>
    public class MessageSource : System.Web.UI.Page
    {
        /// <summary>
        /// Trace category passed with every Trace.WriteLine call on this page.
        /// </summary>
        private const string _cat = "messagesource";

        /// <summary>
        /// Parsed from the ID query value in Page_Load and used for every store call and for the
        /// download name.
        /// </summary>
        private int messageId;
        /// <summary>
        /// Parsed from the ConnectionID query value; it selects the database and is part of the
        /// default file name.
        /// </summary>
        private Guid connectionId;
        /// <summary>
        /// Name of the database whose GUID matched connectionId; it is passed to the audit entries.
        /// </summary>
        private string connectionName;

        /// <summary>
        /// Taken from the optional Size query value and left at 0 when that value is missing or not
        /// numeric. FillData sends Content-Length only when this is above zero, and for non-eml
        /// formats overwrites it with the size the store reports.
        /// </summary>
        private int messageSize;

		CSHelper settings;

        /// <summary>
        /// Chosen from the type query value; FillData switches it to eml when the store rejects the
        /// requested format, which also changes the content type and file extension.
        /// </summary>
        private MessageFormat messageType;

        /// <summary>
        /// Drops anything already buffered, writes only the HTML-encoded text with status 500, and
        /// ends the response so no page output follows.
        /// </summary>
        public void DisplayWarningMessage(string message)
        {
            this.Response.StatusCode = 500;
            this.Response.Clear();
            this.Response.Write( HttpUtility.HtmlEncode( message ) );
            this.Response.End();
        }

        /// <summary>
        /// A LocalizedException contributes its event-log ID and localized text to the common error
        /// format; any other exception contributes only its Message through the unknown-error
        /// format.
        /// </summary>
        public void DisplayException(Exception se)
        {
            string message;

            if (se is LocalizedException)
            {
                LocalizedException ex = (LocalizedException)se;
                message = String.Format(ResourceHelper.Common.ErrorFormat, ex.GetMessageEventLogID(), ex.GetLocalizedMessage());
            }
            else
            {
                message = String.Format(ResourceHelper.Common.ErrorUnknownFormat, se.Message);
            }

            DisplayWarningMessage(message);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Logs session, user name and client address before any validation, so rejected
            // requests are traced too.
            System.Diagnostics.Trace.WriteLine("Loading. SessionID: " + Session.SessionID + ", user:" + User.Identity.Name + ", ip:" + Request.UserHostAddress, _cat);

			// Created per request from the HTTP context; its Store.Databases list is what the
			// connection GUID is matched against below.
			settings = new CSHelper(Context);

            // ID as string
            string messageIdStr = Request.QueryString["ID"];
            // A missing or empty ID stops the request before any store access.
            if (messageIdStr == null || messageIdStr == "")
            {
                DisplayWarningMessage(ResourceHelper.Common.InvalidID);
                return;
            }

            try
            {
                // Convert.ToInt32 throws on non-numeric or out-of-range text such as abc or
                // 99999999999; the catch turns both into the invalid-ID message.
                messageId = Convert.ToInt32(messageIdStr);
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
                // The Guid constructor throws on text that is not a GUID, which is reported with
                // the same invalid-ID message.
                connectionId = new Guid(connectionIdStr);
            }
            catch
            {
                DisplayWarningMessage(ResourceHelper.Common.InvalidID);
                return;
            }

            // The return value is ignored, so a bad Size simply leaves messageSize at 0.
            int.TryParse(Request.QueryString["Size"], out messageSize);

            // Only the exact, case-sensitive value msg selects the msg format; any other value, or
            // none, means eml.
            switch (Request.QueryString["type"])
            {
                case "msg":
                    messageType = MessageFormat.msg;
                    break;
                default:
                    messageType = MessageFormat.eml;
                    break;
            }

            System.Diagnostics.Trace.WriteLine("MessageID: " + messageId + ", connection:" + connectionId + ", requested type: " + messageType, _cat);

            try
            {
                bool found = false;
				// GUIDs are compared as text, ignoring case, so a database's Guid string matches
				// only if it has the same hyphenated, brace-free layout that Guid.ToString
				// produces.
				foreach(Database db in settings.Store.Databases) {
                    if (db.Guid.Equals(connectionId.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        connectionName = db.DatabaseName;
                        found = true;
                        break;
                    }
                }

                // An unknown GUID is reported through DisplayException, and nothing is fetched.
                if (!found)
                {
                    DisplayException(new ArgumentException(ResourceHelper.Common.ErrorInvalidConnectionGuid, "value"));
                    return;
                }
                
                FillData();
            }
            catch (Exception ex)
            {
                // Errors from the database lookup or from FillData end here and are shown as error
                // text.
                System.Diagnostics.Trace.WriteLine("Error: " + ex, _cat);
                DisplayException(ex);
            }
        }

        /// <summary>
        /// Default name is the message ID, an underscore, the connection GUID and an extension
        /// matching messageType, e.g. 42_ followed by the GUID and .eml. Only download=manual tries
        /// to build the name from the subject.
        /// </summary>
        private string GetFileName()
        {
            string ext;
            switch (messageType)
            {
                case MessageFormat.msg:
                    ext = ".msg";
                    break;
                default:
                    ext = ".eml";
                    break;
            }

            // Any value other than manual, including none, keeps the ID-based name and avoids a
            // second store call.
            if (Request.QueryString["download"] != "manual")
            {
                return messageId + "_" + connectionId + ext;
            }

            // Manual download - attempt to get a subject.
            try
            {
                System.Diagnostics.Trace.WriteLine("Get subject", _cat);

                EmailMessageRetrieval retrieval = EmailMessageRetrieval.CreateInstance();
                // The message is loaded again just to read its subject; any failure here falls
                // back to the ID-based name in the catch.
                global::Store.Dal.Elements.Email.Message msg = retrieval.GetMessage(connectionId, messageId);

                // Trims the subject and turns characters that are special in file names or header
                // values into underscores, e.g. Re: Q1/Q2? becomes Re_ Q1_Q2_.
                string subject = msg.Subject.Trim()
                                            .Replace(':', '_')
                                            .Replace('/', '_')
                                            .Replace('\\', '_')
                                            .Replace('?', '_')
											.Replace(':', '_')
											.Replace('*', '_')
											.Replace('&', '_')
											.Replace('"', '_')
											.Replace('\'', '_')
											.Replace('{', '_')
											.Replace('}', '_')
											.Replace('[', '_')
											.Replace(']', '_')
											.Replace('<', '_')
											.Replace('>', '_')
											.Replace('|', '_');

                // Not exactly necessary, but it helps pre-viewing the file on internet explorer
                // since it doesn't like long filenames.
                if (subject.Length > 35)
                {
                    // Truncation happens before URL encoding, so the final encoded name can be
                    // longer than 35 characters.
                    subject = subject.Substring(0, 35);
                }

                // An empty subject gets the page's localized Untitled text instead.
                if (string.IsNullOrEmpty(subject.Trim()))
                {
                    System.Diagnostics.Trace.WriteLine("No subject set for msgID: " + messageId + ", setting it to untitled for download", _cat);
                    subject = ResourceHelper.GetString(this, "Untitled");
                }

                // UrlEncode writes spaces as plus signs; turning them back into spaces keeps names
                // readable, e.g. Weekly report gives Weekly report.eml, while other reserved
                // characters stay percent-encoded.
                return HttpUtility.UrlEncode(subject).Replace('+', ' ') + ext;
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine("Warning getting subject: " + x.Message, _cat);
                return messageId + "_" + connectionId + ext;
            }
        }

        /// <summary>
        /// The first GetSourceStream call reads from offset 0 with an 80 KB request, and size comes
        /// back as the full stored size, since the remaining byte count is derived from it. The
        /// loop then requests further pieces from the running offset until nothing remains or the
        /// client disconnects.
        /// </summary>
        private void FillData()
        {
            // Every store call below runs inside this call-context scope, which is disposed when
            // FillData returns or throws.
            using (AdaCallContext.Enter(false))
            {
            	System.Diagnostics.Trace.WriteLine("Connecting to Store", _cat);
	            EmailMessageRetrieval retrieval = EmailMessageRetrieval.CreateInstance();

	            // 80 KB is both the first request size and the loop's threshold; when more than
	            // that remains, each later request asks for up to 200 KB.
	            int bufferSize = 80*1024;
	            int maxBufferSize = 200*1024;

	            byte[] messageData = null;
	            int size = bufferSize;
                
	            bool decompress = false;

                // Created before the fetch so the outer finally disposes it even when the fetch or
                // the write fails.
                AuditWrapper audit = new AuditWrapper(Context, ViewState); 
	            try
	            {
		            Source sourceInfo;
                try
                {
		            messageData = retrieval.GetSourceStream(connectionId, messageId, 0, ref size, messageType, out sourceInfo);
                }
                catch (DataStoreCoreException dsEx)
                {
                    // Retries without a format argument and sets messageType to eml, so the
                    // headers, file name and later piece requests match the data actually
                    // returned.
                    System.Diagnostics.Trace.WriteLine("Warning: This message type is not supported, reverting to default. " + dsEx, _cat);
                    messageType = MessageFormat.eml;
		            messageData = retrieval.GetSourceStream(connectionId, messageId, 0, ref size, out sourceInfo);
                }

		            // Compressed data is passed on as stored only for eml; any other format clears
		            // the flag below and takes the store's size as messageSize.
		            if (sourceInfo.Compressed)
		            {
			            decompress = true;
		            }

		            if (messageType != MessageFormat.eml)
		            {
			            decompress = false;
			            messageSize = size;
		            }

		            System.Diagnostics.Trace.WriteLine("Size: " + size + ", compressed: " + sourceInfo.Compressed, _cat);

		            // No data or a zero size is treated as a missing message; the exception
		            // reaches Page_Load's catch and is shown as error text.
		            if ((messageData == null)
			            || (size == 0)
			            || (messageData.Length == 0))
		            {
			            throw new ArgumentException("Email not found", "value");
		            }

                    // A request carrying a BulkExport header is logged as a DLP action with a
                    // webservice source, and any other request as a database download. Both
                    // entries record the message ID and size.
                    if( Request.Headers[ "BulkExport" ] != null ) {
                        audit.LogDLPAction(AuditAction.Download, connectionId, connectionName, null, null, true, "id", messageId, "size", size, "source", "webservice");
                    } else {      
                        audit.LogDBAction(AuditAction.Download, connectionId, connectionName, null, true, "id", messageId, "size", size);
                    }

		            System.Diagnostics.Trace.WriteLine("Writing data", _cat);

		            // With buffering off each piece reaches the client as it is written; Clear
		            // removes any page output before the binary body.
		            Response.Buffer = false;
		            Response.Clear();

		            // Both formats are sent as attachments; only the content type differs.
		            switch (messageType)
		            {
			            case MessageFormat.msg:
                            Response.ContentType = "application/msoutlook";
                            Response.AddHeader("Content-Disposition", "attachment; filename=" + GetFileName());
				            break;
			            default:
                            Response.ContentType = "message/rfc822";
                            Response.AddHeader("Content-Disposition", "attachment; filename=" + GetFileName());
				            break;
		            }

		            bool forceDecompress = false;
		            if (decompress)
		            {
			            // A client whose Accept-Encoding contains xgzip gets the stored compressed
			            // bytes with a gzip Content-Encoding header. Any other client gets them
			            // inflated on the server through InflaterOutputStream.
			            string header = Request.Headers.Get("Accept-Encoding");
			            if (header != null && header.IndexOf("xgzip") >= 0)
			            {
				            Response.AppendHeader("Content-Encoding", "gzip");
				            forceDecompress = false;
			            }
			            else
			            {
				            forceDecompress = true;
			            }
		            }

		            Stream outputStream = null;
		            InflaterOutputStream iOutStream = null;
		            try
		            {
			            if (forceDecompress)
			            {
				            System.Diagnostics.Trace.WriteLine("Decompression required", _cat);
				            // Bytes written to this wrapper are inflated on their way to the
				            // response stream; the inner finally disposes it.
				            iOutStream = new InflaterOutputStream(Response.OutputStream, true);
				            outputStream = iOutStream;
			            }
			            else
			            {
				            System.Diagnostics.Trace.WriteLine("Decompression is not required", _cat);
				            outputStream = Response.OutputStream;
			            }

			            if (messageSize > 0 && !forceDecompress)
			            {
				            // Content-Length is the stored size. It is left out when the server
				            // decompresses, since the bytes sent can exceed it.
				            Response.AppendHeader("Content-Length", size.ToString());
			            }

			            // Send the first response back
			            outputStream.Write(messageData, 0, messageData.Length);

			            // After the first piece, remaining is the total minus what was sent, and
			            // offset is where the next request starts. For example, a 300 KB message
			            // whose first piece is 80 KB leaves 220 KB, starting at offset 80 KB.
			            int remaining = size - messageData.Length;
			            int offset = messageData.Length;

			            while (remaining > 0)
			            {
				            // Stops streaming once the browser has gone; both finally blocks still
				            // dispose the inflater and the audit wrapper.
				            if (!Response.IsClientConnected)
					            return;

				            // More than 80 KB left asks for 200 KB; otherwise exactly the
				            // remaining count is requested.
				            if (remaining > bufferSize)
				            {
					            size = maxBufferSize;
				            }
				            else
				            {
					            size = remaining;
				            }
				            messageData = retrieval.GetSourceStream(connectionId, messageId, offset, ref size, messageType, out sourceInfo);

				            if ((messageData != null) && (messageData.Length > 0))
				            {
					            outputStream.Write(messageData, 0, messageData.Length);
				            }

				            offset = offset + messageData.Length;
				            remaining = size - offset;
			            }

			            System.Diagnostics.Trace.WriteLine("Source transfered", _cat);

			            // Pushes out anything still held by the inflater or the response stream
			            // before the request ends.
			            outputStream.Flush();
		            }
		            finally
		            {
                        if (iOutStream != null) iOutStream.Dispose();
                    }
	            }
                finally
	            {
	                if (audit != null) audit.Dispose();
	            }
            }
        }
    }
}

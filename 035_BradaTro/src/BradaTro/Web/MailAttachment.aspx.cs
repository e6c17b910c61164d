/*
 * Streams a single attachment of an archived message to the browser as a file download. Page_Load
 * reads the message id, the database connection Guid and the attachment id from the query string,
 * and rejects any missing or unparsable value with a localized text reply and status 500. It then
 * resolves the connection Guid to a database name from the store settings. FillData fetches the
 * attachment in chunks, records an OpenAttachment audit entry, and writes each chunk unbuffered,
 * announcing the total length as Content-Length.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using LANDETRO.Common.Web.Localization;
using LANDETRO.Common;
using BradaTro.Ada.Security;
using BradaTro.CS;
using Store.Audit;
namespace BradaTro.Web
{
	public class MailAttachment : Page
	{
		// Logging category
		private const string _cat = "attachment";
		#region Fields
		private int messageId;
		private Guid connectionId;
		private string connectionName;
		private int attachmentId;
		private CSHelper settings;

		//Resources displayed in this page (displayed with the help
		//of the StringsProvider control)
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		#endregion

		#region Exceptions
		/// <summary>
		/// Discards any partial output, writes the HTML-encoded message under status 500, then ends
		/// the response so nothing written later reaches the client.
		/// </summary>
		public void DisplayWarningMessage(string message)
		{
			Response.StatusCode = 500;
			Response.Clear();
			Response.Write(HttpUtility.HtmlEncode(message));
			Response.End();
		}

		/// <summary>
		/// Localized exceptions show their event-log id and localized text through ErrorFormat;
		/// every other exception shows only its Message through ErrorUnknownFormat.
		/// </summary>
		public void DisplayException(Exception se)
		{
			
			if (se is LocalizedException)
			{
				LocalizedException ex = se as LocalizedException;
				this.DisplayWarningMessage(string.Format(ResourceHelper.Common.ErrorFormat, 
					ex.GetMessageEventLogID(), ex.GetLocalizedMessage()));
				return;
			}
			else
				DisplayWarningMessage(string.Format(ResourceHelper.Common.ErrorUnknownFormat,se.Message));
		}
		#endregion

		#region Page events
		protected void Page_Load(object sender, EventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("Loading. user:" + User.Identity.Name + ", ip:" + Request.UserHostAddress, _cat);

			StringsProvider1.BeginInit(); //init the component 
			StringsProvider1.EndInit(); //end initialization 

			this.settings = new CSHelper(this.Context);

			//Parse query string ID parameter
			string qsID = Request.QueryString["ID"];
			// A missing or empty value and a non-numeric or out-of-range one (Convert.ToInt32
			// throws for "abc" or "99999999999") all produce the same InvalidID reply; the
			// ConnectionID and aid checks below follow this pattern.
			if(qsID == null || qsID == "")
			{
				this.DisplayWarningMessage(StringsProvider1.GetString(this,"InvalidID"));
				return;
			}
			
			try
			{
				this.messageId = Convert.ToInt32(qsID);
			}
			catch
			{
				this.DisplayWarningMessage(StringsProvider1.GetString(this,"InvalidID"));
				return;
			}

			//Parse query string ConnectionID parameter
			string qsConnectionID = Request.QueryString["ConnectionID"];
			if(qsConnectionID == null || qsConnectionID == "")
			{
				this.DisplayWarningMessage(StringsProvider1.GetString(this,"InvalidID"));
				return;
			}

			try
			{
				// Text the Guid constructor cannot parse, such as "abc", throws and is also
				// reported as InvalidID.
				this.connectionId = new Guid(qsConnectionID);
			}
			catch
			{
				this.DisplayWarningMessage(StringsProvider1.GetString(this,"InvalidID"));
				return;
			}

			//Parse query string AID parameter
			string qsAID = Request.QueryString["aid"];
			if(qsAID == null || qsAID == "")
			{
				this.DisplayWarningMessage(StringsProvider1.GetString(this,"InvalidID"));
				return;
			}
			
			try
			{
				this.attachmentId = Convert.ToInt32(qsAID);
			}
			catch
			{
				this.DisplayWarningMessage(StringsProvider1.GetString(this,"InvalidID"));
				return;
			}

			System.Diagnostics.Trace.WriteLine("MessageID: " + this.messageId + ", connection:" + this.connectionId + ", attid:" + this.attachmentId, _cat);
			
			//Retrieve the real name of the attached database
			try
			{
				bool bFound = false;

				foreach(Database db in settings.Store.Databases)
				{
					// Guid.ToString() gives the hyphenated form without braces, so a database
					// matches only when its stored Guid string has that form; letter case is
					// ignored. In this class the matched name is used only for the audit entry.
					if(db.Guid.Equals(this.connectionId.ToString(), StringComparison.InvariantCultureIgnoreCase)) 
					{
						this.connectionName = db.DatabaseName;
						bFound = true;
						break;
					}
				}

				if(!bFound)
				{
					DisplayException(new ArgumentException(StringsProvider1.GetString("ErrorInvalidConnectionGuid"),"value"));
					return;
				}

				//Stream the requested attachment to the client
				FillData();
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: " + ex, _cat);
				this.DisplayException(ex);
			}
		}
		#endregion

		#region Utility functions
		private void FillData()
		{
			// The call context is disposed in the outer finally, after the audit wrapper, so it
			// spans every store call and the audit write.
			AdaCallContext context = AdaCallContext.Enter(false);
			try
			{
				System.Diagnostics.Trace.WriteLine("Connecting to Store", _cat);
				global::Store.Core.EmailMessageRetrieval emailRetrieval = global::Store.Core.EmailMessageRetrieval.CreateInstance();

				//Attachment chunk sizes
				int smallAttSize = 5 * 16384;
				// smallAttSize is 81920 bytes: the first request size and also the threshold above
				// which 204800-byte chunks are requested.
				int normalAttSize = 200 * 1024;
				
				Byte[] binAtt = null;
				
				// attSize goes in as the requested chunk length; the code below treats its value
				// after each call as the attachment's total size, using it for Content-Length and
				// for the remaining count.
				int attSize = smallAttSize;
				string filename;

				AuditWrapper wrapper = new AuditWrapper(this.Context, this.ViewState);
				try 
				{
					//Don't load the whole file in memory. Get part of the attachment at a time and send it back to the client
					binAtt = emailRetrieval.GetAttachmentStream(this.connectionId, this.messageId, this.attachmentId,0,ref attSize,out filename);


					System.Diagnostics.Trace.WriteLine("Size: " + attSize + ", filename: " + filename, _cat);

					#region Audit stream attachment
					// The audit entry is written before any data is sent, using the size reported
					// by the first call.
					wrapper.LogDBAction(AuditAction.OpenAttachment, this.connectionId, this.connectionName, null, true,
						"id", this.messageId,
						"aid", this.attachmentId,
						"size", attSize,
						"fname", filename);
					#endregion

					// Path separators, wildcard, quote, brace, bracket and the other listed
					// characters become underscores before the name goes into the header.
					string fName = filename.Trim().Replace(':','_').Replace('/','_').Replace('\\','_').
						Replace('?','_').Replace(':','_').Replace('*','_').Replace('&','_').
						Replace('\"','_').Replace('\'','_').Replace('{','_').Replace('}','_').Replace('[','_').Replace(']','_');

					// UrlEncode turns spaces into '+'; turning them back keeps spaces readable, so
					// "my report?.pdf" becomes "my report_.pdf".
					string decoded_fName = HttpUtility.UrlEncode(fName).Replace('+',' ');

					System.Diagnostics.Trace.WriteLine("Writing data", _cat);

					//Send the attachment in parts, without buffering the response
					Response.Buffer = false;
					Response.Clear();
					Response.ContentType = "application/octet-stream";
					Response.AddHeader("Content-Disposition", "attachment; filename=" + decoded_fName);

					// An empty or missing first chunk ends the response with a zero
					// Content-Length; the audit entry has already been written at this point.
					if (binAtt == null || attSize == 0 || binAtt.Length == 0)
					{
						System.Diagnostics.Trace.WriteLine("Warning: attachment not found", _cat);
						Response.AppendHeader("Content-Length", "0");
						Response.Flush();
						return;
					}

					Response.AppendHeader("Content-Length", attSize.ToString());
					Response.BinaryWrite(binAtt);

					//Get the rest of the attachment part by part
					int remainOfStreamSize = attSize - binAtt.Length;
					int alreadyReadSize = binAtt.Length;

					while(remainOfStreamSize > 0)
					{
						//check if browser is still connected, if not => kill script/thread
						if(!Response.IsClientConnected)
						{
							return;
						}

						if(remainOfStreamSize > smallAttSize)
						{
							attSize = normalAttSize;
						}
						else
						{
							attSize = remainOfStreamSize;
						}

						binAtt = emailRetrieval.GetAttachmentStream(this.connectionId, this.messageId, this.attachmentId,alreadyReadSize,ref attSize,out filename);
						
						if(binAtt != null && binAtt.Length > 0)
						{
							Response.BinaryWrite(binAtt);   
						}
						else
						{
							// An empty chunk ends the loop early; what was sent so far is flushed
							// below.
							System.Diagnostics.Trace.WriteLine("Warning: attachment chunk not returned", _cat);
							break;
						}
						
						alreadyReadSize = alreadyReadSize + binAtt.Length;

						// attSize again holds the total after the call, so the remainder is
						// recomputed from it rather than decremented.
						remainOfStreamSize = attSize - alreadyReadSize;  
					}		
				}
				finally
				{
					if (wrapper != null)
					{
						wrapper.Dispose();
					}
				}

				System.Diagnostics.Trace.WriteLine("Attachment transfered", _cat);
				Response.Flush();
			}
			finally
			{
				if (context != null)
				{
					context.Dispose();
				}
			}
		}

		#endregion
	}
}

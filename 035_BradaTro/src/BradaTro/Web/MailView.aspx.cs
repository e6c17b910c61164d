/*
 * Shows one archived email message, chosen by a numeric "ID" and a connection GUID in the query
 * string, and hosts side panels for internet headers, the conversation thread, forwarding, red and
 * black labels, not-spam marking and deletion. Page_Load checks the query string and finds the
 * connection among the store's databases. On the first, non-postback request it calls Refresh,
 * which loads and audits the message, binds the address and attachment lists and registers the
 * startup scripts that draw labels, folders and the body. Later AJAX requests and button postbacks
 * do not reload the message. They rely instead on ThreadId, ThreadIndex, InetMessageID and
 * spamTagId, which are kept in ViewState. Within one request, the fetched message, tags and tag
 * ids are cached in fields, so label, folder and spam checks share a single fetch.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Net.Mail;
using System.Configuration;
using System.Web;
using System.Web.UI.WebControls;
using System.Diagnostics;
using LANDETRO.Common;
using LANDETRO.Common.Web.Localization;
using BradaTro.Ada.Security;
using BradaTro.CS;
using BradaTro.WebServices;
using BradaTro.Web.Code;
using BradaTro.Web.UserControls;

using Store.Core;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using Store.Audit;
using Address = Store.Dal.Elements.Email.Address;
using AddressType = Store.Dal.Elements.Email.AddressType;
using Tag = Store.Dal.Elements.Tag;
using TagType = Store.Dal.Elements.TagType;

namespace BradaTro.Web
{
	#region MailView
	public class MailView : System.Web.UI.Page
	{		
		#region "Web Controls"
		/// <summary>
		/// Print mode gives this element the "mailviewBodyPrint" CSS class.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlGenericControl Body;
		protected System.Web.UI.HtmlControls.HtmlForm form1;

		//toolbar
		protected System.Web.UI.WebControls.PlaceHolder plhToolbar;
		protected System.Web.UI.WebControls.Image imgViewHeaders;
		protected System.Web.UI.WebControls.Image imgConversation;
		protected System.Web.UI.WebControls.Image imgLabels_black;
		protected System.Web.UI.WebControls.Image imgLabels_red;
		protected System.Web.UI.WebControls.Image imgRestore;
		/// <summary>
		/// Refresh sets its onclick to open source.aspx for this message in the top window. That
		/// URL gets "&amp;type=msg" only when the ForceMsgDownload setting is "true".
		/// </summary>
		protected System.Web.UI.WebControls.Image imgDownload;
		/// <summary>
		/// Refresh sets its onclick to the same source.aspx link as imgDownload, always with
		/// "&amp;type=msg" at the end.
		/// </summary>
		protected System.Web.UI.WebControls.Image imgDownloadMsg;
		/// <summary>
		/// Refresh sets its onclick to reopen this page in a new window with print=force, which
		/// Page_Load treats as print mode.
		/// </summary>
		protected System.Web.UI.WebControls.Image imgPrint;
		/// <summary>
		/// Refresh wires this image to run the body script without the noimages flag, so the body
		/// reloads with its images.
		/// </summary>
		protected System.Web.UI.WebControls.Image imgShowImages;
		/// <summary>
		/// ShowSPAMWarningPanel makes this visible. The client script in unmarkSPAMscript later
		/// removes the cell with id tdNotSPAM.
		/// </summary>
		protected System.Web.UI.WebControls.PlaceHolder plhNotSPAMButton;
		protected System.Web.UI.WebControls.Image imgNotSPAM;
		/// <summary>
		/// Hidden unless the EnableDelete app setting is exactly "true".
		/// </summary>
		protected System.Web.UI.WebControls.PlaceHolder plhDeleteButton;
		protected System.Web.UI.WebControls.Image imgDeleteEmail;

		//panels
		protected System.Web.UI.WebControls.PlaceHolder plhPanels;
		/// <summary>
		/// OnInit may redirect its callback URL. The label and spam handlers queue client scripts
		/// on it through ResponseScripts.
		/// </summary>
		protected Telerik.WebControls.RadAjaxPanel AjaxPanel1;
		/// <summary>
		/// Title of the side panel currently shown. Page_Load sets it to the headers title, and
		/// each Show...Panel method overwrites it.
		/// </summary>
		protected System.Web.UI.WebControls.Label txtPanel;
		protected Telerik.WebControls.AjaxLoadingPanel LoadingPanel1;		
		protected System.Web.UI.WebControls.Image imgLoading;
		protected System.Web.UI.WebControls.Panel InnerPanel;

		//conversations
		protected System.Web.UI.WebControls.PlaceHolder plhConversations;
		protected System.Web.UI.WebControls.Label txtWarningConversations;
		/// <summary>
		/// ShowConversationPanel moves this control within InnerPanel and binds it to the stored
		/// thread values.
		/// </summary>
		protected BradaTro.Web.UserControls.Conversations ConversationsList;

		//headers
		protected System.Web.UI.WebControls.PlaceHolder plhHeaders;
		protected System.Web.UI.WebControls.Label txtWarningHeaders;
		protected System.Web.UI.WebControls.Label txtHeaders;

		//send
		protected System.Web.UI.WebControls.PlaceHolder plhSend;
		protected System.Web.UI.WebControls.Label txtWarningSend;		
		protected System.Web.UI.WebControls.Label txtSendLabel;
		protected System.Web.UI.WebControls.TextBox txtEmail;
		protected System.Web.UI.WebControls.CustomValidator emailValidator;
		protected System.Web.UI.WebControls.Label txtInvalidEmail;		
		protected System.Web.UI.WebControls.RequiredFieldValidator emailReqValidator;
		protected System.Web.UI.WebControls.Label txtEmailMissing;
		protected System.Web.UI.WebControls.Button butSend;
		protected System.Web.UI.WebControls.Label txtSentOk;

		// red labels
		protected System.Web.UI.WebControls.PlaceHolder plhRedLabelsManage;
		protected System.Web.UI.WebControls.Label lblWarningRedLabel;
		protected System.Web.UI.WebControls.Label lblAvailableRedLabels;
		protected System.Web.UI.WebControls.TextBox txtNewRedLabel;
		/// <summary>
		/// Labels the user could still assign. Items added here carry the label text as both text
		/// and value, so btnAddRedLabel_Click reads the text back through Value.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlSelect lstAllRedLabels;
		protected System.Web.UI.WebControls.Button btnAddRedLabel;
		protected System.Web.UI.WebControls.Button btnRemoveRedLabel;
		protected System.Web.UI.WebControls.Label lblAssignedRedLabels;
		/// <summary>
		/// Labels already on the message. Each item's value is the tag id, which
		/// btnRemoveRedLabel_Click parses back with int.Parse.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlSelect lstAssignedRedLabels;

		// black labels
		protected System.Web.UI.WebControls.PlaceHolder plhBlackLabelsManage;
		protected System.Web.UI.WebControls.Label lblWarningBlackLabel;
		protected System.Web.UI.WebControls.Label lblAvailableBlackLabels;
		protected System.Web.UI.WebControls.TextBox txtNewBlackLabel;
		/// <summary>
		/// Same role as lstAllRedLabels, for LABEL tags.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlSelect lstAllBlackLabels;
		protected System.Web.UI.WebControls.Button btnAddBlackLabel;
		protected System.Web.UI.WebControls.Button btnRemoveBlackLabel;
		protected System.Web.UI.WebControls.Label lblAssignedBlackLabels;
		/// <summary>
		/// Same role as lstAssignedRedLabels: each item's value is the tag id that
		/// btnRemoveBlackLabel_Click parses.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlSelect lstAssignedBlackLabels;

		//delete
		protected System.Web.UI.WebControls.PlaceHolder plhDelete;
		protected System.Web.UI.WebControls.Label txtWarningDelete;
		protected System.Web.UI.WebControls.Label txtDeleteLabel;
		protected System.Web.UI.WebControls.Button butDelete;
		protected System.Web.UI.WebControls.Button butCancel;

		//mark as not spam
		protected PlaceHolder plhNotSPAM;
		protected Label lblWarningMarkNotSPAM;
		protected Label lblMarkNotSPAM;
		protected Button btnMarkNotSPAM;
		protected Button btnSPAMCancel;				

		// basic informationw
		protected System.Web.UI.WebControls.Label txtWarning;
		protected System.Web.UI.WebControls.Label txtSubject;		
		protected System.Web.UI.WebControls.Label txtSender;
		protected System.Web.UI.WebControls.Label txtOnBehalf;
		protected System.Web.UI.WebControls.Label txtSender2;
		protected System.Web.UI.WebControls.Label txtToLabel;
		protected System.Web.UI.WebControls.Repeater repTo;
		protected System.Web.UI.WebControls.PlaceHolder plhCC;
		protected System.Web.UI.WebControls.Label txtCCLabel;
		protected System.Web.UI.WebControls.Repeater repCC;
		protected System.Web.UI.WebControls.PlaceHolder plhBcc;
		protected System.Web.UI.WebControls.Label txtBccLabel;
		protected System.Web.UI.WebControls.Repeater repBcc;
		protected System.Web.UI.WebControls.Label txtSentOnLabel;
		protected System.Web.UI.WebControls.Label txtSentOn;
		protected System.Web.UI.WebControls.Label txtArchivedOnLabel;
		protected System.Web.UI.WebControls.Label txtArchivedOn;
		protected Label lblUniqueIDHeader;
		/// <summary>
		/// Shows the uniqueId string built in Page_Load.
		/// </summary>
		protected Label lblUniqueID;
		protected System.Web.UI.HtmlControls.HtmlTableRow plhLabels;
		protected System.Web.UI.WebControls.Label txtLablesLabel;
		protected System.Web.UI.HtmlControls.HtmlGenericControl repLabels;
		protected System.Web.UI.HtmlControls.HtmlTableRow plhFolders;
		protected System.Web.UI.WebControls.Label txtFoldersLabel;
		protected System.Web.UI.HtmlControls.HtmlGenericControl repFolders;	

		//attachments
		protected System.Web.UI.WebControls.PlaceHolder plhAttachments;
		protected System.Web.UI.WebControls.Label txtAttachemntsLabel;
		protected System.Web.UI.WebControls.Repeater repAttachments;	

		//body
		protected System.Web.UI.WebControls.Label lblSPAMAttention;				
		/// <summary>
		/// Holds the iframe body used in normal viewing. Print mode hides it and shows
		/// plhInlineBody instead.
		/// </summary>
		protected System.Web.UI.WebControls.PlaceHolder plhIframeBody;
		/// <summary>
		/// GetShowBodyScript writes the loading image into this element's contentWindow, so it must
		/// render as a frame element.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlGenericControl ContentDiv;
		protected System.Web.UI.WebControls.PlaceHolder plhInlineBody;
		/// <summary>
		/// In print mode its ClientID is passed to the client DisplayBody function together with
		/// the body URL.
		/// </summary>
		protected System.Web.UI.WebControls.Panel pnlBody;
		/// <summary>
		/// Source of every localized string on the page. OnInit runs its BeginInit/EndInit pair
		/// before any lookup.
		/// </summary>
		protected StringsProvider StringsProvider1;

		#endregion
		/// <summary>
		/// Category passed to most Trace.WriteLine calls in this page.
		/// </summary>
		private const string _cat = "messageview";
		// Object used to retrieve email information through the web service
		private CSHelper settings;
		// Email unique ID
		private int messageId;
		// SPAM tag ID 
		private int spamTagId;
		// Connection guid - connection name
		private Guid connectionId;
		/// <summary>
		/// DatabaseName of the connection matched in Page_Load. Audit log entries use it next to
		/// the connection GUID.
		/// </summary>
		private string connectionName;
		/// <summary>
		/// Set by FormatLabels or CheckMessageHasSPAMTag when the spam tag is among the assigned
		/// tags. It is not persisted, so on a postback it starts false again.
		/// </summary>
		private bool containedTagForSPAM = false;
		/// <summary>
		/// True when the query string has a "print" key with any value, including an empty one.
		/// </summary>
		private bool printMode;
		/// <summary>
		/// Gets / Sets the threadId of the message being displayed
		/// it is stored in the viewstate
		/// </summary>
		public int ThreadId
		{
			// A value stored in ViewState wins over the field, so a postback still sees the thread
			// id that Refresh saved on the first request. With neither set, it returns 0.
			get
			{
				if ( ViewState["ThreadId"] != null )
				{
					threadId = (int)ViewState["ThreadId"];
				}
				return ( threadId );
			}
			set
			{
				// Writing to both places keeps the field in step with ViewState for the rest of
				// this request.
				ViewState["ThreadId"] = value;
				threadId= value;
			}
		}
		/// <summary>
		/// Backing field for ThreadId. Its value holds only for the current request; ViewState
		/// carries it across postbacks.
		/// </summary>
		private int threadId;
		/// <summary>
		/// Gets / Sets the threadIndex of the message being displayed
		/// it is stored in the viewstate
		/// </summary>
		public string ThreadIndex
		{
			// Works like ThreadId. It returns null when neither ViewState nor the field holds a
			// value.
			get
			{
				if ( ViewState["ThreadIndex"] != null )
				{
					threadIndex = ( string )ViewState["ThreadIndex"];
				}
				return ( threadIndex );
			}
			set
			{
				ViewState["ThreadIndex"] = value;
				threadIndex = value;
			}
		}
		/// <summary>
		/// Backing field for ThreadIndex, filled from the message's DuplicateThreadIndex in
		/// Refresh.
		/// </summary>
		private string threadIndex;
		/// <summary>
		/// Gets / Sets the InetMessageId of the message being displayed
		/// it is stored in the viewstate
		/// </summary>
		public string InetMessageID
		{
			// Works like ThreadId. Label add and remove handlers pass this value to the audit log,
			// because they never load the message.
			get
			{
				if ( ViewState["InetMessageID"] != null )
				{
					inetMessageID = ( string )ViewState["InetMessageID"];
				}
				return ( inetMessageID );
			}
			set
			{
				ViewState["InetMessageID"] = value;
				inetMessageID = value;
			}
		}
		/// <summary>
		/// Backing field for InetMessageID.
		/// </summary>
		private string inetMessageID;
		
		/// <summary>
		/// Format template that Page_Load replaces with the finished id. Type "eml", a connection
		/// GUID and message 42 give "eml:", then the GUID text, then "42", with no separator
		/// between GUID and number.
		/// </summary>
		private string uniqueId = "{0}:{1}{2}";
		/// <summary>
		/// Default type prefix for uniqueId. It is replaced by the lower-cased MessageType of the
		/// matched database.
		/// </summary>
		private string msgType = "eml";

		#region "Auxiliar Methods"

		/// <summary>
		/// Method to display a warning message
		/// </summary>
		/// <param name="message">Warning message to display</param>
		public void DisplayWarningMessage(string message)
		{
			// The text is HTML-encoded because Label writes its Text into the page unencoded.
			txtWarning.Text = HttpUtility.HtmlEncode(message);
			txtWarning.Visible = true;
		}

		/// <summary>
		/// Method to format an exception to a sutable warning message
		/// </summary>
		/// <param name="se">Service exception to format</param>
		public void DisplayException(System.Exception se)
		{
			string error;

			// A LocalizedException fills ErrorFormat with its event log id as {0} and its
			// localized message as {1}. Any other exception fills ErrorUnknownFormat with its
			// Message only.
			if (se is LocalizedException)
			{
				LocalizedException spErr = (LocalizedException)se;
				string format = StringsProvider1.GetString(this, "ErrorFormat");
				error = string.Format(format, spErr.GetMessageEventLogID(), spErr.GetLocalizedMessage());
			}
			else
			{				
				string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");
				error = string.Format(format, se.Message);
			}
			DisplayWarningMessage(error);
		}

		#endregion

		/// <summary>
		/// The string provider is initialised before base.OnInit, so controls and Page_Load can
		/// look up strings.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			base.OnInit(e);

			// When an earlier stage of the request stored "original_url" in Context.Items, AJAX
			// callbacks are posted to that URL instead of the current one.
			if (Context.Items["original_url"] != null)
				AjaxPanel1.AjaxUrl = Context.Items["original_url"].ToString();
		}

		protected virtual void Page_Load(object sender, EventArgs e)
		{
			try
			{
				// The panel title and loading text are set on every request, postbacks included.
				imgLoading.AlternateText = StringsProvider1.GetString("/navigation_aspx..Loading");
				txtPanel.Text = StringsProvider1.GetString(txtPanel, "Headers");

				System.Diagnostics.Trace.WriteLine("Loading. user:" + User.Identity.Name + ", ip:" + Request.UserHostAddress, _cat);


				// A new helper is built for each request. Page_Load uses it only to list the
				// store's databases.
				settings = new CSHelper(Context);
				
				//retrieve email "UID" from query string "ID"
				string idValue = Request.QueryString["ID"];
				// A missing or empty ID stops loading with the InvalidID warning. Every later
				// step, Refresh included, is skipped.
				if (idValue == null || idValue.Length == 0)
				{
					DisplayWarningMessage(StringsProvider1.GetString(this, "InvalidID"));
					return;
				}

				try
				{
					// Convert.ToInt32 throws on text that is not a whole number, such as "12a", or
					// that is outside the int range, such as "99999999999". Both cases end in the
					// InvalidID warning.
					messageId = Convert.ToInt32(idValue);
				}
				catch
				{
					DisplayWarningMessage(StringsProvider1.GetString(this, "InvalidID"));
					return;
				}

				//retrieve connection guid from query string
				string connectionValue = null;
				// Keys are matched by suffix, ignoring case, so both "connectionId" and a prefixed
				// key such as "x_ConnectionID" match. When several keys match, the last one in
				// AllKeys wins.
				foreach (string key in Request.QueryString.AllKeys)
				{
					if (key.EndsWith("connectionId", StringComparison.InvariantCultureIgnoreCase))
						connectionValue = Request.QueryString[key];
				}
				if (connectionValue == null || connectionValue.Length == 0)
				{
					DisplayWarningMessage(StringsProvider1.GetString(this, "InvalidID"));
					return;
				}

				try
				{
					// The Guid constructor throws on text that is not in a GUID format, and that
					// failure is reported as InvalidID.
					connectionId = new Guid(connectionValue);
				}
				catch
				{
					DisplayWarningMessage(StringsProvider1.GetString(this, "InvalidID"));
					return;
				}

				// get the connection GUID and the name
				bool found = false;
				try
				{
					// A linear search compares each database's Guid string with the parsed GUID,
					// ignoring case. A failure while listing databases is only traced, and then
					// ends in the not-found warning below.
					foreach (Database dbItem in settings.Store.Databases)
					{
						if (dbItem.Guid.Equals(connectionId.ToString(), StringComparison.InvariantCultureIgnoreCase))
						{
							connectionName = dbItem.DatabaseName;
							msgType = dbItem.MessageType.ToString().ToLower();
							found=true;
							break;
						}
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Warning: get DB list failed: " + ex.Message, _cat);
				}

				// The ArgumentException is not thrown. It is passed straight to DisplayException,
				// which shows it through the ErrorUnknownFormat text.
				if (!found)
				{
					// throwing exception to catch, format and show warning message
					DisplayException(new ArgumentException(StringsProvider1.GetString(this, "ErrorInvalidConnectionGuid"), "value"));
					return;
				}

				// render unique ID
				uniqueId = string.Format(uniqueId, msgType, connectionId.ToString(), messageId.ToString());
				lblUniqueID.Text = uniqueId;

				string printModeQSValue = Request.QueryString["print"];
				// Only the key's presence counts, so "print=false" also turns on print mode.
				if (printModeQSValue != null)
				{
					printMode = true;
				}

				System.Diagnostics.Trace.WriteLine("MessageID: " + messageId + ", connection:" + connectionId, _cat);
				// On postbacks the message is not reloaded. Labels, addresses and body scripts are
				// not rebuilt here, and handlers work from ViewState and the query string.
				if (!this.Page.IsPostBack) Refresh();

				// Print mode hides the toolbar and side panels and shows the inline body, whose
				// script Refresh registered with printMode true.
				if (printMode)
				{
					System.Diagnostics.Trace.WriteLine("Print mode");
					plhToolbar.Visible = false;
					plhPanels.Visible = false;

					plhIframeBody.Visible = false;
					plhInlineBody.Visible = true;

					Body.Attributes["class"] = "mailviewBodyPrint";
				}
				else
				{
					// The flag can be true only when Refresh ran on this request and FormatLabels
					// found the spam tag.
					if (containedTagForSPAM)
					{
						ShowSPAMWarningPanel();
					}
				}

				// The comparison is case-sensitive, so "True" leaves the delete button hidden.
				if (ConfigurationManager.AppSettings["EnableDelete"] == "true")
				{
					System.Diagnostics.Trace.WriteLine("Delete functionality enabled", _cat);
					plhDeleteButton.Visible = true;
				}
			}
			catch (Exception ex)
			{
				// Any error not handled above is traced and shown as a warning. Controls already
				// set in this request keep their values.
				System.Diagnostics.Trace.WriteLine("ERROR: error occured in pageload(). Detail: " + ex, _cat);
				DisplayException(ex);
			}
		}

		/// <summary>
		/// Returns the localized "Empty" text for null or empty input, and the string unchanged
		/// when l is larger than its length. Otherwise it returns the first l characters plus
		/// "...". For example, "Hello" with l = 3 gives "Hel...", and with l = 5 gives "Hello...".
		/// </summary>
		private string StringCut(string s, int l)
		{
			if (string.IsNullOrEmpty(s))
				return StringsProvider1.GetString(this, "Empty");

			if (l > s.Length)
				return s;

			string rv = s.Substring(0, l) + "...";
			return rv;
		}

		/// <summary>
		/// Returns the text as the body of a quoted JavaScript string literal. Quotes, backslashes,
		/// markup characters and control characters are written as \u escapes.
		/// </summary>
		private static string JsStringEscape(string s)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in s)
			{
				if (c == '\\' || c == '"' || c == '\'' || c == '<' || c == '>' || c == '&' || c < ' ' || c == '\u2028' || c == '\u2029')
					sb.AppendFormat("\\u{0:x4}", (int)c);
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Method that reads email message from database and refresh screen
		/// </summary>
		protected void Refresh()
		{
			// Any failure in loading or binding is traced and shown through DisplayException.
			// Controls set before the failure keep their values.
			try
			{
				System.Diagnostics.Trace.WriteLine("Refresh", _cat);
				// Create AdaCallContext attached to current thread
				using (AdaCallContext cc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{
					// Retrieve a EmailMessageRetrieval Instance from Factory
					EmailMessageRetrieval emr = EmailMessageRetrieval.CreateInstance();
					// The audit wrapper is disposed as soon as the message has been fetched and
					// the access logged.
					using (AuditWrapper auditobj = new AuditWrapper(Context, ViewState))
					{
						System.Diagnostics.Trace.WriteLine(String.Format("INFO: Getting message, msgID:{0} connectionId:{1}", messageId.ToString(), connectionId.ToString()), _cat);
						// emailMessage is reused when an earlier call in this request already
						// fetched it.
						if (emailMessage == null)
						{
							emailMessage = emr.GetMessage(connectionId, messageId);
						}
						
						System.Diagnostics.Trace.WriteLine("INFO: Logging action in Auditing", _cat);
						// The access is logged as Print in print mode and as View otherwise, with
						// the message's internet id and numeric id.
						auditobj.LogDBAction(printMode == true ? AuditAction.Print : AuditAction.View, connectionId, connectionName, emailMessage.InetMessageId, true, "id", messageId);
					}

					// Populate .aspx page with retrieved values
					ThreadId = emailMessage.ThreadId;
					ThreadIndex = emailMessage.DuplicateThreadIndex;
					InetMessageID = emailMessage.InetMessageId;

					// The title is cut to 95 characters before HTML-encoding, so an entity is
					// never split by the cut.
					txtSubject.Text = HttpUtility.HtmlEncode(emailMessage.Subject);
					Page.Title = HttpUtility.HtmlEncode(StringCut(emailMessage.Subject, 95));

					List<Address> fromList = new List<Address>();
					List<Address> sentOnBehalfOfList = new List<Address>();
					List<Address> toList = new List<Address>();
					List<Address> ccList = new List<Address>();
					List<Address> bccList = new List<Address>();
					List<Address> replyToList = new List<Address>();
					// Addresses are sorted by Type. From and Sender feed the sender line, To and
					// CC their repeaters, ETo the Bcc repeater, and Unknown its own list. Any
					// other type is dropped.
					if (emailMessage.AddressCollection != null)
						foreach (Address adr in emailMessage.AddressCollection)
						{
							switch (adr.Type)
							{
								case AddressType.From:
									fromList.Add(adr);
									break;
								case AddressType.Sender:
									sentOnBehalfOfList.Add(adr);
									break;
								case AddressType.To:
									toList.Add(adr);
									break;
								case AddressType.CC:
									ccList.Add(adr);
									break;
								case AddressType.ETo:
									bccList.Add(adr);
									break;
								case AddressType.Unknown:
									replyToList.Add(adr);
									break;
							}
						}
					System.Diagnostics.Trace.WriteLine(String.Format("INFO: Reading From List:{0}", fromList.Count.ToString()), _cat);
					// With a Sender address, that address is shown first and the From address is
					// shown as txtSender2 next to the on-behalf text. Without one, From is shown
					// alone. Only the first address of each list is used.
					if (fromList.Count > 0)
					{
						if (sentOnBehalfOfList.Count == 0)
						{
							txtSender.Text = HttpUtility.HtmlEncode(fromList[0].DisplayName);
							txtSender.ToolTip = HttpUtility.HtmlEncode(fromList[0].Email);
						}
						else
						{
							txtSender.Text = HttpUtility.HtmlEncode(sentOnBehalfOfList[0].DisplayName);
							txtSender.ToolTip = HttpUtility.HtmlEncode(sentOnBehalfOfList[0].Email);
							txtOnBehalf.Visible = true;
							txtSender2.Visible = true;
							txtSender2.Text = HttpUtility.HtmlEncode(fromList[0].DisplayName);
							txtSender2.ToolTip = HttpUtility.HtmlEncode(fromList[0].Email);
						}
					}
					else
					{
						// A message without a From address shows an empty sender.
						txtSender.Text = "";
					}

					// The To repeater is bound even when the list is empty. The CC and BCC
					// sections are hidden when their lists are empty.
					repTo.DataSource = toList;
					repTo.DataBind();

					System.Diagnostics.Trace.WriteLine(String.Format("INFO: Reading CC List:{0}", ccList.Count.ToString()), _cat);
					if (ccList.Count > 0)
					{
						plhCC.Visible = true;
						repCC.DataSource = ccList;
						repCC.DataBind();
					}
					else
					{
						plhCC.Visible = false;
					}

					System.Diagnostics.Trace.WriteLine(String.Format("INFO: Reading BCC List:{0}", bccList.Count.ToString()), _cat);
					if (bccList.Count > 0)
					{
						plhBcc.Visible = true;
						repBcc.DataSource = bccList;
						repBcc.DataBind();
					}
					else
					{
						plhBcc.Visible = false;
					}

					// "F" is the full date and time pattern of the current culture.
					txtSentOn.Text = (emailMessage.SentDate.ToString("F"));
					txtArchivedOn.Text = (emailMessage.ArchivedDate.ToString("F"));

					List<SimpleAttachment> tmp = new List<SimpleAttachment>();
					StringDictionary inlineImages = new StringDictionary();
					// The attachment list is built only when ShowInlineImages is "true". Otherwise
					// tmp stays empty and the attachments section is hidden, even for messages
					// with attachments.
					bool showInlineImages = ConfigurationManager.AppSettings["ShowInlineImages"] == "true";								
					if (showInlineImages && emailMessage.AttachmentCollection != null)
					{
						System.Diagnostics.Trace.WriteLine(String.Format("INFO: Reading Attachments List:{0}", emailMessage.AttachmentCollection.Length.ToString()), _cat);
						for (int i = 0; i < emailMessage.AttachmentCollection.Length; i++)
						{
							global::Store.Dal.Elements.Email.Attachment attachment = emailMessage.AttachmentCollection[i];
							SimpleAttachment simpleAttachment = new SimpleAttachment();

							string format = "{0} ({1})";
							string size;
							// The limits are 1,048,576 − 25,600 = 1,022,976 bytes for megabytes
							// and 1,024 − 25 = 999 bytes for kilobytes. For example, 1,000 bytes
							// is 0.977 KB, which rounds to 1 KB. 1,023,000 bytes goes to MBFormat
							// as about 0.976. 500 bytes uses bytesFormat.
							if (attachment.Size > 1024*1024-25*1024)
								size = string.Format(ResourceHelper.Common.MBFormat, attachment.Size / (1024.0 * 1024.0));
							else if (attachment.Size > 1024-25)
								size = string.Format(ResourceHelper.Common.KBFormat, (int)Math.Round(attachment.Size / (1024.0), MidpointRounding.AwayFromZero));
							else
								size = string.Format(ResourceHelper.Common.bytesFormat, attachment.Size);

							// The file name and size text are encoded together, because the
							// repeater shows FileName as it is.
							simpleAttachment.FileName = HttpUtility.HtmlEncode(string.Format(format, attachment.FileName, size));

							string link;
							// The attachment's position i in AttachmentCollection is sent as
							// "aid". The seqGuid parameter is added only when ViewState holds a
							// seqGuid.
							if (this.ViewState["seqGuid"] != null)
							{
								string qs = "~/attachment.aspx?id={0}&connectionId={1}&aid={2}&seqGuid={3}";
								link = string.Format(qs, messageId, connectionId, i, (Guid)this.ViewState["seqGuid"]);
							}
							else 
							{
								string qs = "~/attachment.aspx?id={0}&connectionId={1}&aid={2}";
								link = string.Format(qs, messageId, connectionId, i);
							}
							// ApplyAppPathModifier adapts the "~/" path for the application, and
							// resolving against Request.Url gives an absolute link that also works
							// inside the body iframe.
							simpleAttachment.Url = new Uri(Request.Url, Response.ApplyAppPathModifier(link)).AbsoluteUri;

							tmp.Add(simpleAttachment);

							//inline image pre-requisites are needed to show the body in an iframe
							if (!string.IsNullOrEmpty(attachment.ContentId) || !string.IsNullOrEmpty(attachment.ContentLocation))
							{
								// get content Id
								string id;
								if (!string.IsNullOrEmpty(attachment.ContentId))
								{
									if (attachment.ContentId.StartsWith("<") && attachment.ContentId.EndsWith(">"))
									{
										id = "cid:" + attachment.ContentId.Remove(attachment.ContentId.Length - 1, 1).Remove(0, 1);
									}
									else
									{
										id = "cid:" + attachment.ContentId;
									}
								}
								else
								{
									id = attachment.ContentLocation;
								}


								// debug
								if (id != null)
								{
									System.Diagnostics.Trace.WriteLine(String.Format("INFO: Content ID:{0}", id), _cat);
								}
								else
								{
									System.Diagnostics.Trace.WriteLine(String.Format("INFO: Content ID:{0}", "NULL"), _cat);
								}


								// StringDictionary lower-cases keys, so "cid:IMG1" is stored as
								// "cid:img1". Two ids that differ only by case share one entry,
								// and the later attachment's URL wins.
								string url=simpleAttachment.Url;
								// register the attachment url in the page, so that it can be to replace the content id in the html when the body loaded
								inlineImages[id] = url;
							}
						}
					}

					System.Diagnostics.Trace.WriteLine(String.Format("INFO: Attachment List:{0}", tmp.Count.ToString()), _cat);
					if (tmp.Count > 0)
					{
						plhAttachments.Visible = true;
						repAttachments.DataSource = tmp;
						repAttachments.DataBind();
					}
					else
					{
						plhAttachments.Visible = false;
					}


					// Building the labels script also runs FormatLabels, which sets
					// containedTagForSPAM and the spam tag id for Page_Load to act on.
					string labelsScript = GetLabelsScript();
					if (labelsScript != null)
					{
						System.Diagnostics.Trace.WriteLine("INFO: GettingLabelsScript...", _cat);
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("INFO: GettingLabelsScript = NULL", _cat);
					}
					this.Page.ClientScript.RegisterStartupScript(typeof(string), "labels", labelsScript, true);

					// FormatFolders may fetch the message itself, but here it finds emailMessage
					// already loaded.
					string foldersScript = GetFoldersScript();
					if (foldersScript != null)
					{
						System.Diagnostics.Trace.WriteLine("INFO: GetFoldersScript...", _cat);
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("INFO: GetFoldersScript = NULL", _cat);
					}
					this.Page.ClientScript.RegisterStartupScript(typeof(string), "folders", GetFoldersScript(), true);

					StringBuilder keyList = null;
					StringBuilder urlList = null;
					keyList = new StringBuilder();
					urlList = new StringBuilder();
					// Keys and URLs are appended in the same pass, so position n in one array
					// pairs with position n in the other.
					foreach (string key in inlineImages.Keys)
					{
						keyList.AppendFormat("\"{0}\",", JsStringEscape(key));
						urlList.AppendFormat("\"{0}\",", JsStringEscape(inlineImages[key]));
					}

					//remove trailling comma
					if (keyList.Length > 0)
					{
						keyList.Remove(keyList.Length - 1, 1);
						urlList.Remove(urlList.Length - 1, 1);
					}

					//asuming we have to add the images
					this.Page.ClientScript.RegisterArrayDeclaration("inlineImagesKeys", keyList.ToString());
					this.Page.ClientScript.RegisterArrayDeclaration("inlineImagesUrls", urlList.ToString());

					string typeString="";
					// When the setting is "true", the plain download link also asks source.aspx
					// for the msg type.
					bool forceMsg=ConfigurationManager.AppSettings["ForceMsgDownload"] == "true";
					if (forceMsg)
					{
						typeString="&type=msg";
						System.Diagnostics.Trace.WriteLine("INFO: Forcing message type", _cat);
					}

					// The seqGuid variants add the stored GUID to the download and print links.
					// The other branch builds the same links without it.
					if (this.ViewState["seqGuid"] != null)
					{
						System.Diagnostics.Trace.WriteLine("Setting urls for sequel Server", _cat);
						string url;
						url = "javascript:window.open('source.aspx?id={0}&connectionId={1}&download=manual&seqGuid={2}{3}', '_top')";
						imgDownload.Attributes["onclick"] = string.Format(url, messageId, connectionId, (Guid)this.ViewState["seqGuid"], typeString);
						url = "javascript:window.open('source.aspx?id={0}&connectionId={1}&download=manual&seqGuid={2}{3}&type=msg', '_top')";
						imgDownloadMsg.Attributes["onclick"] = string.Format(url, messageId, connectionId, (Guid)this.ViewState["seqGuid"], typeString);
						url = "javascript:window.open('mailview.aspx?id={0}&connectionId={1}&print=force&seqGuid={2}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')";
						imgPrint.Attributes["onclick"] = string.Format(url, messageId, connectionId, (Guid)this.ViewState["seqGuid"]);
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("Setting urls for NON sequel Server", _cat);
						string url;
						url = "javascript:window.open('source.aspx?id={0}&connectionId={1}&download=manual{2}', '_top')";
						imgDownload.Attributes["onclick"] = string.Format(url, messageId, connectionId, typeString);
						url = "javascript:window.open('source.aspx?id={0}&connectionId={1}&download=manual{2}&type=msg', '_top')";
						imgDownloadMsg.Attributes["onclick"] = string.Format(url, messageId, connectionId, typeString);
						url = "javascript:window.open('mailview.aspx?id={0}&connectionId={1}&print=force', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')";
						imgPrint.Attributes["onclick"] = string.Format(url, messageId, connectionId);
					}
					String urlFormat = "javascript:{0}";
					// Passing removeImages false builds the same iframe script as the initial
					// load, but with a body URL that does not contain noimages=true.
					imgShowImages.Attributes["onclick"] = string.Format(urlFormat, GetShowBodyScript(false, false));

					// The first display always asks for the body without images. The user must
					// click imgShowImages to load them.
					ShowBody(printMode, true);
				}  //using
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error in Refresh(). Details: " + ex.Message, _cat);
				DisplayException(ex);
			}
		}

		/// <summary>
		/// Method that shows the email message
		/// </summary>
		/// <param name="printMode">Wheter shows for print or not</param>
		protected void ShowBody(bool printMode, bool removeImages)
		{
			// The script is registered under the fixed key "ShowBody", so only the first
			// registration in a request is rendered.
			Page.ClientScript.RegisterStartupScript(typeof(string), "ShowBody", GetShowBodyScript(printMode, removeImages), true);
		}

		/// <summary>
		/// Method that returns the script to show the email message
		/// </summary>
		/// <param name="printMode">Wheter shows for print or not</param>
		protected string GetShowBodyScript(bool printMode, bool removeImages)
		{
			// Print mode passes pnlBody's ClientID and a body URL with cp=utf-8 and print=true to
			// the client DisplayBody function.
			if (printMode)
			{
				const string url = "body.aspx?id={0}&connectionId={1}&cp=utf-8&print=true";
				string bodyUrl = string.Format(url, messageId, connectionId);

				const string script = "DisplayBody({0},'{1}');";
				string html = string.Format(script, pnlBody.ClientID, bodyUrl);

				return html;
			}
			else
			{
				string url;
				// removeImages adds noimages=true to the body request.
				if (removeImages)
					url = "body.aspx?id={0}&connectionId={1}&noimages=true";
				else
					url = "body.aspx?id={0}&connectionId={1}";
				string bodyUrl = string.Format(url, messageId, connectionId);

				//workaround to give IE6 and 7 some time to display the preloader, before calling DisplayBodyIFrame
				const string script = "window.setTimeout(\"document.getElementById('{0}').contentWindow.document.writeln('<img src=Img/loading6.gif border=0>')\",10);window.setTimeout(\"DisplayBodyIFrame('{1}')\",500);";

				string html = string.Format(script, ContentDiv.ClientID, bodyUrl);

				return html;
			}
		}            
			
		protected void AjaxPanel1_AjaxRequest(object sender, Telerik.WebControls.AjaxRequestEventArgs e)
		{
			// Every panel is hidden first, so at most one panel shows after the switch. An unknown
			// argument leaves them all hidden.
			plhConversations.Visible = false;
			plhHeaders.Visible = false;
			plhSend.Visible = false;
			plhRedLabelsManage.Visible = false;
			plhBlackLabelsManage.Visible = false;
			plhDelete.Visible = false;
			plhNotSPAM.Visible = false;

			System.Diagnostics.Trace.WriteLine("AjaxRequest: " + e.Argument, _cat);
			switch (e.Argument)
			{
				case "HeadersPanel":
					ShowHeadersPanel();
					break;
				case "ConversationsPanel":
					ShowConversationPanel();
					break;
				case "RedLabelsPanel":
					ShowRedLabelsPanel();
					break;
				case "BlackLabelsPanel":
					ShowBlackLabelsPanel();
					break;
				case "RestorePanel":
					ShowRestorePanel();
					break;
				case "DeletePanel":
					ShowDeletePanel();
					break;
				case "MarkNotSPAMPanel":
					ShowMarkNotSPAMPanel();
					break;	
			}
		}

		private void ShowImages()
		{
			// Registers the same body script that Refresh registers on first load, with images
			// removed.
			ShowBody(false, true);
		}

		private void ShowHeadersPanel()
		{
			txtPanel.Text = StringsProvider1.GetString(txtPanel, "Headers");
			
			// Create AdaCallContext attached to current thread
			using (AdaCallContext cc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
			{
				try
				{
					// Retrieve a EmailMessageRetrieval Instance from Factory
					EmailMessageRetrieval emr = EmailMessageRetrieval.CreateInstance();

					string format = "{0}";

					//get the headers and do all audit
					using (AuditWrapper auditobj = new AuditWrapper(Context, ViewState, false))
					{
						// The headers are HTML-encoded before CRLF pairs become <br/>, so the
						// inserted tags are kept while any markup inside the headers is escaped. A
						// bare LF is not converted.
						txtHeaders.Text = string.Format(format, HttpUtility.HtmlEncode(emr.GetInternetHeaders(connectionId, messageId)).Replace("\r\n","<br/>"));
						plhHeaders.Visible = true;
					}					
				}
				catch (Exception ex)
				{	
					string error;

					if (ex is LocalizedException)
					{
						LocalizedException spErr = (LocalizedException) ex;

						string format = StringsProvider1.GetString(this, "ErrorFormat");

						error = string.Format(format, spErr.GetMessageEventLogID(), spErr.GetLocalizedMessage());
					}
					else
					{
						string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");

						error = string.Format(format, ex.Message);
					}

					// Failures are shown inside the headers panel rather than in the page-level
					// warning.
					txtWarningHeaders.Visible = true;
					txtWarningHeaders.Text = HttpUtility.HtmlEncode(error);
					System.Diagnostics.Trace.WriteLine("Error: " + ex.Message, _cat);
				}	
			}
		}

		private void ShowConversationPanel()
		{
			txtPanel.Text = StringsProvider1.GetString(txtPanel, "Conversation");

			plhConversations.Visible = true;
			ConversationsList.Visible = true;
			               
			try
			{
				// Removing and re-adding moves ConversationsList to the end of InnerPanel's child
				// controls before it is bound.
				this.InnerPanel.Controls.Remove(ConversationsList);
				this.InnerPanel.Controls.Add(ConversationsList);
                ConversationsList.ConnectionId= connectionId.ToString();
				// Thread id and index come from ViewState, because the message is not loaded on
				// this AJAX request.
				ConversationsList.DataBindSingleThread(ThreadId, ThreadIndex);
			}
			catch (Exception ex)
			{	
				string error;

				if (ex is LocalizedException)
				{
					LocalizedException spErr = (LocalizedException) ex;

					string format = StringsProvider1.GetString(this, "ErrorFormat");

					error = string.Format(format, spErr.GetMessageEventLogID(), spErr.GetLocalizedMessage());
				}
				else
				{
					string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");

					error = string.Format(format, ex.Message);
				}

				// Failures are shown in the conversations panel's own warning label.
				txtWarningConversations.Visible = true;
				txtWarningConversations.Text = HttpUtility.HtmlEncode(error);
				System.Diagnostics.Trace.WriteLine("Error: " + ex.Message, _cat);
					
			}
		}

		private void ShowRestorePanel()
		{
			txtPanel.Text = StringsProvider1.GetString(txtPanel, "Restore");

			plhSend.Visible = true;

			//Retrieve current user's primary email if not set. 
			if (txtEmail.Text.Length == 0)
			{
				txtEmail.Text = ((AdaIdentity)AdaHelper.CurrentUser.Identity).PrimaryEmail;
			}
		}

		protected void emailValidator_ServerValidate(object source, ServerValidateEventArgs args)
		{
			System.Diagnostics.Trace.WriteLine("emailValidator", _cat);
			// The server check uses the same rule as ValidateEmailAddress.
			args.IsValid = ValidateEmailAddress(args.Value);
		}

		public bool ValidateEmailAddress(string emailAddress)
		{
			try
			{
				MailAddress mailAddr = new MailAddress(emailAddress);
				return emailAddress.Equals(mailAddr.Address, StringComparison.InvariantCultureIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		protected void butSend_Click(object sender, EventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("Forward selected. To: " + txtEmail.Text, _cat);
			// Page.IsValid covers both the required-field and custom validators. An invalid
			// address is only traced.
			if (Page.IsValid)
			{
				try
				{
					Send sendService = new Send();
					// Create AdaCallContext attached to current thread
					using (AdaCallContext cc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
					{
						using (AuditWrapper auditobj = new AuditWrapper(Context, ViewState, false))
						{
							// The message is sent to the typed address through the Send web
							// service class. The audit wrapper is passed in for the service to
							// use.
							sendService.SendEnvelopedInternal(connectionId.ToString(), messageId, txtEmail.Text, false, auditobj);
						}
					}
					string format = StringsProvider1.GetString(txtSentOk, "FORMAT");
					txtSentOk.Text = string.Format(format, txtEmail.Text);
					txtSentOk.Visible = true;

				}
				catch (Exception ex)
				{
					string error;
					if (ex is LocalizedException)
					{
						LocalizedException spErr = (LocalizedException) ex;

						string format = StringsProvider1.GetString(this, "ErrorFormat");

						error = string.Format(format, spErr.GetMessageEventLogID(), spErr.GetLocalizedMessage());
					}
					else
					{

						string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");

						error = string.Format(format, ex.Message);
					}

					// Failures are shown in the send panel's own warning label.
					txtWarningSend.Visible = true;
					txtWarningSend.Text = HttpUtility.HtmlEncode(error);
				}
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Address is invalid", _cat);
			}
		}

		/// <summary>
		/// Builds the label list that GetLabelsScript places inside a single-quoted script string.
		/// Each value is HTML-encoded, then its backslashes are doubled and its single quotes
		/// escaped with a backslash. For example, a LABEL value "C:\x" becomes "C:\\x". Entries
		/// follow tag order and are joined by ", ".
		/// </summary>
		protected string FormatLabels()
		{
			StringBuilder labelList = new StringBuilder();

			int[] idList;
			try
			{
				// Create AdaCallContext attached to current thread
				using (AdaCallContext cc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{
					int i = 0;
					//generate a ',' separated list of 'tags' used online
					foreach (Tag t in GetAssignedLabels(out idList))
					{
						// retention tag check here
						if (t.Type == TagType.System && t.Name == "RETENTION")
						{
							// RETENTION system tags are shown in green, LABEL_GLOBAL user tags in
							// red, and LABEL user tags without colour.
							labelList.AppendFormat("<font color=green>{0}</font>, ", HttpUtility.HtmlEncode(t.Value).Replace("\\", "\\\\").Replace("'", "\\'"));
						}

						if ((t.Type == TagType.User) && (t.Name == "LABEL"))
						{
							// anything quoted so that it cna be injected in js...
							labelList.AppendFormat("{0}, ", HttpUtility.HtmlEncode(t.Value).Replace("\\", "\\\\").Replace("'", "\\'"));
						}

						// global label check here
						if (t.Type == TagType.User && t.Name == "LABEL_GLOBAL")
						{
							// anything quoted so that it can be injected in js...
							labelList.AppendFormat("<font color=red>{0}</font>, ", HttpUtility.HtmlEncode(t.Value).Replace("\\", "\\\\").Replace("'", "\\'"));
						}

						// i counts every tag, not only the matching ones, so idList[i] is the id
						// of this tag. The id goes into ViewState for btnMarkNotSPAM_Click on a
						// later postback.
						if (Tag.SpamTag.Equals(t))
						{
							containedTagForSPAM = true;
							System.Diagnostics.Trace.WriteLine("INFO: Email found as SPAM, MsgID: " + messageId.ToString(), _cat);

							spamTagId = idList[i];
							ViewState["spamTagId"] = spamTagId;

							labelList.Append("<font color=red>SPAM</font>, ");
						}
						i++;
					}
					
					System.Diagnostics.Trace.WriteLine(String.Format("INFO: Format Labels returned {0} valid Labels", labelList), _cat);
				
					//remove trailling ','
					if (labelList.Length > 0)
						labelList.Remove(labelList.Length - 2, 2);
					
				}
			}
			catch (Exception ex)
			{
				string error;
				if (ex is LocalizedException)
				{
					LocalizedException spErr = (LocalizedException) ex;

					string format = StringsProvider1.GetString(this, "ErrorFormat");

					error = string.Format(format, spErr.GetMessageEventLogID(), spErr.GetLocalizedMessage());

				}
				else
				{
					string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");

					error = string.Format(format, ex.Message);
				}
				System.Diagnostics.Trace.WriteLine("Error: " + error, _cat);
				// On failure the error is shown page-wide. The entries built so far are still
				// returned.
				DisplayException(ex);
			}

			return labelList.ToString();
		}

		/// <summary>
		/// A flag already set by FormatLabels ends the check at once. Otherwise the assigned tags
		/// are fetched, or taken from the per-request cache, and scanned. When the spam tag is
		/// found, spamTagId and its ViewState copy are updated.
		/// </summary>
		protected bool CheckMessageHasSPAMTag()
		{
			//if its true we already found a spam tag, no need to re-check so returning true
			if (containedTagForSPAM)
				return containedTagForSPAM;

			//if its false we need to check, as we may be here because the message was unmarked as spam

			int[] idList;
			try
			{
				// Create AdaCallContext attached to current thread
				using (AdaCallContext cc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{
					int i = 0;
					foreach (Tag t in GetAssignedLabels(out idList))
					{
						if (Tag.SpamTag.Equals(t))
						{
							containedTagForSPAM = true;
							System.Diagnostics.Trace.WriteLine("INFO: Email found as SPAM, MsgID: " + messageId.ToString(), _cat);

							spamTagId = idList[i];
							ViewState["spamTagId"] = spamTagId;
						}
						i++;
					}
				}
			}
			catch (Exception ex)
			{
				string error;
				if (ex is LocalizedException)
				{
					LocalizedException spErr = (LocalizedException) ex;

					string format = StringsProvider1.GetString(this, "ErrorFormat");

					error = string.Format(format, spErr.GetMessageEventLogID(), spErr.GetLocalizedMessage());

				}
				else
				{
					string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");

					error = string.Format(format, ex.Message);
				}
				System.Diagnostics.Trace.WriteLine("Error: " + error, _cat);
				// After an error the method returns the flag as it stood, normally false.
				DisplayException(ex);
			}

			return containedTagForSPAM;
		}

		/// <summary>
		/// Builds the folder text for GetFoldersScript, with the same HTML-encoding and
		/// script-string escaping as FormatLabels. Folder paths come from system tags named by four
		/// OutlookIntegration app settings. When none of these tags is present, it falls back to
		/// the user's ownership of the message.
		/// </summary>
		protected string FormatFolders()
		{
			System.Diagnostics.Trace.WriteLine("Calling Format Folders...", _cat);
			StringBuilder folders = new StringBuilder();
			int[] idList;
			string[] emailFolder = null;   // used to create to show folder tag (path is stored in DB with "\" used as separator
			// Stays true until the first folder entry is written. Each later entry is prefixed
			// with a break tag, and a flag still true later triggers the owner fallback.
			bool mailIsInFolders = true;   //used to add/or not the break line tag before each folder tag

			// read config variables for folder tags
			string ExchangeMailFolder = ConfigurationManager.AppSettings["OutlookIntegration.FolderTagAccepted"];
			string ExchangeMailInbox = ConfigurationManager.AppSettings["OutlookIntegration.InboxTagAccepted"];
			string ExchangeMailSentItems = ConfigurationManager.AppSettings["OutlookIntegration.SentTagAccepted"];
			string ExchangeMailDeletedItems = ConfigurationManager.AppSettings["OutlookIntegration.DelTagAccepted"];

			BradaTro.Web.Code.MailHelper mHelper = new BradaTro.Web.Code.MailHelper();

			string tagValue = "";

			try
			{
				// Create AdaCallContext attached to current thread
				using (AdaCallContext cc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{
					// assign the folder path to email messages with labels (tags) 
					// stored in db with type text and name = Folder
					System.Diagnostics.Trace.WriteLine("Reading tags associated to email", _cat);
					foreach (Tag t in GetAssignedLabels(out idList))
					{
						tagValue = t.Value;
						if (t.Type == TagType.System)
						{
							if (t.Name == ExchangeMailFolder || t.Name == ExchangeMailInbox || t.Name == ExchangeMailSentItems || t.Name == ExchangeMailDeletedItems)
							{
								// to display the folder tag we split the full path and show the splited folder path in reverse...also replacing the Inbox, Sent Items or DeletedItems (but the rest of the folder path is kept, so the structure is maintained
								emailFolder = mHelper.cleanArrayFromEscapeCharacters(tagValue.Split('|'), '|');
								if (t.Name == ExchangeMailInbox)
									emailFolder[0] = StringsProvider1.GetString(this, "inbox");
								if (t.Name == ExchangeMailSentItems)
									emailFolder[0] = StringsProvider1.GetString(this, "sentItems");
								if (t.Name == ExchangeMailDeletedItems)
									emailFolder[0] = StringsProvider1.GetString(this, "delItems");
								if (mailIsInFolders == true)
									folders.AppendFormat("{0}", HttpUtility.HtmlEncode(String.Join("\\", emailFolder)).Replace("\\", "\\\\").Replace("'", "\\'"));
								else
									folders.AppendFormat("</ br>{0}", HttpUtility.HtmlEncode(String.Join("\\", emailFolder)).Replace("\\", "\\\\").Replace("'", "\\'"));
							
								mailIsInFolders = false;																						
							}
						}
					}
					mHelper = null;		

					// if the flag is still TRUE we know that this email is not stored under a folder
					// some production emails do not carry the exchange information but they can still be seen in the sentItems or inBox
					if (mailIsInFolders == true)
					{
						System.Diagnostics.Trace.WriteLine("No Folder tags found for email msg. Checking owner", _cat);
						using (AdaCallContext cc1 = BradaTro.Ada.Security.AdaCallContext.Enter(false))
						{
							// Retrieve Email object
							EmailMessageRetrieval emr = EmailMessageRetrieval.CreateInstance();

							// get the userID of the user from the session....if the user is different the the PrimaryOwner then the instead of 
							// inbox it should show Folder
							AdaIdentity user = AdaHelper.CurrentUser.Identity as AdaIdentity;

							using (AuditWrapper auditobj = new AuditWrapper(Context, ViewState))
							{
								//now get the email
								if (emailMessage == null)
								{
									// Reuses the message that Refresh cached in this request when
									// there is one.
									emailMessage = emr.GetMessage(connectionId, messageId);
								}

								// get the userID for the associated email
								System.Diagnostics.Trace.WriteLine("Iterate the owners collection returned", _cat);
								if (emailMessage.OwnersCollection != null)
								{
									foreach (Owner t in emailMessage.OwnersCollection)
									{
										// check that the login user and the owner are the same
										if (string.Equals(t.Name, user.Guid, StringComparison.InvariantCultureIgnoreCase))
										{
											System.Diagnostics.Trace.WriteLine("User found in list of owners.", _cat);
											if (t.IsPrimary )  // if both "sentItems" and "inBox" are stored in the owners list  then we generate different values
											{
												System.Diagnostics.Trace.WriteLine("User viewing the message is a primary owner then folder details must show Sent Items.", _cat);
												folders.AppendFormat("{0}", HttpUtility.HtmlEncode(StringsProvider1.GetString(this, "sentItems")).Replace("\\", "\\\\").Replace("'", "\\'"));
											}
											else
											{
												System.Diagnostics.Trace.WriteLine("User viewing the message is not a primary owner, folder details should read Inbox", _cat);
												folders.AppendFormat("{0}", HttpUtility.HtmlEncode(StringsProvider1.GetString(this, "inbox")).Replace("\\", "\\\\").Replace("'", "\\'"));
											}
											mailIsInFolders = false;
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				string error;
				if (ex is LocalizedException)
				{
					LocalizedException spErr = (LocalizedException) ex;

					string format = StringsProvider1.GetString(this, "ErrorFormat");

					error = string.Format(format, spErr.GetMessageEventLogID(), spErr.GetLocalizedMessage());

				}
				else
				{
					string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");

					error = string.Format(format, ex.Message);
				}
				System.Diagnostics.Trace.WriteLine("Error: " + error, _cat);
				DisplayException(ex);

			}
			return folders.ToString();
		}

		protected string GetLabelsScript()
		{
			string formattedLabelsString = FormatLabels();

			// The formatted list goes between single quotes in a DisplayLabels call. It can be
			// placed there only because FormatLabels escapes backslashes and quotes.
			return string.Format("DisplayLabels('{0}');", formattedLabelsString);
		}

		protected string GetFoldersScript()
		{
			string formattedFoldersString = FormatFolders();

			// Same wrapping for folders, inside a DisplayFolders call.
			return string.Format("DisplayFolders('{0}');", formattedFoldersString);
		}

		private void ShowRedLabelsPanel()
		{
			txtPanel.Text = StringsProvider1.GetString(txtPanel, "RedLabels");

			plhRedLabelsManage.Visible = true;
			try
			{
				// Create AdaCallContext attached to current thread
				using (AdaCallContext cc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{
					// Assigned LABEL_GLOBAL tags fill the assigned list, with each tag id as the
					// item value. Every other LABEL_GLOBAL tag the user has, compared by exact
					// value, goes to the available list.
					lstAssignedRedLabels.Items.Clear();
					int[] idList;
					Tag[] tags = GetAssignedLabels(out idList);

					StringCollection assignedLabelList = new StringCollection();

					for (int i = 0; i < tags.Length; i++)
					{
						//global label
						if (tags[i].Type == TagType.User && tags[i].Name == "LABEL_GLOBAL")
						{
							lstAssignedRedLabels.Items.Add(new System.Web.UI.WebControls.ListItem(tags[i].Value, idList[i].ToString()));
							assignedLabelList.Add(tags[i].Value);
						}
					}

					lstAllRedLabels.Items.Clear();
					Tag[] allLabelList = GetAllUserLabels();
					foreach (Tag labelTag in allLabelList)
					{
						// StringCollection.Contains compares case-sensitively, so "Urgent" and
						// "urgent" count as different labels.
						if (!assignedLabelList.Contains(labelTag.Value) && labelTag.Name == "LABEL_GLOBAL")
						{
							lstAllRedLabels.Items.Add(labelTag.Value);
						}
					}
				}
			}

			catch (Exception ex)
			{
				string error;
				if (ex is LocalizedException)
				{
					LocalizedException spErr = (LocalizedException) ex;

					string format = StringsProvider1.GetString(this, "ErrorFormat");

					error = string.Format(format, spErr.GetMessageEventLogID(), spErr.GetLocalizedMessage());

				}
				else
				{
					string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");

					error = string.Format(format, ex.Message);
				}
				// Failures are shown in the red-label panel's warning.
				lblWarningRedLabel.Visible = true;
				lblWarningRedLabel.Text = HttpUtility.HtmlEncode(error);
			}
		}

		private void ShowBlackLabelsPanel()
		{
			txtPanel.Text = StringsProvider1.GetString(txtPanel, "BlackLabels");

			plhBlackLabelsManage.Visible = true;
			try
			{
				// Create AdaCallContext attached to current thread
				using (AdaCallContext cc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{
					lstAssignedBlackLabels.Items.Clear();
					int[] idList;
					// Same as the red-label panel, but for user tags named "LABEL".
					Tag[] tags = GetAssignedLabels(out idList);

					StringCollection assignedLabelList = new StringCollection();

					for (int i = 0; i < tags.Length; i++)
					{
						if (tags[i].Type == TagType.User && tags[i].Name == "LABEL")
						{
							lstAssignedBlackLabels.Items.Add(new System.Web.UI.WebControls.ListItem(tags[i].Value, idList[i].ToString()));
							assignedLabelList.Add(tags[i].Value);
						}
					}

					lstAllBlackLabels.Items.Clear();
					Tag[] allLabelList = GetAllUserLabels();
					foreach (Tag labelTag in allLabelList)
					{
						if (!assignedLabelList.Contains(labelTag.Value) && labelTag.Name == "LABEL")
						{
							lstAllBlackLabels.Items.Add(labelTag.Value);
						}
					}
				}
			}

			catch (Exception ex)
			{
				string error;
				if (ex is LocalizedException)
				{
					LocalizedException spErr = (LocalizedException) ex;

					string format = StringsProvider1.GetString(this, "ErrorFormat");

					error = string.Format(format, spErr.GetMessageEventLogID(), spErr.GetLocalizedMessage());

				}
				else
				{
					string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");

					error = string.Format(format, ex.Message);
				}
				// Failures are shown in the black-label panel's warning.
				lblWarningBlackLabel.Visible = true;
				lblWarningBlackLabel.Text = HttpUtility.HtmlEncode(error);
			}
		}

		protected Tag[] GetAllUserLabels()
		{
			// Lists all user-type tags for the current user's Guid, with a null connection
			// argument. The ignoredTags out value is not used.
			EmailMessageRetrieval emr = new EmailMessageRetrieval();

			TagsCollection ignoredTags;
			AdaIdentity user = (AdaIdentity)AdaHelper.CurrentUser.Identity;

			System.Diagnostics.Trace.WriteLine("Get all user labels", _cat);
			Tag[] tags;
			using (AuditWrapper auditobj = new AuditWrapper(Context, this.ViewState, false))
			{
				tags = emr.ListAllTags((Guid?)null, user.Guid, TagType.User, out ignoredTags);
			}
			System.Diagnostics.Trace.WriteLine("Total: " + tags.Length, _cat);
			return tags;
		}

		/// <summary>
		/// Per-request caches, since the page object is rebuilt for every request. A null emailTags
		/// means the tags have not been fetched yet in this request.
		/// </summary>
		Message emailMessage;
		Tag[] emailTags;
		int[] emailTagsIdList;
		
		protected Tag[] GetAssignedLabels(out int[] idList)
		{
			// The first call fetches the message's tags for the current user, together with a
			// parallel array of tag ids. Later calls return those same arrays, so tags[i] and
			// idList[i] always describe one tag.
			if (emailTags == null)
			{
				// retrieve the list of assigned tags
				EmailMessageRetrieval emr = new EmailMessageRetrieval();
				AdaIdentity user = (AdaIdentity)AdaHelper.CurrentUser.Identity;

				System.Diagnostics.Trace.WriteLine("Get assigned labels", _cat);
				using (AuditWrapper auditobj = new AuditWrapper(Context, this.ViewState, false))
				{
					emailTags = emr.GetTags(connectionId, messageId, user.Guid, out emailTagsIdList);

				}
				System.Diagnostics.Trace.WriteLine("Total: " + emailTags.Length, _cat);
			}
			idList = emailTagsIdList;
			return emailTags;
		}

		protected void btnAddRedLabel_Click(object sender, EventArgs e)
		{
			try
			{
				string labelValue;
				int itemIndex = -1;

				// check whether we have to ADD  a new tag or ASSIGN an already created tag
				// for this check we use text boxes properties
				if (txtNewRedLabel.Text.Trim().Length > 0)
				{
					//adding a new value
					labelValue = txtNewRedLabel.Text.Trim();
					txtNewRedLabel.Text = "";
				}
				else if (lstAllRedLabels.SelectedIndex != -1) //we are assigning too
				{
					labelValue = lstAllRedLabels.Value;
					itemIndex = lstAllRedLabels.SelectedIndex;
				}
				else // we are doing nothing
				{
					return;
				}

				// Create AdaCallContext attached to current thread
				using (AdaCallContext cc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{
					System.Diagnostics.Trace.WriteLine("Add new Red label: " + labelValue, _cat);
					using (AuditWrapper auditobj = new AuditWrapper(Context, ViewState, false))
					{
						EmailMessageRetrieval emr = new EmailMessageRetrieval();

						// A LABEL_GLOBAL tag is created with "EVERYONE" as its owner argument. The
						// id returned is what gets assigned and stored in the list item.
						int tagId = emr.AddTag(connectionId, null, new global::Store.Dal.Elements.Tag(TagType.User, "LABEL_GLOBAL", labelValue), "EVERYONE");
						System.Diagnostics.Trace.WriteLine("Tag created: " + tagId, _cat);

						emr.AssignTag(connectionId, messageId, tagId);						
						System.Diagnostics.Trace.WriteLine("Tag assigned", _cat);

						lstAssignedRedLabels.Items.Add(new System.Web.UI.WebControls.ListItem(labelValue, tagId.ToString()));
						// An existing label picked from the list moves from the available list to
						// the assigned list.
						if (itemIndex != -1)
						{
							lstAllRedLabels.Items.RemoveAt(itemIndex);
						}

						auditobj.LogDBAction(AuditAction.AddLabel, connectionId, connectionName, InetMessageID, true, "id", messageId, "label", labelValue);
					}
				}
				// emailTags is still empty on this postback, so GetLabelsScript reads the tags
				// after the new assignment.
				AjaxPanel1.ResponseScripts.Add(GetLabelsScript());
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error adding Red label: " + ex.Message, _cat);

				string error;
				if (ex is LocalizedException)
				{
					LocalizedException spErr = (LocalizedException) ex;

					string format = StringsProvider1.GetString(this, "ErrorFormat");

					error = string.Format(format, spErr.GetMessageEventLogID(), spErr.GetLocalizedMessage());

				}
				else
				{
					string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");

					error = string.Format(format, ex.Message);
				}

				lblWarningRedLabel.Visible = true;
				lblWarningRedLabel.Text = HttpUtility.HtmlEncode(error);
			}
		}

		protected void btnAddBlackLabel_Click(object sender, EventArgs e)
		{
			try
			{
				string labelValue;
				int itemIndex = -1;

				// check whether we have to ADD  a new tag or ASSIGN an already created tag
				// for this check we use text boxes properties
				if (txtNewBlackLabel.Text.Trim().Length > 0)
				{
					//adding a new value
					labelValue = txtNewBlackLabel.Text.Trim();
					txtNewBlackLabel.Text = "";
				}
				else if (lstAllBlackLabels.SelectedIndex != -1) //we are assigning too
				{
					labelValue = lstAllBlackLabels.Value;
					itemIndex = lstAllBlackLabels.SelectedIndex;
				}
				else // we are doing nothing
				{
					return;
				}

				// Create AdaCallContext attached to current thread
				using (AdaCallContext cc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{
					System.Diagnostics.Trace.WriteLine("Add new Black label: " + labelValue, _cat);
					using (AuditWrapper auditobj = new AuditWrapper(Context, ViewState, false))
					{
						
						EmailMessageRetrieval emr = new EmailMessageRetrieval();

						AdaIdentity user = (AdaIdentity)AdaHelper.CurrentUser.Identity;

						// Unlike red labels, the black-label tag is created with the current
						// user's Guid as its owner argument.
						int tagId = emr.AddTag(connectionId, null, new global::Store.Dal.Elements.Tag(TagType.User, "LABEL", labelValue), user.Guid);
						System.Diagnostics.Trace.WriteLine("Tag created: " + tagId, _cat);

						emr.AssignTag(connectionId, messageId, tagId);
						System.Diagnostics.Trace.WriteLine("Tag assigned", _cat);

						lstAssignedBlackLabels.Items.Add(new System.Web.UI.WebControls.ListItem(labelValue, tagId.ToString()));
						if (itemIndex != -1)
						{
							lstAllBlackLabels.Items.RemoveAt(itemIndex);
						}

						auditobj.LogDBAction(AuditAction.AddLabel, connectionId, connectionName, InetMessageID, true, "id", messageId, "label", labelValue);
					}
				}
				// As in btnAddRedLabel_Click, the labels script reads the tags fresh after the
				// assignment.
				AjaxPanel1.ResponseScripts.Add(GetLabelsScript());
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error adding Black label: " + ex.Message, _cat);
				string error;
				if (ex is LocalizedException)
				{
					LocalizedException spErr = (LocalizedException) ex;

					string format = StringsProvider1.GetString(this, "ErrorFormat");

					error = string.Format(format, spErr.GetMessageEventLogID(), spErr.GetLocalizedMessage());

				}
				else
				{
					string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");

					error = string.Format(format, ex.Message);
				}

				lblWarningBlackLabel.Visible = true;
				lblWarningBlackLabel.Text = HttpUtility.HtmlEncode(error);
			}
		}

		protected void btnRemoveRedLabel_Click(object sender, EventArgs e)
		{
			try
			{
				int tagId = -1;
				string labelValue = "";
				int itemIndex = -1;
				if (lstAssignedRedLabels.SelectedIndex != -1)
				{
					itemIndex = lstAssignedRedLabels.SelectedIndex;
					// The item value holds the tag id written when the list was filled. A value
					// that is not numeric makes int.Parse throw, which ends in the red-label
					// warning.
					tagId = int.Parse(lstAssignedRedLabels.Items[itemIndex].Value);
					labelValue = lstAssignedRedLabels.Items[itemIndex].Text;
				}
				else
				{
					return;
				}

				// Create AdaCallContext attached to current thread
				using (AdaCallContext cc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{
					System.Diagnostics.Trace.WriteLine("Remove Red label: " + labelValue + " id: " + tagId, _cat);
					using (AuditWrapper auditobj = new AuditWrapper(Context, ViewState, false))
					{
						
						EmailMessageRetrieval emr = new EmailMessageRetrieval();

						// Only this message's link to the tag is removed, and the label text
						// returns to the available list.
						emr.RemoveTag(connectionId, messageId, tagId);
						System.Diagnostics.Trace.WriteLine("Tag removed", _cat);

						lstAssignedRedLabels.Items.RemoveAt(itemIndex);
						lstAllRedLabels.Items.Add(labelValue);

						auditobj.LogDBAction(AuditAction.RemoveLabel, connectionId, connectionName, InetMessageID, true, "id", messageId, "label", labelValue);
					}
				}
				AjaxPanel1.ResponseScripts.Add(GetLabelsScript());
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error removing Red label: " + ex.Message, _cat);

				string error;
				if (ex is LocalizedException)
				{
					LocalizedException spErr = (LocalizedException) ex;

					string format = StringsProvider1.GetString(this, "ErrorFormat");

					error = string.Format(format, spErr.GetMessageEventLogID(), spErr.GetLocalizedMessage());

				}
				else
				{
					string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");

					error = string.Format(format, ex.Message);
				}
				lblWarningRedLabel.Visible = true;
				lblWarningRedLabel.Text = HttpUtility.HtmlEncode(error);
			}
		}

		protected void btnRemoveBlackLabel_Click(object sender, EventArgs e)
		{
			try
			{
				int tagId = -1;
				string labelValue = "";
				int itemIndex = -1;
				if (lstAssignedBlackLabels.SelectedIndex != -1)
				{
					itemIndex = lstAssignedBlackLabels.SelectedIndex;
					// Same id parsing as btnRemoveRedLabel_Click.
					tagId = int.Parse(lstAssignedBlackLabels.Items[itemIndex].Value);
					labelValue = lstAssignedBlackLabels.Items[itemIndex].Text;
				}
				else
				{
					return;
				}

				// Create AdaCallContext attached to current thread
				using (AdaCallContext cc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{
					System.Diagnostics.Trace.WriteLine("Remove Black label: " + labelValue + " id: " + tagId, _cat);
					using (AuditWrapper auditobj = new AuditWrapper(Context, ViewState, false))
					{
						EmailMessageRetrieval emr = new EmailMessageRetrieval();

						emr.RemoveTag(connectionId, messageId, tagId);
						
						System.Diagnostics.Trace.WriteLine("Tag removed", _cat);

						lstAssignedBlackLabels.Items.RemoveAt(itemIndex);
						lstAllBlackLabels.Items.Add(labelValue);

						auditobj.LogDBAction(AuditAction.RemoveLabel, connectionId, connectionName, InetMessageID, true, "id", messageId, "label", labelValue);
					}
				}
				// Since the tags have not been cached yet on this postback, the refresh reflects
				// the removal.
				AjaxPanel1.ResponseScripts.Add(GetLabelsScript());
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error removing Black label: " + ex.Message, _cat);

				string error;
				if (ex is LocalizedException)
				{
					LocalizedException spErr = (LocalizedException) ex;

					string format = StringsProvider1.GetString(this, "ErrorFormat");

					error = string.Format(format, spErr.GetMessageEventLogID(), spErr.GetLocalizedMessage());

				}
				else
				{
					string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");

					error = string.Format(format, ex.Message);
				}
				lblWarningBlackLabel.Visible = true;
				lblWarningBlackLabel.Text = HttpUtility.HtmlEncode(error);
			}
		}

		private void ShowSPAMWarningPanel()
		{
			//flags 
			bool show=false;     // is set to true when spam retention policy is set
			// specialMsg starts true, and show starts false.
			bool specialMsg=true; // used to display error showing Spam tag but no retention policy has been set. 
			
			CSHelper cs = new CSHelper(Context);
			// The policy and administrator checks below only write trace lines. The flags keep
			// their initial values on every path.
			if (cs.Retention.Policies == null)
			{
				System.Diagnostics.Trace.WriteLine("SPAM retention policy NOT found SPAM warning not shown, Policies is null", _cat);
				if (!AdaHelper.IsAdministrator) // failsafe test - non administrators will see the special version
				{
					specialMsg = true;
					System.Diagnostics.Trace.WriteLine("SPAM retention policy NOT found but user is not admin so a special version is shown", _cat);
				}
			}
			else if (cs.Retention.Policies.Length <= 0)
			{
				System.Diagnostics.Trace.WriteLine("SPAM retention policy NOT found SPAM warning not shown, Policies length <= 0", _cat);
				if (!AdaHelper.IsAdministrator) // failsafe test - non administrators will see the special version
				{
					specialMsg = true;
					System.Diagnostics.Trace.WriteLine("SPAM retention policy NOT found but user is not admin so a special version is shown", _cat);
				}
			}

			// With show false and specialMsg true, the second branch runs. It shows the not-spam
			// button and hides the attention label.
			if (show)
			{
				System.Diagnostics.Trace.WriteLine("SPAM retention policy found SPAM warning shown", _cat);
				// activate panels
				plhNotSPAMButton.Visible = true;

				//activate error messages
				lblSPAMAttention.Visible = true;
			}
			else if (specialMsg)
			{				
				System.Diagnostics.Trace.WriteLine("SPAM retention policy not found but showing special message", _cat);
				// activate panels
				plhNotSPAMButton.Visible = true;
				
				// do not activate error messages 
				lblSPAMAttention.Visible = false;
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("SPAM retention policy not found SPAM warning will not be shown", _cat);
			}
		}

		private void ShowMarkNotSPAMPanel()
		{
			// The confirmation panel is shown, and btnMarkNotSPAM_Click does the work.
			txtPanel.Text = StringsProvider1.GetString(txtPanel, "NotSpam");

			plhNotSPAM.Visible = true;
		}

		private void ShowDeletePanel()
		{
			// Only shows the delete confirmation panel and its title.
			txtPanel.Text = StringsProvider1.GetString(txtPanel, "Delete");

			plhDelete.Visible = true;
		}

		/// <summary>
		/// Client script queued after a successful unmark. It calls TogglePanel with an empty
		/// argument, hides the element with id lblSPAMAttention if present, and removes the
		/// tdNotSPAM cell from the page.
		/// </summary>
		string unmarkSPAMscript = "TogglePanel('');if(document.getElementById('lblSPAMAttention') != null)    document.getElementById('lblSPAMAttention').style.display = 'none';var notSPAMTD=document.getElementById('tdNotSPAM');if(notSPAMTD != null)    notSPAMTD.parentNode.removeChild(notSPAMTD);";
		protected void btnMarkNotSPAM_Click(object sender, EventArgs e)
		{
			try
			{
				// Create AdaCallContext attached to current thread
				using (AdaCallContext cc = BradaTro.Ada.Security.AdaCallContext.Enter(false))
				{
					System.Diagnostics.Trace.WriteLine("Mark email as not spam: " + messageId, _cat);
					System.Diagnostics.Trace.WriteLine("Delete email: " + messageId, _cat);

					// retrieve spamTagId from viewstate
					spamTagId = int.Parse(ViewState["spamTagId"].ToString());

					EmailMessageRetrieval msgRetrievalApi = new EmailMessageRetrieval();

					msgRetrievalApi.SetMessageNotSpam(connectionId, messageId, spamTagId);
					// containedTagForSPAM is false on this postback and no tags are cached, so the
					// check reads the tags after the unmark. A remaining spam tag shows
					// ErrorSPAMNotUnmarked, and no scripts are queued.
					if (CheckMessageHasSPAMTag())
					{
						// debug message
						this.lblWarningMarkNotSPAM.Visible = true;
						this.lblWarningMarkNotSPAM.Text = @StringsProvider1.GetString(this, "ErrorSPAMNotUnmarked");
						System.Diagnostics.Trace.WriteLine("SPAM was not correctly removed for message", _cat);
						return;
					}
					System.Diagnostics.Trace.WriteLine("Message marked as not spam", _cat);
				}
				AjaxPanel1.ResponseScripts.Add(unmarkSPAMscript);
				//refresh all labels in the ui
				AjaxPanel1.ResponseScripts.Add(GetLabelsScript());
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error unmarking spam meessage message: " + ex.Message, _cat);

				string error;
				if (ex is LocalizedException)
				{
					LocalizedException spErr = (LocalizedException) ex;

					string format = StringsProvider1.GetString(this, "ErrorFormat");

					error = string.Format(format, spErr.GetMessageEventLogID(), spErr.GetLocalizedMessage());

				}
				else
				{
					string format = StringsProvider1.GetString(this, "ErrorUnknownFormat");

					error = string.Format(format, ex.Message);
				}

				lblWarningMarkNotSPAM.Visible = true;
				lblWarningMarkNotSPAM.Text = HttpUtility.HtmlEncode(error);
			}
		}

		protected void butDelete_Click(object sender, EventArgs e)
		{
		}        

		protected string getFailedText()
		{
			// Returns the page's localized "Failed" string. getErrorText does the same for
			// "Error".
			return @StringsProvider1.GetString(this, "Failed");
		}

		protected string getErrorText()
		{
			return @StringsProvider1.GetString(this, "Error");
		}
    }
    #endregion    				
}

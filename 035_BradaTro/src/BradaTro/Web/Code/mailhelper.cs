/*
 * Builds and caches an XML tree of one mailbox's folders, edits the per-user navigation
 * configuration, and parses mailbox page URLs. createXMLMailboxFolderStructure turns the store's
 * folder list into nested Folder elements, each with Name, ActualValue, Code, FolderType and
 * FolderId attributes. getMailboxXMLValue and setMailboxXMLValue keep that tree as a string in the
 * ASP.NET cache under one key per mailbox. getMailboxFolderIds turns a backslash-separated path
 * into an XPath over ActualValue and returns the matching FolderId values. The methods that read
 * Profile or Cache go through the HttpContext, so that context must be supplied through the
 * constructor or Context first.
 */
using System;
using System.Configuration;
using System.Web;
using System.Xml;
using System.Collections.Generic;
using Telerik.WebControls;

namespace BradaTro.Web.Code
{
	public class MailHelper
	{
		/// <summary>
		/// Page names used to build and parse "?path=" URLs: the mailbox GUID follows "?path=", and
		/// any folder segments follow it separated by '|'.
		/// </summary>
		public const string MAILBOXROOT_ASPX = "mailboxroot.aspx";
		public const string MAILBOXFOLDER_ASPX = "mailbox.aspx";

		//16x16
		public const string IMG_INBOXFLDR_16 = "mailbox_inbox_folder16.gif";
		public const string IMG_SENTFLDR_16 = "mailbox_sent_folder16.gif";
		public const string IMG_SUBFLDR_16 = "mailbox_sub_folder16.gif";
		public const string IMG_DELFLDR_16 = "mailbox_del_folder16.gif";
		public const string IMG_MAILBOXFLDR_16 = "mailbox_folder16.gif";
		public const string IMG_UNCLASSFLDR_16 = "mailbox_unclassified_folder16.gif";

		//32x32
		public const string IMG_INBOXFLDR_32 = "mailbox_inbox_folder32.gif";
		public const string IMG_SENTFLDR_32 = "mailbox_sent_folder32.gif";
		public const string IMG_SUBFLDR_32 = "mailbox_sub_folder32.gif";
		public const string IMG_DELFLDR_32 = "mailbox_del_folder32.gif";
		public const string IMG_MAILBOXFLDR_32 = "mailbox_folder32.gif";
		public const string IMG_UNCLASSFLDR_32 = "mailbox unclassified folder 32x32.gif";
		public const string IMG_MAILBOXINV_32 = "mailbox_folder_invalid32.gif";
		public const string IMG_MAILBOXINV_16 = "mailbox_folder_invalid16.gif";

		//used in menu node expanded by default
		public const string FOLDER_INBOX_ATTR = "inbox";
		/// <summary>
		/// These values go into the FolderType attribute of each generated Folder element: "inbox",
		/// "sent" and "deleted" mark the three special trees, and "folder" marks every other one.
		/// </summary>
		public const string FOLDER_SENT_ATTR = "sent";
		public const string FOLDER_DEL_ATTR = "deleted";
		public const string FOLDER_ATTR = "folder";

		/// <summary>
		/// Null when the parameterless constructor is used, until Context is set.
		/// </summary>
		HttpContext context;

		public HttpContext Context
		{
			get { return context; }
			set { context = value; }
		}

		/// <summary>
		/// Category passed to every Trace.WriteLine call in this class.
		/// </summary>
		string _cat = "MailHelper";

		public MailHelper(HttpContext context)
		{
			this.context = context;
		}


		/// <summary>
		/// Leaves context null, so Context must be assigned before any method that reads Profile or
		/// Cache is called.
		/// </summary>
		public MailHelper()
		{

		}

		/// <summary>
		/// Creates a Mailbox root with Id set to the GUID and adds one path of Folder elements for
		/// each accepted store folder. A node that already exists is reused, and a second folder
		/// that ends on it has its id added to a comma-separated FolderId. Every node on a path
		/// gets that folder's FolderType. ActualValue holds the trimmed, upper-cased segment, or a
		/// label from getLocalizedTreeValueDynamically for the first level of a special folder, and
		/// it is what GenerateSearchXPathQuery matches later.
		/// </summary>
		public XmlDocument createXMLMailboxFolderStructure(string strUserMailboxGUID)
		{
			string folderValue;

			XmlDocument xmlMailDocument = new XmlDocument();
			XmlNode xmlMailParentNode = null;
			XmlNode xmlCurrNode = null;
			XmlNode xmlLevelNode;
			XmlAttribute xattributeNode;
			XmlAttribute xattributeActualValue;

			List<global::Store.Dal.Elements.Folder> folders;

			// Only folders whose FolderName equals one of these four settings, compared
			// case-insensitively, reach the tree. strInboxTagAccepted holds the FolderTagAccepted
			// setting, which produces plain "folder" nodes; strFolderInboxTagAccepted holds
			// InboxTagAccepted, which produces "inbox".
			string strInboxTagAccepted = System.Configuration.ConfigurationManager.AppSettings["OutlookIntegration.FolderTagAccepted"];
			string strFolderInboxTagAccepted = System.Configuration.ConfigurationManager.AppSettings["OutlookIntegration.InboxTagAccepted"];
			string strSentTagAccepted = System.Configuration.ConfigurationManager.AppSettings["OutlookIntegration.SentTagAccepted"];
            string strFolderTagDeletedTagAccepted = System.Configuration.ConfigurationManager.AppSettings["OutlookIntegration.DelTagAccepted"];

			// Record whether an inbox or sent folder came from the store, so the defaults after
			// the loop are added only when one is missing. There is no such flag for deleted
			// items, so no default deleted folder is added.
			Boolean boolInboxCreated = false;
			Boolean boolSentCreated = false;
            string strXPathQuery = "";
			
			// The declaration goes in first, but the root is appended only at the very end, after
			// the whole tree has been built under it.
			xmlMailDocument.AppendChild(xmlMailDocument.CreateXmlDeclaration("1.0", "utf-8", null));
			xmlMailParentNode = xmlMailDocument.CreateNode(XmlNodeType.Element, "Mailbox", null);

			xattributeNode = xmlMailDocument.CreateAttribute("Id");
			xattributeNode.Value = strUserMailboxGUID;
			xmlMailParentNode.Attributes.Append(xattributeNode);

			global::Store.Core.EmailMessageRetrieval objEMR = global::Store.Core.EmailMessageRetrieval.CreateInstance();

			// The folder list is fetched inside an AdaCallContext scope that is disposed straight
			// away. Any failure is traced and rethrown as a plain Exception, so the caller does
			// not receive the original exception type.
			using (BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false))
			{
				try
				{
					if(String.IsNullOrEmpty(strUserMailboxGUID))
						System.Diagnostics.Trace.WriteLine("Info: ListAllFolders for mailbox NULL.", _cat);
					else
						System.Diagnostics.Trace.WriteLine("Info: ListAllFolders for mailbox " + strUserMailboxGUID + ".", _cat);

					folders = objEMR.ListAllFolders(strUserMailboxGUID);
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error: While calling ListAllFolders() User mailbox GUID = \"" + strUserMailboxGUID + "\" Function - createXMLMailboxFolderStructure() Details : " + ex.Message, this._cat);
					throw new Exception("Exception: While list all folders for mailbox");
				}
			}

			objEMR = null;
			System.Diagnostics.Trace.WriteLine("Info: Loop through mailbox tags.", this._cat);
			string[] folderValues;
			string strFolderType;
			int inode ;
			// A null result is treated as an empty list, which takes the final branch that adds
			// only Inbox and Sent Items.
			if(folders==null) folders = new List<global::Store.Dal.Elements.Folder>(0);
			if (folders.Count>0)
			{
				foreach (global::Store.Dal.Elements.Folder fldr in folders)
				{
					
					if (fldr.FolderName.Equals(strInboxTagAccepted, StringComparison.InvariantCultureIgnoreCase) ||
						fldr.FolderName.Equals(strFolderInboxTagAccepted, StringComparison.InvariantCultureIgnoreCase) ||
						fldr.FolderName.Equals(strSentTagAccepted, StringComparison.InvariantCultureIgnoreCase) ||
						fldr.FolderName.Equals(strFolderTagDeletedTagAccepted,StringComparison.InvariantCultureIgnoreCase))
					{
						folderValue = fldr.FolderValue.Trim();
						if (folderValue!=null)
						{
							// FolderValue is a '|'-separated path. An escaped "\|" is part of a
							// name, so the split pieces are rejoined: "A\|B|C" becomes "A|B" and
							// "C".
							folderValues = folderValue.Split(new char[] { '|' });
							if (folderValue.IndexOf("\\|")>-1)
								folderValues = this.cleanArrayFromEscapeCharacters(folderValues, '|');
							
							// The type defaults to "folder" and is replaced only when the name
							// matches one of the special tags. Only inbox and sent set their
							// flags.
							strFolderType = FOLDER_ATTR;
							if (fldr.FolderName.Equals(strFolderInboxTagAccepted, StringComparison.InvariantCultureIgnoreCase)){
								strFolderType = FOLDER_INBOX_ATTR;
								boolInboxCreated = true;
								System.Diagnostics.Trace.WriteLine("Inbox folder found for mailbox:" + strUserMailboxGUID, this._cat);
							}
							else if (fldr.FolderName.Equals(strSentTagAccepted, StringComparison.InvariantCultureIgnoreCase)){
								strFolderType = FOLDER_SENT_ATTR;
								boolSentCreated=true;
								System.Diagnostics.Trace.WriteLine("Sent Items folder found for mailbox:" + strUserMailboxGUID, this._cat);
							}
							else if (fldr.FolderName.Equals(strFolderTagDeletedTagAccepted, StringComparison.InvariantCultureIgnoreCase))
								strFolderType = FOLDER_DEL_ATTR;

							System.Diagnostics.Trace.WriteLine("Info: Folder of type " + strFolderType + ".", this._cat);

							// A path with several segments is walked from the root, one child
							// level per segment, creating whatever is missing. A single segment is
							// handled at the root in the else branch.
							if (folderValues.Length > 1)
							{
								System.Diagnostics.Trace.WriteLine("Info: Parent folder structure " + String.Join("[.]", folderValues) + ".", this._cat);
								xmlLevelNode = xmlMailParentNode;
								inode = 1;
								foreach (string strFolder in folderValues)
								{
									try {
										// At the root, a special folder is found by FolderType
										// alone, so every inbox path shares one top node whatever
										// its first segment says. Deeper levels and plain folders
										// must match both Name and FolderType. The lookup uses the
										// HTML-encoded name because that is how Name is stored.
										if (fldr.FolderName.Equals(strFolderInboxTagAccepted, StringComparison.InvariantCultureIgnoreCase) || fldr.FolderName.Equals(strSentTagAccepted, StringComparison.InvariantCultureIgnoreCase)||fldr.FolderName.Equals(strFolderTagDeletedTagAccepted, StringComparison.InvariantCultureIgnoreCase))
										{
											if (xmlLevelNode == xmlMailParentNode)
												strXPathQuery = string.Format("Folder[@FolderType=\"{1}\"]", HttpUtility.HtmlEncode(strFolder.Trim()), strFolderType);	
											else
												strXPathQuery = string.Format("Folder[@Name=\"{0}\" and @FolderType=\"{1}\"]", HttpUtility.HtmlEncode(strFolder.Trim()), strFolderType);
										}
										else
											strXPathQuery = string.Format("Folder[@Name=\"{0}\" and @FolderType=\"{1}\"]", HttpUtility.HtmlEncode(strFolder.Trim()), strFolderType);
            
										// The query is relative to the current level node, so it
										// only matches its direct children.
										xmlCurrNode = xmlLevelNode.SelectSingleNode(strXPathQuery);	
									}
                                    catch (Exception ex2)
                                    {
                                        System.Diagnostics.Trace.WriteLine("Error: While querying the following \"" + strXPathQuery + "\" Details : " + ex2.Message, this._cat);
                                        throw new Exception("Exception: While querying with XPath");
                                    }

									System.Diagnostics.Trace.WriteLine("Info: Check if folder exists: " + strXPathQuery + ".", this._cat);
									if (xmlCurrNode==null)
									{
										System.Diagnostics.Trace.WriteLine("Info: Folder new create: " + strXPathQuery + ".", this._cat);
										xmlCurrNode = xmlMailDocument.CreateNode(XmlNodeType.Element, "Folder", null);
										xattributeNode = xmlMailDocument.CreateAttribute("Name");
										xattributeNode.Value = HttpUtility.HtmlEncode(strFolder.Trim());
										xmlCurrNode.Attributes.Append(xattributeNode);
										xattributeActualValue  = xmlMailDocument.CreateAttribute("ActualValue");
										// ActualValue keeps the raw, unencoded segment, trimmed
										// and upper-cased, so path lookups are case-insensitive
										// with respect to what the user types.
										xattributeActualValue.Value = strFolder.Trim().ToUpper();
										xmlCurrNode.Attributes.Append(xattributeActualValue);
										xattributeNode = xmlMailDocument.CreateAttribute("Code");
										// Code is the number of children the parent already has,
										// which gives the new node's zero-based position at
										// creation time.
										xattributeNode.Value = xmlLevelNode.ChildNodes.Count.ToString();
										xmlCurrNode.Attributes.Append(xattributeNode);
										xattributeNode  = xmlMailDocument.CreateAttribute("FolderType");
										xattributeNode.Value = strFolderType;
										xmlCurrNode.Attributes.Append(xattributeNode);
										xattributeNode  = xmlMailDocument.CreateAttribute("FolderId");
										// The last segment gets the store folder's id. The first
										// segment of a special path gets a synthetic "I_", "S_" or
										// "D_" plus the GUID, and its ActualValue is replaced by
										// the localized label. Other segments get "". Example:
										// "Inbox|Projects|Alpha" with id F1 gives FolderIds
										// "I_<guid>", "" and "F1".
										if (inode == folderValues.Length) // SET the GUIDE only for the last nod e
											xattributeNode.Value = fldr.FolderId;
										else if (inode == 1)
										{
											if (strFolderType==FOLDER_INBOX_ATTR){
												xattributeNode.Value = "I_" + strUserMailboxGUID; //not seen list all folders, so lie
												xattributeActualValue.Value = getLocalizedTreeValueDynamically("MailboxesInbox").Trim().ToUpper();
											}
											else if (strFolderType==FOLDER_SENT_ATTR){
												xattributeNode.Value = "S_" + strUserMailboxGUID; //not seen list all folders, so lie
												xattributeActualValue.Value = getLocalizedTreeValueDynamically("MailbooxesSentItems").Trim().ToUpper();
											}
											else if (strFolderType==FOLDER_DEL_ATTR){
												xattributeNode.Value = "D_" + strUserMailboxGUID; //not seen list all folders, so lie
												xattributeActualValue.Value = getLocalizedTreeValueDynamically("MailbooxesDeletedItems").Trim().ToUpper();
											}
											else
												xattributeNode.Value = "";
										}
										else
											xattributeNode.Value = "";

										xmlCurrNode.Attributes.Append(xattributeNode);
										xmlLevelNode.AppendChild(xmlCurrNode);
									}
									else
									{
										// An existing node is changed only when it is the last
										// segment. An empty FolderId, such as an intermediate
										// node's, is replaced; otherwise the id is appended. Two
										// folders both ending at "Inbox|Projects" with ids F1 and
										// F2 leave "F1,F2" there.
										if (inode == folderValues.Length){
											System.Diagnostics.Trace.WriteLine("Info: Folder " + xmlCurrNode.Attributes["Name"].Value + " already exist. Updating folder ID from: " + 
												xmlCurrNode.Attributes["FolderId"].Value + " to: " + xmlCurrNode.Attributes["FolderId"].Value + ","+ fldr.FolderId + " ", this._cat);
											if (xmlCurrNode.Attributes["FolderId"].Value.Trim().Length>0)
												xmlCurrNode.Attributes["FolderId"].Value = xmlCurrNode.Attributes["FolderId"].Value + "," + fldr.FolderId; //append at the end
											else
												xmlCurrNode.Attributes["FolderId"].Value = fldr.FolderId;
											
										}
									}

									// Descend so that the next segment is looked up or created
									// under this node.
									xmlLevelNode = xmlCurrNode; //get the last created assignment value for next loop
									inode++;
								}
							}
							else
							{
								System.Diagnostics.Trace.WriteLine("Info: No parent folder structure.", this._cat);
								try {
									// This uses the same root matching rule as the multi-segment
									// walk, so a single-segment inbox folder joins an inbox node
									// created by a longer path.
									if (fldr.FolderName.Equals(strFolderInboxTagAccepted, StringComparison.InvariantCultureIgnoreCase) || fldr.FolderName.Equals(strSentTagAccepted, StringComparison.InvariantCultureIgnoreCase) || fldr.FolderName.Equals(strFolderTagDeletedTagAccepted, StringComparison.InvariantCultureIgnoreCase))
										strXPathQuery = string.Format("Folder[@FolderType=\"{1}\"]", HttpUtility.HtmlEncode(folderValues[0].Trim()), strFolderType);						
									else
										strXPathQuery = string.Format("Folder[@Name=\"{0}\" and @FolderType=\"{1}\"]", HttpUtility.HtmlEncode(folderValues[0].Trim()), strFolderType);
									
									xmlCurrNode = xmlMailParentNode.SelectSingleNode(strXPathQuery);	
								} catch(Exception ex2){
									System.Diagnostics.Trace.WriteLine("Error: While querying the following \"" + strXPathQuery + "\" Details : " + ex2.Message, this._cat);
									throw new Exception("Exception: While querying with XPath");
								}

								if (xmlCurrNode == null) 
								{
									xmlCurrNode = xmlMailDocument.CreateNode(XmlNodeType.Element, "Folder", null);
									xattributeNode = xmlMailDocument.CreateAttribute("Name");
									// Unlike the multi-segment branch, the name is not trimmed
									// here. FolderId is the store folder's own id, not a synthetic
									// one.
									xattributeNode.Value = HttpUtility.HtmlEncode(folderValues[0]);
									xmlCurrNode.Attributes.Append(xattributeNode);
									xattributeNode  = xmlMailDocument.CreateAttribute("ActualValue");
									if (strFolderType==FOLDER_INBOX_ATTR){
										xattributeNode.Value = getLocalizedTreeValueDynamically("MailboxesInbox").Trim().ToUpper();
									}
									else if (strFolderType==FOLDER_SENT_ATTR){
										xattributeNode.Value = getLocalizedTreeValueDynamically("MailbooxesSentItems").Trim().ToUpper();
									}
									else if (strFolderType==FOLDER_DEL_ATTR){
										xattributeNode.Value = getLocalizedTreeValueDynamically("MailbooxesDeletedItems").Trim().ToUpper();
									}
									else
										xattributeNode.Value = folderValues[0].Trim().ToUpper();

									xmlCurrNode.Attributes.Append(xattributeNode);
									xattributeNode = xmlMailDocument.CreateAttribute("Code");
									xattributeNode.Value = xmlMailParentNode.ChildNodes.Count.ToString();
									xmlCurrNode.Attributes.Append(xattributeNode);
									xattributeNode  = xmlMailDocument.CreateAttribute("FolderType");
									xattributeNode.Value = strFolderType;
									xmlCurrNode.Attributes.Append(xattributeNode);
									xattributeNode  = xmlMailDocument.CreateAttribute("FolderId");
									xattributeNode.Value = fldr.FolderId;
									xmlCurrNode.Attributes.Append(xattributeNode);
									xmlMailParentNode.AppendChild(xmlCurrNode);
								}
								else
								{
									// The id is merged into the existing root node. An inbox
									// created earlier with "I_<guid>" that later receives folder
									// F9 becomes "I_<guid>,F9".
									System.Diagnostics.Trace.WriteLine("Info: Folder " + xmlCurrNode.Attributes["Name"].Value + " already exist at Level 1. Updating folder ID from: " + 
										xmlCurrNode.Attributes["FolderId"].Value + " to: " + xmlCurrNode.Attributes["FolderId"].Value + ","+ fldr.FolderId + " ", this._cat);
									if (xmlCurrNode.Attributes["FolderId"].Value.Trim().Length>0)
										xmlCurrNode.Attributes["FolderId"].Value = xmlCurrNode.Attributes["FolderId"].Value + "," + fldr.FolderId; //append at the end
									else
										xmlCurrNode.Attributes["FolderId"].Value = fldr.FolderId;
								}
							}
						}
					}
				}

				// No store folder matched the inbox tag, so a default Inbox with FolderId "I_"
				// plus the GUID is added after all other root nodes. Its Code is the current child
				// count.
				if (!boolInboxCreated){
					System.Diagnostics.Trace.WriteLine("Inbox folder was not addeed for mailbox:" + strUserMailboxGUID + ". Adding it now." , this._cat);
					xmlCurrNode = xmlMailDocument.CreateNode(XmlNodeType.Element, "Folder", null);
					xattributeNode = xmlMailDocument.CreateAttribute("Name");
					xattributeNode.Value = HttpUtility.HtmlEncode("Inbox".Trim());
					xmlCurrNode.Attributes.Append(xattributeNode);
					xattributeNode  = xmlMailDocument.CreateAttribute("ActualValue");
					xattributeNode.Value = getLocalizedTreeValueDynamically("MailboxesInbox").Trim().ToUpper();
					xmlCurrNode.Attributes.Append(xattributeNode);
					xattributeNode = xmlMailDocument.CreateAttribute("Code");
					xattributeNode.Value = xmlMailParentNode.ChildNodes.Count.ToString();
					xmlCurrNode.Attributes.Append(xattributeNode);
					xattributeNode  = xmlMailDocument.CreateAttribute("FolderType");
					xattributeNode.Value = FOLDER_INBOX_ATTR;
					xmlCurrNode.Attributes.Append(xattributeNode);
					xattributeNode  = xmlMailDocument.CreateAttribute("FolderId");
					xattributeNode.Value = "I_" + strUserMailboxGUID;
					xmlCurrNode.Attributes.Append(xattributeNode);
					xmlMailParentNode.AppendChild(xmlCurrNode);

				}

				// This is the same default for Sent Items, using the "S_" prefix.
				if (!boolSentCreated){
					System.Diagnostics.Trace.WriteLine("Sent Items folder found for mailbox:" + strUserMailboxGUID + ". Adding it now." , this._cat);
					xmlCurrNode = xmlMailDocument.CreateNode(XmlNodeType.Element, "Folder", null);
					xattributeNode = xmlMailDocument.CreateAttribute("Name");
					xattributeNode.Value = HttpUtility.HtmlEncode("Sent Items".Trim());
					xmlCurrNode.Attributes.Append(xattributeNode);
					xattributeNode  = xmlMailDocument.CreateAttribute("ActualValue");
					xattributeNode.Value = getLocalizedTreeValueDynamically("MailbooxesSentItems").Trim().ToUpper();
					xmlCurrNode.Attributes.Append(xattributeNode);
					xattributeNode = xmlMailDocument.CreateAttribute("Code");
					xattributeNode.Value = xmlMailParentNode.ChildNodes.Count.ToString();
					xmlCurrNode.Attributes.Append(xattributeNode);
					xattributeNode  = xmlMailDocument.CreateAttribute("FolderType");
					xattributeNode.Value = FOLDER_SENT_ATTR;
					xmlCurrNode.Attributes.Append(xattributeNode);
					xattributeNode  = xmlMailDocument.CreateAttribute("FolderId");
					xattributeNode.Value = "S_" + strUserMailboxGUID;
					xmlCurrNode.Attributes.Append(xattributeNode);
					xmlMailParentNode.AppendChild(xmlCurrNode);
				}
			}
			else
			{
				// The store returned no folders, so exactly two root nodes are added: Inbox on the
				// first pass and Sent Items on the second, each with a synthetic FolderId.
				System.Diagnostics.Trace.WriteLine("ListAllFolders returned null. Adding Inbox and Sent Items folder with special FolderID", this._cat);
				
				string strFolderName="";
				string strUserMailboxGUIDLie="";
				string strFolderTagValue="";
				for (inode = 0; inode < 2; inode++){
					if (inode == 0){
						strFolderTagValue = FOLDER_INBOX_ATTR;
						strFolderName="Inbox";
						strUserMailboxGUIDLie="I_" + strUserMailboxGUID;
					}
					else if (inode == 1){
						strFolderTagValue = FOLDER_SENT_ATTR;
						strFolderName="Sent Items";
						strUserMailboxGUIDLie="S_" + strUserMailboxGUID; 
					}

					System.Diagnostics.Trace.WriteLine("Info: Folder new create: " + strXPathQuery + ".", this._cat);
					xmlCurrNode = xmlMailDocument.CreateNode(XmlNodeType.Element, "Folder", null);
					xattributeNode = xmlMailDocument.CreateAttribute("Name");
					xattributeNode.Value = HttpUtility.HtmlEncode(strFolderName.Trim());
					xmlCurrNode.Attributes.Append(xattributeNode);
					xattributeNode  = xmlMailDocument.CreateAttribute("ActualValue");
					if (strFolderTagValue==FOLDER_INBOX_ATTR){
						xattributeNode.Value = getLocalizedTreeValueDynamically("MailboxesInbox").Trim().ToUpper();
					}
					else if (strFolderTagValue==FOLDER_SENT_ATTR){
						xattributeNode.Value = getLocalizedTreeValueDynamically("MailbooxesSentItems").Trim().ToUpper();
					}
					else if (strFolderTagValue==FOLDER_DEL_ATTR){
						xattributeNode.Value = getLocalizedTreeValueDynamically("MailbooxesDeletedItems").Trim().ToUpper();
					}
					else
						xattributeNode.Value = strFolderName.Trim().ToUpper();
					xmlCurrNode.Attributes.Append(xattributeNode);
					xattributeNode = xmlMailDocument.CreateAttribute("Code");
					xattributeNode.Value = xmlMailParentNode.ChildNodes.Count.ToString();
					xmlCurrNode.Attributes.Append(xattributeNode);
					xattributeNode  = xmlMailDocument.CreateAttribute("FolderType");
					xattributeNode.Value = strFolderTagValue;
					xmlCurrNode.Attributes.Append(xattributeNode);
					xattributeNode  = xmlMailDocument.CreateAttribute("FolderId");
					xattributeNode.Value = strUserMailboxGUIDLie;
					xmlCurrNode.Attributes.Append(xattributeNode);
					xmlMailParentNode.AppendChild(xmlCurrNode);
				}
			}
			
			// The root is attached last. XmlDocument allows only one root element, and the
			// declaration is already in place.
			xmlMailDocument.AppendChild(xmlMailParentNode);
			return xmlMailDocument;
		}

		/// <summary>
		/// Rejoins pieces from a Split on chrEscapeToLookFor where a piece ending in a backslash
		/// means the separator was escaped. The backslash is dropped and the separator is restored,
		/// and empty pieces are removed. Example: ["A\", "B", "C"] becomes ["A|B", "C"], and ["A",
		/// "", "B"] becomes ["A", "B"]. The input array is modified in place. Any error, including
		/// a null array, is rethrown as a plain Exception.
		/// </summary>
		public string[] cleanArrayFromEscapeCharacters(string[] MetaValues, char chrEscapeToLookFor)
		{
			string[] strResults;
			
			try{
				bool blnMerge = false;
				int counter = 0;
				for (int i = 0; i <= MetaValues.Length - 1; i++) 
				{
					// A merge replaces the current piece with the previous one (minus its last
					// character) plus the separator plus the current piece. It then empties the
					// previous piece and counts it for removal.
					if (blnMerge)// append previous to next string resulting in it disappearing in next iteration since it is empty
					{
						MetaValues[i]=MetaValues[i-1].Remove(MetaValues[i-1].Length-1,1) + chrEscapeToLookFor + MetaValues[i];
						MetaValues[i-1]="";
						counter++;
					}

					// Pieces that were empty from the split are also counted, so the result array
					// can be sized exactly.
					if (MetaValues[i].Length==0) //skip this one (mark merge to false and just continue) if this is the case
					{
						blnMerge=false;
						counter++;
					} 
					else if (MetaValues[i].Trim().Equals("\\")) //To be merged with previous and mark merge to true
					{
						blnMerge=true;
					}
					else
					{
						//ends with a backslash therefore merge to next
						if (MetaValues[i][MetaValues[i].Length-1].Equals('\\')){
							if (!MetaValues[i][MetaValues[i].Length-2].Equals(@"\"))
							{
								blnMerge = true;
								continue;
							}
						}
						
						blnMerge = false;
					}
				}

				// The length is the input length minus every counted blank. The loop below copies
				// the non-empty pieces in their original order.
				strResults = new string[MetaValues.Length- counter];
				int intArrCount = 0;
				
				for (int i = 0; i <=  MetaValues.Length - 1; i++)
				{
					if (MetaValues[i].Length>0)
					{
						strResults[intArrCount] = MetaValues[i];
						intArrCount++;
					}
				}
			}
			catch(Exception ex){	
				throw new Exception("An error occurred while cleanArrayFromEscapeCharacters(). Details: " + ex.Message);
			}
			return strResults;
		}

		/// <summary>
		/// Loads the navigation configuration from the profile's "xmlString" property, or from the
		/// file path in xdFile when that property is empty. After that, xdFile is only reused as a
		/// scratch variable. Under the first "Conversations" node it looks for a "Mailboxes" child
		/// and checks whether any entry's Page contains usrGuid. It returns null when the mailbox
		/// was added or no Mailboxes node exists, and the MailBoxAlreadyExists text otherwise.
		/// </summary>
		public string AddUserMailBox(string strUserName, string usrGuid, string xdFile)
		{
			Boolean blnIsFound = false;
			XmlDocument xmlDoc = new XmlDocument();

			string myVariable = (string)(Context.Profile.GetPropertyValue("xmlString"));
			if (String.IsNullOrEmpty(myVariable))
				xmlDoc.Load(xdFile);
			else
				xmlDoc.LoadXml(myVariable);

			XmlNodeList myNodeList = xmlDoc.SelectNodes("/FEConfiguration/Nodes/Node/Node");
			for (int i = 0; i < myNodeList.Count; i++)
			{ 
				xdFile = myNodeList.Item(i).Attributes["Name"].Value.ToString();
				if (xdFile == "Conversations")
				{
					XmlNodeList MetaDataNodes = myNodeList.Item(i).ChildNodes;
					for (int i2 = 0; i2 < MetaDataNodes.Count; i2++)
					{
						xdFile = MetaDataNodes.Item(i2).Attributes["Name"].Value.ToString();
						if (xdFile == "Mailboxes")
						{
							XmlNodeList mailNodes = MetaDataNodes.Item(i2).ChildNodes;
							for(int i3 = 0; i3< mailNodes.Count; i3++)
							{
								// Child nodes without attributes, such as comments or text, are
								// skipped.
								if (mailNodes.Item(i3).Attributes != null && mailNodes.Item(i3).Attributes["Page"].Value!=null)
								{
									xdFile = mailNodes.Item(i3).Attributes["Page"].Value.ToString();
									// This is a case-insensitive substring test on the whole Page
									// URL, and one match is enough.
									if (xdFile.IndexOf(usrGuid, StringComparison.OrdinalIgnoreCase)>-1){
										blnIsFound=true;
									}
								}
							}
							if (blnIsFound==false)
							{
								// The loaded document is only read here. The new nodes, with the
								// GUID lower-cased in their URLs, are added and saved through
								// GeneralHelper.Host.
								GeneralHelper genHelper = new GeneralHelper(Context);

								//add to navigation tree
								genHelper.Host.AddUserNode("mailboxlist.aspx", true, IMG_MAILBOXFLDR_16, "Mailbox", IMG_MAILBOXFLDR_16, MAILBOXROOT_ASPX + "?path=" + usrGuid.ToLower(), strUserName, "", "", "");
								genHelper.Host.AddUserNode("store.aspx", false, IMG_MAILBOXFLDR_16, "Mailbox", IMG_MAILBOXFLDR_16, MAILBOXFOLDER_ASPX + "?path=" + usrGuid.ToLower(), strUserName, "", "", "", false);
								genHelper.Host.SaveConfigFile();
								
								return null;
							}
							else
							{
								return ResourceHelper.MailHelper.MailBoxAlreadyExists;
							}
						}
					}
					i = myNodeList.Count;  // since outer loop is iterator and avoid subnode node count(longer time process)
				}
			}
			return null;
		}

		/// <summary>
		/// Uses the same configuration source and search as AddUserMailBox. When the GUID is found,
		/// it removes both the root and the folder-page nodes through GeneralHelper.Host and saves.
		/// It returns null on success or when no Mailboxes node exists, and the
		/// MailBoxDoesNotExists text when the GUID is absent.
		/// </summary>
		public string RemoveUserMailBox(string strUserName, string usrGuid, string xdFile)
		{
			Boolean blnIsFound = false;
			XmlDocument xmlDoc = new XmlDocument();

			string myVariable = (string)(Context.Profile.GetPropertyValue("xmlString"));
			if (string.IsNullOrEmpty(myVariable))
				xmlDoc.Load(xdFile);
			else
				xmlDoc.LoadXml(myVariable);

			XmlNodeList myNodeList = xmlDoc.SelectNodes("/FEConfiguration/Nodes/Node/Node");
			for (int i = 0; i < myNodeList.Count; i++)
			{ 
				xdFile = myNodeList.Item(i).Attributes["Name"].Value.ToString();
				if (xdFile == "Conversations")
				{
					XmlNodeList MetaDataNodes = myNodeList.Item(i).ChildNodes;
					for (int i2 = 0; i2 < MetaDataNodes.Count; i2++)
					{
						xdFile = MetaDataNodes.Item(i2).Attributes["Name"].Value.ToString();
						if (xdFile == "Mailboxes")
						{
							XmlNodeList mailNodes = MetaDataNodes.Item(i2).ChildNodes;
							for(int i3 = 0; i3< mailNodes.Count; i3++)
							{
								if (mailNodes.Item(i3).Attributes != null && mailNodes.Item(i3).Attributes["Page"].Value !=null)
								{
									xdFile = mailNodes.Item(i3).Attributes["Page"].Value.ToString();
									if (xdFile.IndexOf(usrGuid, StringComparison.OrdinalIgnoreCase)>-1){
										//does exits
										blnIsFound=true;
									}
								}
							}
							if (blnIsFound)
							{
								GeneralHelper genHelper = new GeneralHelper(Context);
								
								genHelper.Host.RemoveUserNode(MAILBOXROOT_ASPX + "?path=" + usrGuid.ToLower(), "mailboxlist.aspx");
								genHelper.Host.RemoveUserNode(MAILBOXFOLDER_ASPX + "?path=" + usrGuid.ToLower(), "mailboxlist.aspx");
								genHelper.Host.SaveConfigFile();
								return null; // No error message
							}
							else
							{
								return ResourceHelper.MailHelper.MailBoxDoesNotExists;
							}
						}
					}
					i = myNodeList.Count;  // since outer loop is iterator and avoid subnode node count(longer time process)
				}
			}
			return null;
		}

		/// <summary>
		/// Sorts the collection in place by Text using String.CompareTo, which is
		/// culture-sensitive, comparing each position with every later one. Nodes are not moved.
		/// Instead Text, Value, NavigateUrl, ImageUrl, child nodes and ExpandMode are swapped, and
		/// other properties stay where they were. Only this level is sorted. Example: C, A, B
		/// becomes A, C, B and then A, B, C.
		/// </summary>
		public void SortCollection(RadTreeNodeCollection nodes) {
			string textValue = "";
			RadTreeNodeCollection nodesValue = null;
			ExpandMode expandMethod = ExpandMode.ServerSide;
			for (int i = 0; i < nodes.Count; i++) {
				for (int x = i; x < nodes.Count; x++) {
					if (nodes[i].Text.CompareTo(nodes[x].Text) > 0)
					{
						textValue = nodes[i].Text;
						nodes[i].Text = nodes[x].Text;
						nodes[x].Text = textValue;
						
						textValue = nodes[i].Value;
						nodes[i].Value = nodes[x].Value;
						nodes[x].Value = textValue;
						
						textValue = nodes[i].NavigateUrl;
						nodes[i].NavigateUrl = nodes[x].NavigateUrl;
						nodes[x].NavigateUrl = textValue;
						
						textValue = nodes[i].ImageUrl;
						nodes[i].ImageUrl = nodes[x].ImageUrl;
						nodes[x].ImageUrl = textValue;

						// The children of nodes[i] are parked in a temporary collection and
						// cleared before the children of nodes[x] move in, and the parked ones
						// then go to nodes[x]. Without the clears, children would end up under
						// both nodes.
						nodesValue = new RadTreeNodeCollection(nodes[i].Owner);
						foreach (RadTreeNode node in nodes[i].Nodes){
							nodesValue.Add(node);
						}
						nodes[i].Nodes.Clear();

						foreach (RadTreeNode node in nodes[x].Nodes){
							nodes[i].Nodes.Add(node);
						}
						nodes[x].Nodes.Clear();

						foreach (RadTreeNode node in nodesValue){
							nodes[x].Nodes.Add(node);
						}

						expandMethod = nodes[i].ExpandMode;
						nodes[i].ExpandMode = nodes[x].ExpandMode;
						nodes[x].ExpandMode = expandMethod;
					}
				}
			}
		}

		/// <summary>
		/// Reads the same configuration source and returns one MailboxUser for each Mailboxes entry
		/// whose lower-cased Page contains "mailboxroot.aspx?path=". It returns an empty list when
		/// there is none. Example: "MailboxRoot.aspx?path=ABC" yields the value "abc", so the
		/// returned GUIDs are always lower-case.
		/// </summary>
		public List<MailboxUser> LoadListOfUsers(string xdFile)
		{
			List<MailboxUser> users=new List<MailboxUser>(0);

			XmlDocument xmlDoc = new XmlDocument();
			string myVariable = (string)(Context.Profile.GetPropertyValue("xmlString"));
			if (String.IsNullOrEmpty(myVariable))
				xmlDoc.Load(xdFile);
			else
				xmlDoc.LoadXml(myVariable);

			XmlNodeList myNodeList = xmlDoc.SelectNodes("/FEConfiguration/Nodes/Node/Node");
			for (int i = 0; i < myNodeList.Count; i++)
			{ 
				xdFile = myNodeList.Item(i).Attributes["Name"].Value.ToString();
				if (xdFile == "Conversations")
				{
					XmlNodeList MetaDataNodes = myNodeList.Item(i).ChildNodes;
					for (int i2 = 0; i2 < MetaDataNodes.Count; i2++)
					{
						xdFile = MetaDataNodes.Item(i2).Attributes["Name"].Value.ToString();
						if (xdFile == "Mailboxes")
						{
							XmlNodeList mailNodes = MetaDataNodes.Item(i2).ChildNodes;
							for(int i3 = 0; i3< mailNodes.Count; i3++)
							{
								if (mailNodes.Item(i3).Attributes != null && mailNodes.Item(i3).Attributes["Page"].Value !=null)
								{
									xdFile = mailNodes.Item(i3).Attributes["Page"].Value.ToString();
									xdFile = xdFile.ToLower();
									if (xdFile.Contains("mailboxroot.aspx?path="))
									{
										users.Add(new MailboxUser(mailNodes.Item(i3).Attributes["Name"].Value, xdFile.Replace("mailboxroot.aspx?path=","")));
									}
								}
							}
							// Stops the middle loop after the first Mailboxes node.
							i2 = MetaDataNodes.Count;  // since outer loop is iterator
						}
					}
					i = myNodeList.Count;  // since outer loop is iterator and avoid subnode node count(longer time process)
				}
			}
			return users;
		}

		/// <summary>
		/// Uses the "mailbox.aspx?path=" prefix when the URL contains "mailbox.aspx"
		/// (case-sensitive), and "mailboxroot.aspx?path=" otherwise. The text after the prefix is
		/// URL-decoded, and the part before the first '|' is the GUID. The rest is split into
		/// folder segments and unescaped. Example: "mailbox.aspx?path=abc%7CInbox%7CWork" gives
		/// "abc" and ["Inbox", "Work"].
		/// </summary>
		public string GetMailboxGUIDFromURL(string strUrl, out string strFullName,out string[] strFolderPath)
		{
			string MAIN_LEVEL_ACCESS_VALUE = MAILBOXFOLDER_ASPX + "?path=";
			if (strUrl.IndexOf(MAILBOXFOLDER_ASPX)<0){
				MAIN_LEVEL_ACCESS_VALUE = MAILBOXROOT_ASPX + "?path=";
			}
			string strReturn = null;
			strFullName = null;

			try
			{
				string strPath = strUrl;
				strPath = HttpUtility.UrlDecode(strPath.Substring(strPath.IndexOf(MAIN_LEVEL_ACCESS_VALUE) + MAIN_LEVEL_ACCESS_VALUE.Length));

				if(strPath.IndexOf('|') < 0){
					strFolderPath	= new string[0];
					strReturn		= strPath;
				}
				else{
					// Every occurrence of the tail starting at the first '|' is replaced with "",
					// which leaves the text before that '|'.
					strReturn		= strPath.Replace(strPath.Substring(strPath.IndexOf('|')), "");
	
					strPath			= strPath.Substring(strPath.IndexOf('|') + 1);
					strFolderPath	= strPath.Split('|');

					strFolderPath = cleanArrayFromEscapeCharacters(strFolderPath, '|');
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: While getting folder structure GetMailboxGUIDFromURL(). Details: " + ex.Message, _cat);
				throw new Exception("Exception while getting folder structure");
			}
			
			try
			{
				BradaTro.Ada.Services.AdaInformation ada = BradaTro.Ada.Services.AdaInformation.CreateInstance();
				BradaTro.Ada.Security.AdaIdentity aidId;

				// A known user gives "DisplayName (Name)". If that lookup throws, the store's user
				// list is searched by UserUniqueId, ignoring case, and a match gives
				// "[DisplayName] (Deleted)". With no match, strFullName stays null.
				try
				{
					aidId = ada.GetUserByID(strReturn);
					strFullName = string.Format("{0} ({1})", aidId.DisplayName, aidId.Name);
				}
				catch (Exception ex)
				{
					using (BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false))
					{
						global::Store.Core.EmailMessageRetrieval objEMR = global::Store.Core.EmailMessageRetrieval.CreateInstance();
						
						foreach (var emUserAliases in objEMR.GetAllUsers(null))
						{
							if (strReturn.Equals(emUserAliases.UserUniqueId,StringComparison.InvariantCultureIgnoreCase))
							{
								strFullName = "[" + emUserAliases.DisplayName + "] (Deleted)";
								break;
							}
						}
					}
					System.Diagnostics.Trace.WriteLine("Info: Mailbox could not be retrieved from Existing Users, Retreiving deleted. Details: " + ex.Message, _cat);
				}

				System.Diagnostics.Trace.WriteLine("Info: Mailbox being read in GetMailboxGUIDFromURL().", _cat);
				return strReturn;
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: While reading user mailbox name GetMailboxGUIDFromURL(). Details: " + ex.Message, _cat);
				throw new Exception("Exception While reading user mailbox name");
			}
		}

		/// <summary>
		/// Does the same URL parsing as the overload above, without looking up the user name.
		/// </summary>
		public string GetMailboxGUIDFromURL(string strUrl, out string[] strFolderPath)
		{
			string MAIN_LEVEL_ACCESS_VALUE = MAILBOXFOLDER_ASPX + "?path=";
			if (strUrl.IndexOf(MAILBOXFOLDER_ASPX)<0){
				MAIN_LEVEL_ACCESS_VALUE = MAILBOXROOT_ASPX + "?path=";
			}
			string strReturn = null;

			try
			{
				string strPath = strUrl;
				strPath = HttpUtility.UrlDecode(strPath.Substring(strPath.IndexOf(MAIN_LEVEL_ACCESS_VALUE) + MAIN_LEVEL_ACCESS_VALUE.Length));

				if(strPath.IndexOf('|') < 0){
					strFolderPath	= new string[0];
					strReturn		= strPath;
				}
				else{
					strReturn		= strPath.Replace(strPath.Substring(strPath.IndexOf('|')), "");
	
					strPath			= strPath.Substring(strPath.IndexOf('|') + 1);
					strFolderPath	= strPath.Split('|');

					strFolderPath = cleanArrayFromEscapeCharacters(strFolderPath, '|');
				}

				return strReturn;
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: While getting folder structure GetMailboxGUIDFromURL(). Details: " + ex.Message, _cat);
				throw new Exception("Exception while getting folder structure");
			}
			
		}

		/// <summary>
		/// Parses the GUID the same way and resolves the display name with the same deleted-user
		/// fallback. Any folder part of the URL is ignored.
		/// </summary>
		public string GetMailboxGUIDFromURL(string strUrl, out string strFullName)
		{
			string MAIN_LEVEL_ACCESS_VALUE = MAILBOXFOLDER_ASPX + "?path=";
			if (strUrl.IndexOf(MAILBOXFOLDER_ASPX)<0){
				MAIN_LEVEL_ACCESS_VALUE = MAILBOXROOT_ASPX + "?path=";
			}
			string strReturn = null;
			strFullName = null;
			string strPath;

			try{
				strPath = strUrl;
				strPath = HttpUtility.UrlDecode(strPath.Substring(strPath.IndexOf(MAIN_LEVEL_ACCESS_VALUE) + MAIN_LEVEL_ACCESS_VALUE.Length));
			}
			catch(Exception ex){
				System.Diagnostics.Trace.WriteLine("Error: While getting folder structure GetMailboxGUIDFromURL(). Details: " + ex.Message, _cat);
				throw new Exception("Exception while getting folder structure");
			}

			if(strPath.IndexOf('|') < 0)
				strReturn		= strPath;
			else{
				strReturn		= strPath.Replace(strPath.Substring(strPath.IndexOf('|')), "");
				strPath			= strPath.Substring(strPath.IndexOf('|') + 1);
			}
			
			
			try
			{
				BradaTro.Ada.Services.AdaInformation ada;
				BradaTro.Ada.Security.AdaIdentity aidId;

				try
				{
					ada = BradaTro.Ada.Services.AdaInformation.CreateInstance();
					aidId = ada.GetUserByID(strReturn);
					strFullName = string.Format("{0} ({1})", aidId.DisplayName, aidId.Name);
				}
				catch (Exception ex)
				{
					using (BradaTro.Ada.Security.AdaCallContext ctx = BradaTro.Ada.Security.AdaCallContext.Enter(false))
					{
						global::Store.Core.EmailMessageRetrieval objEMR = global::Store.Core.EmailMessageRetrieval.CreateInstance();
						
						foreach (var emUserAliases in objEMR.GetAllUsers(null))
						{
							if (strReturn.Equals(emUserAliases.UserUniqueId,StringComparison.InvariantCultureIgnoreCase))
							{
								strFullName = "[" + emUserAliases.DisplayName + "] (Deleted)";
								break;
							}
						}
					}
					System.Diagnostics.Trace.WriteLine("Info: Mailbox could not be retrieved from Existing Users, Retreiving deleted. Details: " + ex.Message, _cat);
				}

				System.Diagnostics.Trace.WriteLine("Info: Mailbox being read in GetMailboxGUIDFromURL().", _cat);
				return strReturn;
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: While reading user mailbox name GetMailboxGUIDFromURL(). Details: " + ex.Message, _cat);
				throw new Exception("Exception While reading user mailbox name");
			}
		}

		/// <summary>
		/// Looks only for the "mailbox.aspx?path=" prefix, with no fallback to mailboxroot.aspx,
		/// and returns the text before the first '|'.
		/// </summary>
		public string GetMailboxGUIDFromURL(string strUrl)
		{
			string MAIN_LEVEL_ACCESS_VALUE = MAILBOXFOLDER_ASPX + "?path=";
			string strReturn = null;
			string strPath;

			try{
				strPath = strUrl;
				strPath = HttpUtility.UrlDecode(strPath.Substring(strPath.IndexOf(MAIN_LEVEL_ACCESS_VALUE) + MAIN_LEVEL_ACCESS_VALUE.Length));
			}
			catch(Exception ex){
				System.Diagnostics.Trace.WriteLine("Error: While getting folder structure GetMailboxGUIDFromURL(). Details: " + ex.Message, _cat);
				throw new Exception("Exception while getting folder structure");
			}

			if(strPath.IndexOf('|') < 0)
				strReturn		= strPath;
			else{
				strReturn		= strPath.Replace(strPath.Substring(strPath.IndexOf('|')), "");
			}
			
			return strReturn;
		}

		/// <summary>
		/// Returns a new XmlDocument on every call, parsed from the cached string, so callers can
		/// change it without touching the cache. A missing or whitespace-only entry causes the tree
		/// to be rebuilt from the store and cached again. This uses the context field directly.
		/// </summary>
		public XmlDocument getMailboxXMLValue(string strGUID){
			XmlDocument returnValue = null;
			Boolean blnTraceMessage = false;
			if (context.Cache[createCACHEXMLGUIDKeyString(strGUID)] == null)
			{
				blnTraceMessage = true;
				System.Diagnostics.Trace.WriteLine("Info: XML file in cache is null ", this._cat);
			}
			else if (context.Cache[createCACHEXMLGUIDKeyString(strGUID)].ToString().Trim() == "")
			{
				blnTraceMessage = true;
				System.Diagnostics.Trace.WriteLine("Info: XML file in cache is empty ", this._cat);
			}

			if (blnTraceMessage){

				System.Diagnostics.Trace.WriteLine("Info: XML not found in cache. Creating XML from structure ", this._cat);
				returnValue = createXMLMailboxFolderStructure(strGUID);
				setMailboxXMLValue(strGUID, returnValue.OuterXml);
				
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Info: XML found in cache. Reading it and loading ", this._cat);
				returnValue = new XmlDocument();
				returnValue.LoadXml(context.Cache[createCACHEXMLGUIDKeyString(strGUID)].ToString());
			}
			return returnValue;

		}

		public string[] getMailboxFolderIds(string strMailboxGUID, string strFolderPath, Boolean blnSearchSubFolders)
		{
			string strXPath = "";
			string strFolderID = "";
			string strFolderIDChild = "";
			XmlNode xmlFolderNode = null;
			XmlDocument xmlDoc = this.getMailboxXMLValue(strMailboxGUID);
			
			System.Diagnostics.Trace.WriteLine("Info: PATH: " + strFolderPath, this._cat);
			System.Diagnostics.Trace.WriteLine("Info: XML: " + xmlDoc.OuterXml, this._cat);

			System.Diagnostics.Trace.WriteLine("Info: Generating XPath for the following folder path: " + strFolderPath, this._cat);
			try{
				strXPath = GenerateSearchXPathQuery(strFolderPath);
			}
			catch(Exception ex){
				System.Diagnostics.Trace.WriteLine("ERROR: An error occured while GenerateSearchXPathQuery Emptying XPath query, Details: " + ex.Message, this._cat);
				// An empty query cannot select a node, so this case ends with the method returning
				// null.
				strXPath = "";
			}
			System.Diagnostics.Trace.WriteLine("Info: XPath to search: " + strXPath, this._cat);
			try{
				xmlFolderNode = xmlDoc.SelectSingleNode(strXPath);
			}
			catch(Exception ex){
				System.Diagnostics.Trace.WriteLine("ERROR: An error occured while parsing XPATH: " + strXPath + ", Setting folderID = null, Details: " + ex.Message, this._cat);
			}
			if (xmlFolderNode != null){
				if (xmlFolderNode.Attributes["FolderId"] != null){
					strFolderID = xmlFolderNode.Attributes["FolderId"].Value;
				}
				else{
					strFolderID = "";
					System.Diagnostics.Trace.WriteLine("Info: Folder ID not set for folder node found.", this._cat);
					return null;
				}
			}
			else{
				System.Diagnostics.Trace.WriteLine("Info: Folder could not be found.", this._cat);
				return null;
			}

			// With subfolders requested, descendant ids are appended after the node's own id. When
			// the node's id is empty, the descendant ids are used on their own. If both are empty,
			// Split returns a single empty string rather than an empty array.
			if (blnSearchSubFolders){
				System.Diagnostics.Trace.WriteLine("Info: Search subfolders.", this._cat);
				if (strFolderID.Trim() != ""){
					strFolderIDChild = getSubFoldersFolderIds(xmlFolderNode);
					if (strFolderIDChild.Trim() != "")
						strFolderID = strFolderID + "," + strFolderIDChild;
				}
				else
					strFolderID = getSubFoldersFolderIds(xmlFolderNode);
			}
			else
				System.Diagnostics.Trace.WriteLine("Info: Subfolders not searched.", this._cat);
			System.Diagnostics.Trace.WriteLine("Info: FolderIDs found: " + strFolderID, this._cat);
			return strFolderID.Split(',');
		}

		private string GenerateSearchXPathQuery(String strFolderPath)
		{
			string[] arrSegments;
			string strSpecialPartStart = "";
			string strSpecialPartEnd = "";
			string strQuery = "Mailbox";

			arrSegments = strFolderPath.Split('\\');
			foreach (string strSegment in arrSegments)
			{
				// An opening quote begins a pending name. strSpecialPartEnd meanwhile builds the
				// fallback query that treats the same segments as separate steps.
				if (strSegment[0] == '"')
				{
					if (strSpecialPartStart != "")
					{
						// A second opening quote before any closing one writes the pending name as
						// its own step, with its quote restored, and starts a new pending name.
						strQuery += String.Format("/Folder[@ActualValue={0}]", FilterInvalidCharactersForXPath("\"" + strSpecialPartStart.ToUpper().Trim()));
						strSpecialPartStart = strSegment.Substring(1);
					}
					else
						strSpecialPartStart = strSegment.Substring(1);
					
					if (strSpecialPartEnd != "")
					{
						strSpecialPartEnd += String.Format("/Folder[@ActualValue={0}]", FilterInvalidCharactersForXPath((strSegment).ToUpper().Trim()));
					}
					else
					{
						strSpecialPartEnd = strQuery + String.Format("/Folder[@ActualValue={0}]",FilterInvalidCharactersForXPath((strSegment).ToUpper().Trim()));
					}
				}
				else if (strSegment[strSegment.Length - 1] == '"')
				{
					if (strSpecialPartStart != "")
					{
						strSpecialPartStart = strSpecialPartStart + "\\" + strSegment.Substring(0,strSegment.Length-1);
						strQuery += String.Format("/Folder[@ActualValue={0}]",FilterInvalidCharactersForXPath(strSpecialPartStart.ToUpper().Trim()));
					}
					else
						strQuery += String.Format("/Folder[@ActualValue={0}]",FilterInvalidCharactersForXPath((strSegment).ToUpper().Trim()));

					strSpecialPartStart = "";
					strSpecialPartEnd = "";
				}
				else if (strSpecialPartStart != "")
				{
					strSpecialPartStart = strSpecialPartStart + "\\" + strSegment;
					strSpecialPartEnd += String.Format("/Folder[@ActualValue={0}]", FilterInvalidCharactersForXPath((strSegment).ToUpper().Trim()));
				}
				else
				{
					strQuery += String.Format("/Folder[@ActualValue={0}]", FilterInvalidCharactersForXPath((strSegment).ToUpper().Trim()));
					strSpecialPartStart = "";
					strSpecialPartEnd = "";
				}
			}
			// Still pending at the end means the quote was never closed, so the per-segment
			// fallback query is returned instead.
			if (strSpecialPartStart != ""){
				strQuery = strSpecialPartEnd;
				strSpecialPartStart = "";
				strSpecialPartEnd = "";
			}
			return strQuery;
		}

		/// <summary>
		/// XPath 1.0 string literals cannot escape quotes, so a delimiter is chosen that the value
		/// does not contain. Values with only ' are wrapped in double quotes, values with only " in
		/// single quotes, and values with neither in double quotes. Values with both become
		/// concat() pieces. Example: A'B"C becomes concat("A'" , 'B"' , "C").
		/// </summary>
		private string FilterInvalidCharactersForXPath(string input)
		{
			string strResult="";
			string strHolder="";
			if (input.Contains("\"") && input.Contains("'"))
			{
				for (int i = 0; i < input.Length; i++)
				{
					char chr = input[i];
					if (chr.Equals('\''))
					{
						if (strResult != "")
							strResult += " , ";
						// Each quote character ends a piece and is placed inside a literal
						// delimited by the other quote kind, so the original order is kept.
						strResult = strResult + "\"" + strHolder + "'\"";
						strHolder = "";
					}
					else if (input[i].Equals('"'))
					{
						if (strResult != "")
							strResult += " , ";
						strResult = strResult + "'" + strHolder + "\"'";
						strHolder = "";
					}
					else
						strHolder = strHolder + input[i];
				}
				if (strHolder != "")
				{
					strResult = strResult + " , \"" + strHolder + "\"";
					strHolder = "";
				}
				strResult = String.Format("concat({0})", strResult);
				return strResult;
			}
			else if (!input.Contains("\"") && input.Contains("'"))
			{
				return String.Format("\"{0}\"", input);
			}
			else if (input.Contains("\"") && !input.Contains("'"))
			{
				return String.Format("'{0}'", input);
			}
			return String.Format("\"{0}\"", input);
		}

		/// <summary>
		/// Walks all descendants depth-first, each node before its children, and joins their
		/// non-empty FolderId values with commas. A stored value may already contain commas from
		/// merged ids. Example: children X (F2, with child Y = F3) and Z ("") give "F2,F3".
		/// </summary>
		private string getSubFoldersFolderIds(XmlNode parentFolderNode)
		{
			string strFolderID = "";
			string strFolderIDChild = "";
			System.Diagnostics.Trace.WriteLine("Info: Looping through folder subnodes", this._cat);
			foreach  (XmlNode node in parentFolderNode.ChildNodes){
				if (node.Attributes["FolderId"] != null){
					if (strFolderID != "" && node.Attributes["FolderId"].Value.Trim() != "")
					{
						strFolderID = strFolderID + "," + node.Attributes["FolderId"].Value;
						System.Diagnostics.Trace.WriteLine("Info: New folder ID found: "  + node.Attributes["FolderId"].Value, this._cat);
					}
					else{
						// This branch covers the first id and also empty ids. Appending an empty
						// value leaves the string unchanged.
						strFolderID = strFolderID + node.Attributes["FolderId"].Value;
						System.Diagnostics.Trace.WriteLine("Info: First folder ID found: "  + strFolderID, this._cat);
					}
				}
				else
					System.Diagnostics.Trace.WriteLine("Info: Null folder ID found", this._cat);
				if (strFolderID.Trim() == ""){
					strFolderID = getSubFoldersFolderIds(node);
				}
				else{
					strFolderIDChild = getSubFoldersFolderIds(node);
					if (strFolderIDChild.Trim() != "")
						strFolderID = strFolderID + "," + strFolderIDChild;
				}
			}
			return strFolderID;
		}

		/// <summary>
		/// Wraps the key as the Name of a child Node under a throwaway root and passes the root to
		/// MarResources.ResourceHelper.processTreeNodes. It returns whatever Name the first child
		/// has afterwards, so if that call leaves the attribute alone, the key itself is returned.
		/// </summary>
		public string getLocalizedTreeValueDynamically(string referenceString)
		{
			string returnValue = referenceString;

			XmlDocument objXMLDoc = new XmlDocument();
			XmlNode objXMLRootNode = objXMLDoc.CreateNode(XmlNodeType.Element, "Node", null);
			XmlNode objXMLCurrNode = objXMLDoc.CreateNode(XmlNodeType.Element, "Node", null);
			XmlAttribute objXMLAttb = objXMLDoc.CreateAttribute("Name");
			objXMLAttb.Value = returnValue;
			objXMLCurrNode.Attributes.Append(objXMLAttb);
			objXMLRootNode.AppendChild(objXMLCurrNode);
			objXMLRootNode = MarResources.ResourceHelper.processTreeNodes(objXMLRootNode);
			returnValue = objXMLRootNode.ChildNodes[0].Attributes["Name"].Value;
			objXMLDoc = null;
			objXMLAttb = null;
			objXMLRootNode = null;
			objXMLCurrNode = null;
			return returnValue;
		}

		/// <summary>
		/// Locks on the shared Cache object while it checks and then writes, so two requests do not
		/// insert the same key at once. A null XML removes the entry. A new entry is inserted with
		/// an absolute expiry and High priority. An existing entry is replaced through the indexer,
		/// which does not pass that expiry or priority.
		/// </summary>
		public void setMailboxXMLValue(string strGUID, string strXML)
		{
			string strCACHEKey = createCACHEXMLGUIDKeyString(strGUID);
			lock(context.Cache)
			{
					if (strXML == null)
					{	
						if (context.Cache[strCACHEKey] != null)
							context.Cache.Remove(strCACHEKey);
					}
					else if (context.Cache[strCACHEKey] == null)
					{
						int intMailCacheDuration = 2;
						// The duration in minutes comes from MailboxCacheMinutesDuration. A
						// missing or blank setting keeps 2. "5" gives 5. "abc" fails TryParse,
						// which sets 0, and is then reset to 2.
						if ((!String.IsNullOrEmpty((System.Configuration.ConfigurationManager.AppSettings["MailboxCacheMinutesDuration"] ?? "").Trim())) && (!int.TryParse(System.Configuration.ConfigurationManager.AppSettings["MailboxCacheMinutesDuration"], out intMailCacheDuration)))
						{
							intMailCacheDuration = 2;	
						}
						context.Cache.Insert(strCACHEKey, strXML, null, System.DateTime.Now.AddMinutes(intMailCacheDuration), TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
					}
					else
						context.Cache[strCACHEKey] = strXML;

			}
		}

		/// <summary>
		/// Both getMailboxXMLValue and setMailboxXMLValue build their key here, so they always
		/// refer to the same cache entry for a given GUID string.
		/// </summary>
		private string createCACHEXMLGUIDKeyString(string strGUID)
		{
			return "MAILBOX.GUID." + strGUID;
		}
	}
}

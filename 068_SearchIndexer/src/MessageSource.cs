/*
 * Turns a batch of email messages into documents that an index engine pulls one at a time through
 * the DataSource overrides. Each GetNextDoc call first records how the previous document ended, in
 * the DocId-to-message map or in the failed-message list. It then advances and prepares the next
 * message: metadata goes into DocFields, and the body and optional attachments are retrieved,
 * converted and merged into DocText or, when too large for memory, into a spool file behind
 * DocStream. A shared stop event is polled between stages, and a second event is reset while
 * GetNextDoc runs. StartVssOperation and EndVssOperation bracket work with the VSS writer
 * listener.
 */
using System;
using System.IO;
using System.Text;
using System.Configuration;
using System.Diagnostics;
using dtSearch.Engine;
using Store.Dal.Elements.Email;
using BradaTro.Ada.Security;
using Search.Management;
using BradaTro.Utilities;
using Search.Common;
using System.Collections.Generic;
using System.Collections.Specialized;
using Store.Core;
using System.Threading;
using System.Xml;
using LANDETRO.VSS;

namespace Search.Indexer
{
	/// <summary>
	/// Holds per-document state between calls: currentPos, fields, BodyString, spoolFile and
	/// MessageFailed are all written during one GetNextDoc call and read by the next one, so the
	/// calls must stay sequential on one instance.
	/// </summary>
	internal class MessageSource : DataSource, IDisposable
	{
		#region Constants

		public const int MaxWordLength = 128;
		public const int MaxStoredFieldLength = 4096;
		/// <summary>
		/// Upper bound on the characters kept in the xmlsender and xmlto fields; ExtractField stops
		/// adding address elements once the serialized list would exceed it.
		/// </summary>
		public const int MaxXMLStoredFieldLength = 512;

		/// <summary>
		/// The diagnostic category for this class.
		/// </summary>
		private const string _cat = "IndexDataSource";
		/// <summary>
		/// Holds the category name for the Failed Messages.
		/// </summary>
		private const string CATEGORYFAILED = "FailedMessages";

		#endregion

		#region Data members

		/// <summary>
		/// Maps the engine's DocId to the message for every document whose indexing ended without
		/// an error; filled by GetNextDoc when it moves past a document and cleared by Rewind.
		/// </summary>
		Dictionary<int, DetailedMessage> messages;
        /// <summary>
        /// Input batch, addressed by currentPos; CurrentMessage casts each element to
        /// DetailedMessage, so any other GenericMessage subtype throws when reached.
        /// </summary>
        GenericMessage[] msgToIndex;
        /// <summary>
        /// Polled with a zero timeout before and between the preparation stages; once it is set,
        /// GetNextDoc throws IndexingCancelled internally and returns false.
        /// </summary>
        ManualResetEvent stopEvent;
		/// <summary>
		/// Set when two successfully indexed documents report the same DocId; the later message
		/// then replaces the earlier one in messages.
		/// </summary>
		public bool BatchFailed;
		/// <summary>
		/// Set by GetNextDoc's catch blocks when preparing a document throws, and consumed (reset)
		/// at the next call, which adds the message to failedMessages.
		/// </summary>
		public bool MessageFailed;
		/// <summary>
		/// Rebuilt for every message by ExtractFields: field name to the list of values written for
		/// it.
		/// </summary>
		Dictionary<string, StringCollection> fields;
		Guid databaseId;
        GenericSearchConfiguration.IndexingOptions options;
        private string bodyString;
		// The merge file the current document is read from (through DocStream), or null.
		private string spoolFile;
		/// <summary>
		/// -1 means no document is current yet, so the first GetNextDoc call moves to index 0.
		/// </summary>
		private int currentPos = -1;
		/// <summary>
		/// Created signalled; GetNextDoc resets it on entry and sets it again in its finally block.
		/// </summary>
		private ManualResetEvent finishedEvent;
		private VssWriterListener vssWriter;
		/// <summary>
		/// Participation returned by the listener in StartVssOperation; EndVssOperation disposes it
		/// and clears the field.
		/// </summary>
		private VssWriterListener.VssParticipation vssp;
		#endregion

		#region Public properties
        /// <summary>
        /// Created on the first failure; holds the MessageId of every document that failed, whether
        /// preparation threw or the base reported WasDocError.
        /// </summary>
        public List<int> failedMessages;

		public Dictionary<int, DetailedMessage> Messages
		{
			get { return messages; }
		}

		public int CurrentPos
		{
			get { return currentPos; }
			set { currentPos = value; }
		}

		/// <summary>
		/// Returns null when currentPos is -1 or past the end of the batch; GetNextDoc uses that
		/// null to detect that no documents are left.
		/// </summary>
		public DetailedMessage CurrentMessage
		{
			get
			{
                if (CurrentPos > -1 && CurrentPos < msgToIndex.Length)
                    return (DetailedMessage)msgToIndex[CurrentPos];
				return null;
			}
		}

		public string BodyString
		{
			get { return bodyString; }
			set { bodyString = value; }
		}

		/// <summary>
		/// Lets another thread wait until no GetNextDoc call is in progress, because the event is
		/// unsignalled only while one runs.
		/// </summary>
		public ManualResetEvent FinishedEvent
		{
			get { return finishedEvent; }
		}

        #endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageSource"/> class.
		/// </summary>
		/// <param name="_msgToIndex">The _msg to index.</param>
		/// <param name="_options">The _options.</param>
		public MessageSource(GenericMessage[] _msgToIndex, ManualResetEvent _stopEvent, Guid _databaseId, GenericSearchConfiguration.IndexingOptions _options, VssWriterListener _vssWriter)
		{
            stopEvent = _stopEvent;
			msgToIndex = _msgToIndex;
			// The map is sized for the whole batch, since at most one entry per message is added;
			// a null array throws here on Length.
			messages = new Dictionary<int, DetailedMessage>(msgToIndex.Length);
			databaseId = _databaseId;
			options = _options;
			// Starts signalled so that waiting on FinishedEvent before the first GetNextDoc call
			// returns at once.
			finishedEvent = new ManualResetEvent(true);
			vssWriter = _vssWriter;
			Trace.WriteLine("MessageSource created. Emails: " + msgToIndex.Length, _cat);
		}
		#endregion

		#region Extract document fields

        /// <summary>
        /// Appends the values of one field of the current message to fields, creating the
        /// collection first; several keys also fill companion keys (subjectd, xmlsender, xmlto,
        /// prioid, recvdates/recvdate, sentdates/sentdate, msgsize). An unknown key gets an empty
        /// collection and no values. currentPos must point at a valid DetailedMessage.
        /// </summary>
        private void ExtractField(string key)
        {
            DetailedMessage dm = (DetailedMessage)msgToIndex[currentPos];

            // The collection exists even when no value is added; ExtractFields writes nothing for
            // an empty collection, so this is harmless.
            if (!this.fields.ContainsKey(key))
                this.fields[key] = new StringCollection();

            switch (key.ToString())
            {
                case "marcid":
                    this.fields[key].Add(dm.MessageId.ToString());
                    break;
                case "msgid":
                    if (dm.InetMessageId != null)
                        this.fields[key].Add(dm.InetMessageId);
                    break;
                case "priority":
                    this.fields[key].Add(dm.Priority.ToString());
                    break;
                case "subject":
                    if (dm.Subject != null)
                    {
                        this.fields[key].Add(dm.Subject);

                        if (!this.fields.ContainsKey("subjectd"))
                            this.fields["subjectd"] = new StringCollection();
                        this.fields["subjectd"].Add(dm.Subject);
                    }
                    break;
                case "sender":
                    // With no address collection neither the sender values nor the xmlsender field
                    // are produced. Sender, From and EFrom addresses all count for the plain
                    // values.
                    if (dm.AddressCollection == null)
                        break;
                    for (int i = 0; i < dm.AddressCollection.Length; i++)
                        if (dm.AddressCollection[i].Type == AddressType.Sender || dm.AddressCollection[i].Type == AddressType.From || dm.AddressCollection[i].Type == AddressType.EFrom)
                        {
                            if (dm.AddressCollection[i].Email != null)
                                this.fields[key].Add(dm.AddressCollection[i].Email);
                            if (dm.AddressCollection[i].DisplayName != null)
                                this.fields[key].Add(dm.AddressCollection[i].DisplayName);
                        }
                    // The XML form keeps only Sender and From addresses that have both an email
                    // and a display name, as elements e with attribute d (display name cut to 50
                    // characters) and a (email) under a root es.
                    string metakey = "xmlsender";
                    if (!this.fields.ContainsKey(metakey))
                        this.fields[metakey] = new StringCollection();
                    XmlDocument xdoc = new XmlDocument();
                    XmlNode entities = xdoc.AppendChild(xdoc.CreateElement("es"));
                    string salvagedentities = "";
                    for (int i = 0; i < dm.AddressCollection.Length; i++)
                    {
                        if ((dm.AddressCollection[i].Type == AddressType.Sender || dm.AddressCollection[i].Type == AddressType.From) && !(dm.AddressCollection[i].Email == null || dm.AddressCollection[i].DisplayName == null))
                        {
                            XmlNode entity = entities.AppendChild(xdoc.CreateElement("e"));
                            XmlAttribute displayname = entity.Attributes.Append(xdoc.CreateAttribute("d"));
                            displayname.Value = (dm.AddressCollection[i].DisplayName.Length > 50) ? dm.AddressCollection[i].DisplayName.Substring(0, 50) : dm.AddressCollection[i].DisplayName;
                            XmlAttribute address = entity.Attributes.Append(xdoc.CreateAttribute("a"));
                            address.Value = dm.AddressCollection[i].Email;
                        }
                        // Checked after every address: if the list has passed the limit the loop
                        // stops, and the last value within the limit is stored. Example: element
                        // lists of 300, 450 and 600 characters store the 450-character version; if
                        // the first element alone exceeds 512, an empty string is stored and later
                        // skipped.
                        if (entities.InnerXml.Length > MessageSource.MaxXMLStoredFieldLength)
                            break;
                        // InnerXml of the root holds only the child elements, so the stored text
                        // carries no es wrapper.
                        salvagedentities = entities.InnerXml;
                    }
                    this.fields[metakey].Add(salvagedentities);
                    break;
                case "to":
                    if (dm.AddressCollection == null)
                        break;
                    for (int i = 0; i < dm.AddressCollection.Length; i++)
                        if (dm.AddressCollection[i].Type == AddressType.To || dm.AddressCollection[i].Type == AddressType.CC)
                        {
                            if (dm.AddressCollection[i].Email != null)
                                this.fields[key].Add(dm.AddressCollection[i].Email);
                            if (dm.AddressCollection[i].DisplayName != null)
                                this.fields[key].Add(dm.AddressCollection[i].DisplayName);
                        }

                    // Reuses metakey, xdoc, entities and salvagedentities declared in the sender
                    // case, since all switch sections share one scope; the logic mirrors sender
                    // for To and CC addresses.
                    metakey = "xmlto";
                    if (!this.fields.ContainsKey(metakey))
                        this.fields[metakey] = new StringCollection();
                    xdoc = new XmlDocument();
                    entities = xdoc.AppendChild(xdoc.CreateElement("es"));
                    salvagedentities = "";
                    for (int i = 0; i < dm.AddressCollection.Length; i++)
                    {
                        if ((dm.AddressCollection[i].Type == AddressType.To || dm.AddressCollection[i].Type == AddressType.CC) && !(dm.AddressCollection[i].Email == null || dm.AddressCollection[i].DisplayName == null))
                        {
                            XmlNode entity = entities.AppendChild(xdoc.CreateElement("e"));
                            XmlAttribute displayname = entity.Attributes.Append(xdoc.CreateAttribute("d"));
                            displayname.Value = (dm.AddressCollection[i].DisplayName.Length > 50) ? dm.AddressCollection[i].DisplayName.Substring(0, 50) : dm.AddressCollection[i].DisplayName;
                            XmlAttribute address = entity.Attributes.Append(xdoc.CreateAttribute("a"));
                            address.Value = dm.AddressCollection[i].Email;
                        }
                        if (entities.InnerXml.Length > MessageSource.MaxXMLStoredFieldLength)
                            break;
                        salvagedentities = entities.InnerXml;
                    }
                    this.fields[metakey].Add(salvagedentities);
                    break;
                // Collects ETo addresses under bcc; only when at least one was found are the names
                // of primary owners added under prioid.
                case "bcc":
                    if (dm.AddressCollection == null)
                        break;
                    bool foundPrimary = false;
                    for (int i = 0; i < dm.AddressCollection.Length; i++)
                        if (dm.AddressCollection[i].Type == AddressType.ETo)
                        {
                            if (dm.AddressCollection[i].Email != null)
                                this.fields[key].Add(dm.AddressCollection[i].Email);
                            if (dm.AddressCollection[i].DisplayName != null)
                                this.fields[key].Add(dm.AddressCollection[i].DisplayName);

                            foundPrimary = true;
                        }
                    if (dm.OwnerCollection != null && foundPrimary)
                    {
                        if (!this.fields.ContainsKey("prioid"))
                            this.fields["prioid"] = new StringCollection();
                        for (int i = 0; i < dm.OwnerCollection.Length; i++)
                            if (dm.OwnerCollection[i].IsPrimary)
                                this.fields["prioid"].Add(dm.OwnerCollection[i].Name);
                    }
                    break;
                case "recvdated":
                    if (!this.fields.ContainsKey("recvdates"))
                        this.fields["recvdates"] = new StringCollection();
                    // Whole seconds since DateTime.MinValue; the format pads to at least ten
                    // digits and rounds the fractional seconds.
                    TimeSpan recvts = dm.ReceivedDate - default(DateTime);
                    this.fields["recvdates"].Add(recvts.TotalSeconds.ToString("0000000000"));
                    if (!this.fields.ContainsKey("recvdate"))
                        this.fields["recvdate"] = new StringCollection();
                    // Ticks are 100 ns, so dividing by 1,000,000,000 gives units of 100 seconds: a
                    // date 250 s after MinValue has 2,500,000,000 ticks and is stored as
                    // 0000000002.
                    long recvdate = dm.ReceivedDate.Ticks / 1000000000;
                    this.fields["recvdate"].Add(recvdate.ToString("0000000000"));

                    DateTime recvtimeStart = new DateTime(1970, 1, 1);
                    TimeSpan recvspan = dm.ReceivedDate - recvtimeStart;
                    // Whole days since the Unix epoch, rounded down: 1.5 days after it gives 1,
                    // stored as 0000000001.
                    this.fields[key].Add(Math.Floor(recvspan.TotalDays).ToString("0000000000"));
                    break;
                case "sentdated":
                    if (!this.fields.ContainsKey("sentdates"))
                        this.fields["sentdates"] = new StringCollection();
                    // Same three encodings as the received date, applied to SentDate.
                    TimeSpan sentts = dm.SentDate - default(DateTime);
                    this.fields["sentdates"].Add(sentts.TotalSeconds.ToString("0000000000"));
                    if (!this.fields.ContainsKey("sentdate"))
                        this.fields["sentdate"] = new StringCollection();
                    long sentdate = dm.SentDate.Ticks / 1000000000;
                    this.fields["sentdate"].Add(sentdate.ToString("0000000000"));

                    DateTime sentReceivedStart = new DateTime(1970, 1, 1);
                    TimeSpan sentReceivedSpan = dm.SentDate - sentReceivedStart;
                    this.fields[key].Add(Math.Floor(sentReceivedSpan.TotalDays).ToString("0000000000"));
                    break;
                case "msgsizekb":
                    if (!this.fields.ContainsKey("msgsize"))
                        this.fields["msgsize"] = new StringCollection();
                    this.fields["msgsize"].Add(dm.Size.ToString("0000000000"));

                    // Rounds to the nearest kilobyte with halves going up: 1536 bytes is 1.5 and
                    // gives 2, 1535 gives 1, 512 gives 1.
                    int msgKb = (int)Math.Round((double)dm.Size / 1024, MidpointRounding.AwayFromZero);
                    this.fields[key].Add(msgKb.ToString("0000000000"));
                    break;
                case "hasattachments":
                    // A null and an empty attachment list both count as no attachments.
                    if (dm.AttachmentCollection == null || dm.AttachmentCollection.Length == 0)
                        this.fields[key].Add("false");
                    else
                        this.fields[key].Add("true");
                    break;
                default:
                    break;
            }
        }

		/// <summary>
		/// Extract fields
		/// </summary>
		private void ExtractFields()
		{
            // A fresh dictionary per message, so values of the previous message never carry over.
            fields = new Dictionary<string, StringCollection>();

            ExtractField("marcid");
            ExtractField("subject");
            ExtractField("msgid");
            ExtractField("sender");
            ExtractField("to");
            ExtractField("bcc");
            ExtractField("recvdated");
            ExtractField("sentdated");
            ExtractField("msgsizekb");
            ExtractField("hasattachments");
            ExtractField("priority");

            

			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, StringCollection> f in fields)
			{
				foreach (string fl in f.Value)
				{
					// Empty values are left out entirely, including the empty xml lists from
					// ExtractField.
					if (fl.Length > 0)
					{
						// The output is a flat sequence of name, tab, value, tab; a tab inside a
						// value would shift every following pair, so it becomes a space.
						string fls = fl.Replace('\t', ' ');
						// The listed keys are written with a double asterisk prefix and all others
						// with a single one.
						switch (f.Key)
						{
							case "sentdate":
							case "recvdate":
							case "recvdates":
							case "sentdates":
							case "msgsize":
							case "subjectd":
							case "marcid":
							case "hasattachments":
							case "xmlto":
							case "xmlsender":
							case "priority":
								sb.AppendFormat("**{0}\t{1}\t", f.Key, fls);
								break;
							default:
								sb.AppendFormat("*{0}\t{1}\t", f.Key, fls);
								break;

						}
						
					}
				}
			}
			DocFields = sb.ToString();
			Trace.WriteLine("Fields length: " + sb.Length, _cat);
		}
		#endregion

		#region Extract body

		/// <summary>
		/// Extracts the text, store it into mem and returns size in Bytes
		/// </summary>
		/// <returns></returns>
		private int ExtractBody()
		{
			Body b = null;
			byte[] bodyContents = null;
			BodyString = "";
			try
			{
				using (AdaCallContext cont = AdaCallContext.Enter(false))
				{
					EmailMessageRetrieval emr = new EmailMessageRetrieval();
					int buffSize = 5 * 1024 * 1024;
					// The 5 MiB value (5,242,880) is passed by reference together with the
					// database and message ids; the Body out value supplies the type and charset
					// used below.
					bodyContents = emr.GetBodyStream(databaseId, CurrentMessage.MessageId, 0, ref buffSize, out b);
					if (bodyContents == null)
					{
						Trace.WriteLine("Body is empty", _cat);
						return 0;
					}
					Trace.WriteLine(string.Format("Retrieved body {0} bytes, type: {1}, charset: {2}", bodyContents.Length, b.Type, b.Charset), _cat);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error: failed to retrieve body: " + e, _cat);
				return -1;
			}
			try
			{
				// Plain-text bodies are decoded with their declared charset; a null or unknown
				// charset makes GetEncoding throw, which the catch turns into -1.
				if (b.Type == BodyType.Txt)
					BodyString = Encoding.GetEncoding(b.Charset).GetString(bodyContents);
				else
				{
					// HTML in iso-2022-jp is re-encoded to UTF-16 before it reaches the converter.
					if (b.Charset != null && b.Charset.Equals("iso-2022-jp", StringComparison.InvariantCultureIgnoreCase))
					{
						Trace.WriteLine("HTML JP2022 encoding", _cat);
						bodyContents = Encoding.Convert(Encoding.GetEncoding(b.Charset), Encoding.Unicode, bodyContents);
					}
					using (TextConverter tc = new TextConverter())
					{
						if (b.Type == BodyType.Html)
						{
							if (tc.ConvertBytesToUnicodeText(bodyContents, 0xE2))
								BodyString = tc.GetOutput();
							else
							{
								Trace.WriteLine("Error: failed to extract text", _cat);
								return -1;
							}
						}
						else
							if (tc.ConvertBytesToUnicodeText(bodyContents))
								BodyString = tc.GetOutput();
							else
							{
								Trace.WriteLine("Error: failed to extract text", _cat);
								return -1;
							}
					}
				}
				Trace.WriteLine("Extracted body text length: " + BodyString.Length, _cat);
				return BodyString.Length;
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error: failed to extract text " + e, _cat);
				return -1;
			}
		}

		#endregion

		#region Extract Attachments

        /// <summary>
        /// Extracts, converts and returns attachments. Before using this method check if attachments indexing configuration is enabled.
        /// </summary>
		/// <returns></returns>
		private AttachmentsHandler ExtractAttachments()
		{
			try
			{
				AttachmentsHandler ah = new AttachmentsHandler(CurrentMessage.AttachmentCollection, stopEvent, databaseId, CurrentMessage.MessageId, options.Attachments);

				int decompressableNum;
				int indexable;
				int totalLength = ah.PreProcessAttachments(out indexable, out decompressableNum);
				// Returns the handler rather than null, so the caller still merges with whatever
				// attachment list it holds.
				if (indexable == 0)
				{
					Trace.WriteLine("No indexable attachments", _cat);
					return ah;
				}
				// memory_limit is read in MiB: a setting of 64 gives 67,108,864 bytes; a
				// non-numeric value throws and the method returns null.
				if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["memory_limit"]))
					ah.MaxMemoryToUse = int.Parse(ConfigurationManager.AppSettings["memory_limit"]) * 1024 * 1024;
				Trace.WriteLine(string.Format("Indexable attachments: {0}, estimated size: {1}, decompressable: {2}", indexable, totalLength, decompressableNum), _cat);
				int num = ah.RetrieveAttachments();
				if (num < indexable)
				{
					Trace.WriteLine("Warning: Some attachments cannot be retrieved", _cat);
				}
				if (decompressableNum > 0)
				{
					int num2 = ah.Decompress();
					Trace.WriteLine(string.Format("Decompressed: {0}, new number of attachments: {1}", num2, ah.Attachments.Count), _cat);
				}
                int num3 = ah.ConvertAttachments();
                Trace.WriteLine("Converted: " + num3, _cat);
                return ah;
            }
			catch (Exception e)
			{
				Trace.WriteLine(string.Format("Error: failed to extract attachments {0}", e), _cat);
				return null;
			}
		}
		#endregion

		#region Merging

		/// <summary>
		/// Merges the specified ah.
		/// </summary>
		/// <param name="_ah">The _ah.</param>
		/// <returns></returns>
		private int MergeBodyAndAttachments(AttachmentsHandler _ah)
		{
            int totalLength = 0;

            string fileName = null;

            if (CurrentMessage.AttachmentCollection != null)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < CurrentMessage.AttachmentCollection.Length; i++)
                    sb.AppendLine(CurrentMessage.AttachmentCollection[i].FileName);
                BodyString = string.Format("{0} {1}", BodyString, sb.ToString());
            }
            try
            {
                // Body only: 1000 characters are reported as 2000 bytes.
                if (_ah == null || _ah.Attachments.Count == 0)
                {
                    totalLength = BodyString.Length * 2;
                    DocText = BodyString;
                    DocBytes = null;
                    DocName = "docname_" + CurrentMessage.MessageId;
                    DocIsFile = false;
                    Trace.WriteLine(string.Format("Merging body only in memory completed, size: {0}", totalLength), _cat);
                    return totalLength;
                }

                // Stays in memory when all attachment text is already held in memory, or when the
                // limit exceeds attachments plus body bytes; for example a 64 MiB limit, 10 MiB of
                // attachments and a 100,000-character body (200,000 bytes) fit.
                if (_ah.InMemorySize == _ah.TotalSize || (_ah.MaxMemoryToUse > (_ah.TotalSize + BodyString.Length * 2)))
                {
                    // Adds 100 characters per attachment for its name and line breaks; a
                    // non-positive sum falls back to a default builder.
                    var capacity = BodyString.Length + _ah.InMemorySize + _ah.Attachments.Count * 100;
                    StringBuilder sb;
                    if (capacity > 0)
                        sb = new StringBuilder(capacity);
                    else
                        sb = new StringBuilder();
                    sb.AppendLine(BodyString);
                    sb.AppendLine();
                    // Released once copied, so the body text is not held twice while the
                    // attachments are appended.
                    BodyString = null;
                    foreach (AttachmentInfo ai in _ah.Attachments)
                    {
                        sb.AppendLine(ai.FileName);
                        sb.AppendLine();
                        // Attachments converted into temp files are read back as strings; each
                        // one's data and temp file are released right after it is appended.
                        if (ai.AttachmentAsTempFile != null)
                            ai.AttachmentAsString = File.ReadAllText(ai.AttachmentAsTempFile);
                        sb.Append(ai.AttachmentAsString);
                        sb.AppendLine();
                        ai.AttachmentData = null;
                        ai.AttachmentAsString = null;
                        if (!string.IsNullOrEmpty(ai.AttachmentAsTempFile))
                        {
                            TempFileWrapper.CleanupFile(ai.AttachmentAsTempFile);
                            ai.AttachmentAsTempFile = null;
                        }
                    }
                    totalLength = sb.Length * 2;
                    Trace.WriteLine(string.Format("Merging in memory completed, size: {0}", totalLength), _cat);
                    DocText = sb.ToString();
                    DocName = "docname_" + CurrentMessage.MessageId;
                    DocBytes = null;
                    DocIsFile = false;
                }
                else
                {
                    //create a temp file
                    string buildPath = "temp";
                    // Without TempPath the relative folder temp is used, which resolves against
                    // the process's current directory; the folder must exist or the writer throws
                    // and the catch below runs.
                    if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["TempPath"]))
                        buildPath = ConfigurationManager.AppSettings["TempPath"];
                    // One file per database and message, overwritten if it already exists.
                    string fileNameOnly = string.Format("{0}_{1}.txt", databaseId, CurrentMessage.MessageId);
                    fileName = Path.Combine(buildPath, fileNameOnly);

                    using (StreamWriter sw = new StreamWriter(fileName, false))
                    {
                        sw.WriteLine(BodyString);
                        sw.WriteLine();
                        foreach (AttachmentInfo ai in _ah.Attachments)
                        {
                            sw.WriteLine(ai.FileName);
                            sw.WriteLine();
                            if (ai.AttachmentAsTempFile != null)
                            {
                                // Lets the reader detect the temp file's encoding from a byte
                                // order mark.
                                using (StreamReader sr = new StreamReader(ai.AttachmentAsTempFile, true))
                                {
                                    int read = 1;
                                    // Copies in blocks of half of ChunkSize characters, for
                                    // example 32,768 for a ChunkSize of 65,536, so a large
                                    // attachment is never loaded whole.
                                    char[] buffer = new char[_ah.ChunkSize / 2];
                                    while (read > 0)
                                    {
                                        read = sr.Read(buffer, 0, buffer.Length);
                                        if (read <= 0)
                                            break;
                                        sw.Write(buffer, 0, read);
                                    }
                                    sw.WriteLine();
                                    sw.WriteLine();
                                    sw.Flush();
                                }
                            }
                            else
                            {
                                sw.WriteLine(ai.AttachmentAsString);
                                sw.WriteLine();
                            }
                            ai.AttachmentData = null;
                            ai.AttachmentAsString = null;
                            if (!string.IsNullOrEmpty(ai.AttachmentAsTempFile))
                            {
                                File.Delete(ai.AttachmentAsTempFile);
                                ai.AttachmentAsTempFile = null;
                            }
                        }
                        totalLength = (int)sw.BaseStream.Position;
                    }
                    Trace.WriteLine(string.Format("Merging in file {0} completed, size: {1}", fileName, totalLength), _cat);
                    // Read through DocStream, so that DocName stays "docname_<mid>", the name
                    // ProcessDeletes lists for removal, as for documents built in memory.
                    spoolFile = fileName;
                    // spoolFile is what the next GetNextDoc call checks to close DocStream and
                    // delete the file after a successful index; the share mode allows reads and
                    // deletes by others while the stream is open.
                    DocStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
                    DocIsFile = false;
                    DocName = "docname_" + CurrentMessage.MessageId;
                    DocText = null;
                }
                return totalLength;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Merging failed. Return failure: {0}", e), _cat);
                foreach (AttachmentInfo ai in _ah.Attachments)
                {
                    ai.AttachmentData = null;
                    ai.AttachmentAsString = null;
                    if (!string.IsNullOrEmpty(ai.AttachmentAsTempFile))
                    {
                        File.Delete(ai.AttachmentAsTempFile);
                        ai.AttachmentAsTempFile = null;
                    }
                }
                if (!string.IsNullOrEmpty(fileName))
                    TempFileWrapper.CleanupFile(fileName);
                throw e;
            }
            finally
            {
                BodyString = null;
            }
		}
		#endregion

		#region DataSource Members

		/// <summary>
		/// Rewind the data 
		/// </summary>
		/// <returns></returns>
		public override bool Rewind()
		{
			Trace.WriteLine("Rewind!", _cat);
			CurrentPos = -1;
			messages.Clear();
			DocBytes = null;
			DocText = null;
			DocFields = null;
			BodyString = null;
			return true;
		}

		/// <summary>
		/// Gets the next doc.
		/// </summary>
		/// <returns></returns>
		public override bool GetNextDoc()
		{
			try
			{
				finishedEvent.Reset();
                if (stopEvent.WaitOne(0, true))
					throw new SearchException(SearchError.IndexingCancelled);
				
                // Skipped on the first call, when no previous document exists whose outcome could
                // be recorded.
                if (CurrentPos > -1)
				{
					// WasDocError covers errors the base reports for the document just processed;
					// MessageFailed covers exceptions raised while preparing it.
					if (WasDocError || MessageFailed)
					{
						MessageFailed = false;
                        if (failedMessages == null)
                            failedMessages = new List<int>();
                        failedMessages.Add(CurrentMessage.MessageId);

						Trace.WriteLine(string.Format("Warning: document failed to be indexed, DocId: {0}, MessageId: {1}",
              			DocId, CurrentMessage.MessageId), _cat);
						Trace.WriteLine(string.Format("Error: Failed to Index Message : {0} : ,DB : {1} ,Error: {2}",
							CurrentMessage.MessageId, databaseId.ToString(), DocError), CATEGORYFAILED);
					}
					else
					{
						Trace.WriteLine(string.Format("<< Email indexed ok, DocId: {0}", DocId), _cat);
						// A repeated DocId marks the batch as failed, but the newer message still
						// overwrites the map entry.
						if (messages.ContainsKey(DocId))
						{
							Trace.WriteLine("Warning: DocId collision! ", _cat);
							BatchFailed = true;
						}
						// The spool file is no longer needed once the document is indexed, so the
						// stream is closed before the file is removed.
						if (spoolFile != null)
						{
							DocStream.Dispose();
							DocStream = null;
							TempFileWrapper.CleanupFile(spoolFile);
						}
						messages[DocId] = CurrentMessage;
					}
				}
				// Advances before the end check; with an empty batch the first call moves to 0 and
				// then returns false.
				CurrentPos++;

				// Closes any stream still open from the previous document, for example one left
				// after a failure.
				if (DocStream != null)
				{
					DocStream.Dispose();
					DocStream = null;
				}
				spoolFile = null;
				DocText = null;
				DocBytes = null;
				BodyString = null;
                if (CurrentMessage == null)
				{
					Trace.WriteLine(string.Format("No more documents to index. Total number of emails indexed: {0}", messages.Count), _cat);
					return false;
				}
				Trace.WriteLine(string.Format(">> GetNextDoc. Position: {0}", CurrentPos), _cat);
				
				Trace.WriteLine("Preindexing ID: "
					+ CurrentMessage.MessageId
					+ ", InetID: " + CurrentMessage.InetMessageId
					+ ", Subj: " + CurrentMessage.Subject, _cat);

				DocIsFile = false;
				DocDisplayName = CurrentMessage.Subject;
				//Extract fields to index
				ExtractFields();

                if (stopEvent.WaitOne(0, true))
					throw new SearchException(SearchError.IndexingCancelled);

				// A failed body makes the whole message fail through the SearchException catch
				// below, and attachments are not attempted.
				if (ExtractBody() < 0)
				{
					Trace.WriteLine("Error: Body extraction failed, stop indexing", _cat);
					throw new SearchException(SearchError.ErrorExtracting);
				}

                AttachmentsHandler ah = null;
				// Process Attachments
                if (!options.Attachments.Index)
                    Trace.WriteLine("Attachments indexing is disabled", _cat);
                else
                {
                    if (stopEvent.WaitOne(0, true))
                        throw new SearchException(SearchError.IndexingCancelled);

                    ah = ExtractAttachments();
                }

                if (stopEvent.WaitOne(0, true))
                    throw new SearchException(SearchError.IndexingCancelled);

				// Merge Body and attachments
				int bytesToIndex = MergeBodyAndAttachments(ah);
				Trace.WriteLine(string.Format("Preindexing completed, bytes to index: {0}", bytesToIndex), _cat);

                if (stopEvent.WaitOne(0, true))
					throw new SearchException(SearchError.IndexingCancelled);

				return true;
			}
            catch (SearchException sEx)
            {
                // Cancellation ends the run with false; any other SearchException only marks this
                // message as failed so the batch continues.
                if (sEx.GetMessageEventLogID() == (int)SearchError.IndexingCancelled)
                    return false;

                Trace.WriteLine(string.Format("Error: Indexing exception {0}", sEx), _cat);
                MessageFailed = true;
                return true;
            }
			catch (Exception e)
			{
				Trace.WriteLine(string.Format("Error: Unexpected exception {0}", e), _cat);
				MessageFailed = true;
				return true;
			}
			finally { finishedEvent.Set(); }
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose()
		{
			if (messages != null)
				messages.Clear();
			messages = null;
			msgToIndex = null;
			DocBytes = null;
			DocText = null;
			DocFields = null;
			BodyString = null;
            if (finishedEvent != null)
                finishedEvent.Close();
		}
		#endregion


        #region VSS Settings

        /// <summary>
        /// Must be paired with EndVssOperation; the participation is stored before the shutdown
        /// check, so it is still disposed by EndVssOperation when this method throws
        /// IndexingCancelled.
        /// </summary>
        public void StartVssOperation()
        {
            vssp = vssWriter.CheckVssParticipation();
            if (vssp == VssWriterListener.VssParticipation.ShutdownInProgress)
            {
                Trace.WriteLine("Warning: Processing will be aborted as a shutdown operation is in progress.", _cat);
                throw new SearchException(SearchError.IndexingCancelled);
            }
        }

        public void EndVssOperation()
        {
            // Clearing the field makes a second call do nothing.
            if (vssp != null)
                vssp.Dispose();
            vssp = null;
        }

        #endregion
    }
}

/*
 * Decides, for each email message, which retention rule applies and which category labels it gets,
 * using the database, retention-policy and category settings handed to the constructor. Each entry
 * point first loads the rules for one message type: SortRules keeps the enabled rules of the first
 * enabled matching policy, ordered by priority. It then passes each message to ScanMessages, which
 * tries the rules in order, stops at the first whose condition holds, and otherwise records a
 * default entry. Condition trees are walked by EvaluateComplexCondition and
 * EvaluateSimpleCondition. Body words are not tested on the spot but queued in wordList and
 * searched in one pass by ParseBodyCondition, over a body file or over a body fetched in chunks by
 * GetBodyStream. wordList, bodyFound and the body stream fields are per-message scratch state
 * reset when ScanMessages finishes each message, so one instance handles one message at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using BradaTro.CS;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using BradaTro.Ada.Services;
using BradaTro.Enveloping;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.AccessControl;
using BradaTro.Utilities;
using System.Configuration;
using System.Web;
using BodyType = Store.Dal.Elements.Email.BodyType;
using AddressType = Store.Dal.Elements.Email.AddressType;

namespace Store.Retention
{
    /// <summary>
    /// Keeps the rules loaded by its most recent LoadStoreSettings call, so the settings and the
    /// message type persist between calls on the same instance.
    /// </summary>
    public class Retention
	{
        #region Constants

        public const String SPAM_RULE_GUID = "90D407B5-C161-43ee-93C5-83AC5F1A6C79";
		private const String CATEGORY = "Retention";

		#endregion Constants

		#region Member Variables
		
		/// <summary>
		/// Enabled retention rules keyed by priority. SortedDictionary enumerates keys in ascending
		/// order, so the lowest priority number is tried first. Stays null until LoadStoreSettings
		/// succeeds once.
		/// </summary>
		SortedDictionary<int, Rule> rules;
		BradaTro.CS.CSDatabases csDatabases;
		BradaTro.CS.CSRetention csRetention;
		BradaTro.CS.CSCategory csCategory;
		String csActiveDatabase;
		/// <summary>
		/// Guids of every configured database, filled only when LoadStoreSettings runs with getAll.
		/// PopulateRetentionWrapper rejects any action database not in this list. Each such call
		/// appends to the list rather than replacing it.
		/// </summary>
		List<String> csDbGuids = new List<String>();
		/// <summary>
		/// Set once a body condition is met while scanning the current message. It is reset only in
		/// ScanMessages' finally block, so it stays set for the remaining retention and category
		/// rules of that message.
		/// </summary>
		bool bodyFound = false;
		/// <summary>
		/// Body words queued by EvaluateSimpleCondition, then searched and cleared by
		/// ParseBodyCondition.
		/// </summary>
		List<String> wordList = new List<string>();
		/// <summary>
		/// Chunk size in bytes for body retrieval. 81920 is 80 KiB, below the .NET large object
		/// heap threshold of 85,000 bytes, so each chunk array stays off that heap.
		/// </summary>
		private int MAX_NON_LOH = 81920;

		#endregion Member Variables

        #region Constructor

		/// <summary>
		/// Full form used by the envelope path, which needs csDatabases to find the active database
		/// and the list of valid database guids.
		/// </summary>
		public Retention(BradaTro.CS.CSDatabases csDatabases, BradaTro.CS.CSRetention csRetention, BradaTro.CS.CSCategory csCategory)
		{
			Trace.WriteLine("Initializing", CATEGORY);
			this.csDatabases = csDatabases;
			this.csRetention = csRetention;
			this.csCategory = csCategory;
		}

		/// <summary>
		/// Leaves csDatabases null. LoadStoreSettings with getAll true would then throw inside its
		/// try before the rules load, so this form fits the overload that is given a database id.
		/// </summary>
		public Retention(BradaTro.CS.CSRetention csRetention, BradaTro.CS.CSCategory csCategory)
		{
			this.csRetention = csRetention;
			this.csCategory = csCategory;
		}

        #endregion Constructor

        #region Retention Rule Methods

		/// <summary>
		/// Assigns the envelope to a database along with retention details and any categories.
		/// </summary>
		/// <param name="envelope">Collection of the Envelopes</param>
		/// <returns>Hashtable containing the message envelope details.</returns>
		public Hashtable ResolveMessageRule(MessageType msgType, Hashtable envelope)
		{
			Hashtable ht = new Hashtable();
			RetentionWrapper rw = null;


			//Get the unallocated archive retention period from CS
			LoadStoreSettings(msgType, true);

			// Envelope entries that fail conversion are left out, so their keys are also missing
			// from the result.
			Hashtable messages = GetMessages(envelope);

			foreach (DictionaryEntry de in messages)
			{
				MessageDetails msg = (MessageDetails)de.Value;
				// No database id is passed. ScanMessages therefore applies the matched rule's
				// actions through PopulateRetentionWrapper, and every Database condition holds on
				// this path. Categories are always resolved here.
				rw = ScanMessages(null,msg, de.Key, true);

				// Keys come from the input table, so the result lines up with the caller's
				// envelope keys.
				ht.Add(de.Key, rw);
			}

			return ht;
		}

		/// <summary>
		/// Re-evaluates messages already stored in databaseID. getAll is false, so csDbGuids and
		/// csActiveDatabase keep whatever an earlier call set; the default entry still names
		/// databaseID because it is non-empty.
		/// </summary>
		public Hashtable ResolveMessageRule(String databaseID, MessageType msgType, DetailedMessage[] messages, bool scanCategories)
		{
			Hashtable ht = new Hashtable();
			RetentionWrapper rw = null;

			
			// Reused for every message and cleared at the start of each. It maps a user guid to
			// the type of the first address whose email resolved to that user.
			Dictionary<string, AddressType> ownerCollection = new Dictionary<string, AddressType>();
			List<string> emailCollection = new List<string>();
			
			Trace.WriteLine("ResolveMessageRule() >> Retro Active Retention", CATEGORY);

			//Get the unallocated archive retention period from CS
			LoadStoreSettings(msgType, false);

			//Send message + envelope information to the scan message method
			AdaInformation ainfo = AdaInformation.CreateInstance();

			foreach (DetailedMessage dm in messages)
			{
				MessageDetails md = new MessageDetails();
				md.Message = dm;
				// The owner types come from this message's own addresses.
				ownerCollection.Clear();
				emailCollection.Clear();

				//RESOLVE OWNER HASHID
				foreach (Owner o in md.Message.OwnerCollection)
				{
					// Only owners of unknown type are resolved. Each owner's Name is looked up
					// among the user guids found for the message's addresses; a hit takes that
					// address's type, otherwise the type stays Unknown. The brace-list Sender and
					// Recipient conditions in ParseStringCondition filter owners by this type.
					if (o.Type == AddressType.Unknown)
					{
						foreach (Address address in md.Message.AddressCollection)
						{
							if (!emailCollection.Contains(address.Email))
							{
								// Every user returned for the email is mapped to this address's
								// type; a user already mapped keeps the type from the first
								// address that named them.
								foreach (BradaTro.Ada.Security.AdaIdentity id in ainfo.GetUsersByEmail(address.Email))
								{
									if (!ownerCollection.ContainsKey(id.Guid))
									{
										ownerCollection.Add(id.Guid, address.Type);
										emailCollection.Add(address.Email.ToLowerInvariant());
									}
								}
							}
						}

						AddressType at = AddressType.Unknown;
						if (ownerCollection.TryGetValue(o.Name, out at))
						{
							o.Type = at;
						}
						Trace.WriteLine(String.Format("Owner ({0}) Type set to {1}", o.Name, o.Type.ToString()), CATEGORY);
					}
				}

				// Because a database id is passed, a match records only the database, the
				// categories and the rule guid; the rule's actions are not applied on this path.
				rw = ScanMessages(databaseID, md, md.Message.MessageId, scanCategories);
				// Hashtable.Add throws on a repeated key, and this call is outside any try. Two
				// messages with the same MessageId therefore end the whole call with an exception.
				ht.Add(md.Message.MessageId, rw);
			}

			Trace.WriteLine("ResolveMessageRule() << Retro Active Retention", CATEGORY);
			return ht;
		}

		
		/// <summary>
		/// Returns a wrapper with one entry for the first matching rule in priority order. When no
		/// rule matches, or anything throws during the scan, it holds a default entry instead.
		/// </summary>
		private RetentionWrapper ScanMessages(String databaseID, MessageDetails msg, object msgID, bool scanCategories)
		{
			bool success = false;
			RetentionWrapper rw = new RetentionWrapper();
			try
			{
				Trace.WriteLine(String.Format("ResolveMessageRule() >> Scanning message [{0}]", msgID), CATEGORY);

				//Go through the rules
				foreach (KeyValuePair<int, Rule> pair in rules)
				{
					// Reset for each rule, so a rule without a condition counts as not matched and
					// is never chosen.
					success = false;

					if (pair.Value.Condition != null)
					{
						if (pair.Value.Condition.Type.CompareTo("Complex") == 0)
						{
							success = EvaluateComplexCondition(msg, pair.Value.Condition, databaseID);
						}
						else
						{
							// Top-level simple conditions get a null database id, so a lone
							// Database condition holds on either path. A Body condition returns
							// true and only queues its word; the body search below then replaces
							// success.
							success = EvaluateSimpleCondition(msg, (SimpleCondition)pair.Value.Condition, null);
							if (wordList.Count > 0)
							{
								//If there is something to process on the word list
                                if (!String.IsNullOrEmpty(databaseID))
                                {
                                    // With a database id the body is fetched from storage.
                                    // Otherwise msg.Body is searched as a file path.
                                    success = GetBodyStream(databaseID, ref msg, OperandType.OR);
                                }
                                else
                                {
                                    success = ParseBodyCondition(msg.Body, msg.Type, OperandType.OR, wordList.ToArray());
                                }
							}
						}
					}

					if (success == true)
					{
                        if (!String.IsNullOrEmpty(databaseID))
                        {
                            Trace.WriteLine(String.Format("Rule [{0}] allocated to message [{1}]", pair.Value.Guid, msg.Message.MessageId), CATEGORY);
                            // Categories are resolved only when scanCategories is set; otherwise
                            // an empty string is stored.
                            rw.AddRule(new RuleDetails(databaseID, scanCategories ? ResolveMessageCategory(msg, msgID, databaseID) : String.Empty, pair.Value.Guid));
                            break;
                        }
                        else
                        {
                            // Without a database id, the rule's actions decide the target
                            // database, the rule guid and the tags.
                            PopulateRetentionWrapper(pair.Value, ref rw, msg, msgID);
                            break;
                        }
					}
				}

				//Apply a default action
				if (success == false)
				{
					Trace.WriteLine("Rule [None] allocated", CATEGORY);
                    // Default entry: the given database, or the active database on the envelope
                    // path. The rule guid is null on the database path and an empty string on the
                    // envelope path.
                    rw.AddRule(new RuleDetails(!String.IsNullOrEmpty(databaseID) ? databaseID : csActiveDatabase, scanCategories ? ResolveMessageCategory(msg, msgID, databaseID) : String.Empty, !String.IsNullOrEmpty(databaseID) ? null : String.Empty));
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine(String.Format("Error: ResolveMessageRule(): {0}", e.Message), CATEGORY);
				Trace.WriteLine("Rule [None] allocated", CATEGORY);
                // Same default as when no rule matched. A failure while resolving categories here
                // is caught inside ResolveMessageCategory itself.
                rw.AddRule(new RuleDetails(!String.IsNullOrEmpty(databaseID) ? databaseID : csActiveDatabase, scanCategories ? ResolveMessageCategory(msg, msgID, databaseID) : String.Empty, !String.IsNullOrEmpty(databaseID) ? null : String.Empty));
			}
			finally
			{
				// Clearing here keeps one message's queued words, body flag and body streams from
				// reaching the next message. Closing the file stream also deletes the temp file,
				// because it was opened with DeleteOnClose.
				wordList.Clear();
				bodyFound = false;

				if (bodyMemStream != null)
				{
					bodyMemStream.Close();
					bodyMemStream = null;
				}

				if (bodyFileStream != null)
				{
					bodyFileStream.Close();
					bodyFileStream = null;
				}
			}
			return rw;
		}

		/// <summary>
		/// Body buffers for the current message: a memory stream for a body that fits in one chunk,
		/// a temp file for a larger one. ScanMessages closes both.
		/// </summary>
		private MemoryStream bodyMemStream;
		private FileStream bodyFileStream;
		/// <summary>
		/// Fetches the body once per MessageDetails and caches a StreamReader on msg.BodyStream. It
		/// then searches that reader for the queued words with the given operand. Exceptions are
		/// logged and rethrown, and ScanMessages turns them into the default entry.
		/// </summary>
		private bool GetBodyStream(String databaseID, ref MessageDetails msg, OperandType operand)
		{
			Store.Dal.Elements.Email.Body body = new Store.Dal.Elements.Email.Body();
			int offset = 0;
			int bytesRead = 0;
			string charset = String.Empty;
			byte[] notused;
			bool success = false;

			try
			{

				if (msg.BodyStream == null)
				{
					Trace.WriteLine("Getting body stream >> ", CATEGORY);
					Store.Core.EmailMessageRetrieval emr = Store.Core.EmailMessageRetrieval.CreateInstance();

					do
					{
						// bytesRead goes in as the chunk size. The loop reads the value that comes
						// back as the body's total length and stops when offset reaches it or a
						// call returns no bytes. Example: a 200,000-byte body arrives as 81920 +
						// 81920 + 36160 bytes, and offset reaches 200000 on the third call. A
						// 5,000-byte body ends after one call.
						bytesRead = MAX_NON_LOH;
						notused = emr.GetBodyStream(new Guid(databaseID), msg.Message.MessageId, offset, ref bytesRead, out body);

							// Body type and charset are taken from the first chunk only.
							if (offset == 0)
							{
								msg.Type = body.Type;
								charset = body.Charset;
							}

							// A total larger than one chunk goes to a temp file under the TempPath
							// app setting. The file is created on the first chunk and appended to
							// on each later one. FileShare.None blocks other opens of it, and
							// DeleteOnClose removes it when it is closed.
							if (bytesRead > MAX_NON_LOH)
							{
								if (offset == 0)
								{
									bodyFileStream = new FileStream(System.IO.Path.Combine(ConfigurationManager.AppSettings["TempPath"], String.Format("{0}_{1}_retention.body",databaseID,msg.Message.MessageId)), FileMode.Create, FileSystemRights.FullControl, FileShare.None, 8, FileOptions.DeleteOnClose);
								}
								
								bodyFileStream.Write(notused, 0, notused.Length);
							}
							else
							{
								// A body that fits in one chunk is wrapped directly. The loop ends
								// after that single chunk, so this branch runs only once.
								bodyMemStream = new MemoryStream(notused);
							}


						offset += notused.Length;
					} while ((notused.Length > 0) && offset != bytesRead);

					// An empty body gets no reader, so msg.BodyStream stays null and the next body
					// check fetches it again. ParseBodyCondition then finds no Txt or Html type to
					// search.
					if (msg.Type != BodyType.Empty)
					{
						StreamReader ssr = null; 
						if(bodyMemStream != null)
							ssr = new StreamReader(bodyMemStream, System.Text.Encoding.GetEncoding(charset));
						else
							ssr = new StreamReader(bodyFileStream, System.Text.Encoding.GetEncoding(charset));

						msg.BodyStream = ssr;
					}

					Trace.WriteLine("Getting body stream >> Successsful", CATEGORY);
				}
				// The reader is kept on msg for later body checks, and the file stream is left at
				// its end by the writes above, so every check rewinds it first.
				if (msg.BodyStream != null)
				{
					msg.BodyStream.BaseStream.Position = 0;
					msg.BodyStream.DiscardBufferedData();
				}
				success = ParseBodyCondition(msg.BodyStream, msg.Type, operand, wordList.ToArray());
			}
			catch (Exception e)
			{
				Trace.WriteLine(String.Format("Getting body stream >> Failed. {0}", e.Message), CATEGORY);
				throw e;
			}

			return success;
		}
		

		/// <summary>
		/// Unlike retention rules, every enabled category rule is evaluated, and each match adds
		/// its labels to a comma-separated list. Disabled rules and rules without a condition never
		/// match. On an exception, the labels gathered so far are returned.
		/// </summary>
		private String ResolveMessageCategory(MessageDetails msg, object messageID, String databaseID)
		{
			bool success = false;
            string returnResult = String.Empty;

			Trace.WriteLine(String.Format("ResolveMessageCategory() >> Scanning message [{0}]", messageID), CATEGORY);

			try
			{
				/// Loop through the category rules and process
				if (csCategory != null && csCategory.Rules.Length > 0)
				{
					foreach (CategoryRule rule in csCategory.Rules)
					{
						success = false;
						if (rule.Condition != null)
						{
							if (rule.Enabled)
							{
								if (rule.Condition.Type.CompareTo("Complex") == 0)
								{
									success = EvaluateComplexCondition(msg, rule.Condition, databaseID);
								}
								else
								{
                                    // Same evaluation as in ScanMessages: body words are searched
                                    // here too, and a top-level simple condition gets a null
                                    // database id.
                                    success = EvaluateSimpleCondition(msg, (SimpleCondition)rule.Condition, null);
                                    if (wordList.Count > 0)
                                    {
                                        //If there is something to process on the word list
                                        if (!String.IsNullOrEmpty(databaseID))
                                        {
                                            success = GetBodyStream(databaseID, ref msg, OperandType.OR);
                                        }
                                        else
                                        {
                                            success = ParseBodyCondition(msg.Body, msg.Type, OperandType.OR, wordList.ToArray());
                                        }
                                    }
								}
							}
						}

						if (success == true)
						{
                            StringBuilder resultString = new StringBuilder();
                            // A label is skipped when its text already occurs anywhere in the list
                            // built by earlier rules, compared without case. Labels of the same
                            // rule are not checked against each other. Example: with "Finance"
                            // present, labels Legal and fin give "Finance,Legal", because fin is a
                            // substring of Finance.
                            if (!String.IsNullOrEmpty(returnResult))
                            {
                                resultString.AppendFormat("{0},", returnResult);
                            }
                            
							foreach (CategorizationLabel cl in rule.Labels)
							{
                                if (returnResult.IndexOf(cl.Value,StringComparison.InvariantCultureIgnoreCase) == -1)
                                {
                                    resultString.AppendFormat("{0},", cl.Value);
                                }
							}
                            // Every piece is written with a trailing comma, and trimming removes
                            // the last one.
                            returnResult = resultString.ToString().TrimEnd(new char []{','});
						}
					}
				}
				
				if (String.IsNullOrEmpty(returnResult))
					Trace.WriteLine("Categories [None] allocated", CATEGORY);
				else
					Trace.WriteLine(String.Format("Categories [{0}] allocated to message [{1}]", returnResult, messageID), CATEGORY);
		
				
				
			}
			catch (Exception e)
			{
				Trace.WriteLine(String.Format("Error: ResolveMessageCategory(): {0}", e.Message), CATEGORY);
				Trace.WriteLine("Categories [None] allocated", CATEGORY);
			}
			return returnResult;
		}

		/// <summary>
		/// Converts envelope entries into MessageDetails under the same keys. Only values whose
		/// exact type is Envelope are converted. A value of type Message makes the method return
		/// the input table itself and stop, and values of other types are skipped. An entry that
		/// throws is logged and left out.
		/// </summary>
		private Hashtable GetMessages(Hashtable envelope)
		{
			MessageDetails details;
			Message msg = null;
			DetailedMessage dmsg = new DetailedMessage();
			List<Address> alist;
			List<Owner> olist;
			Hashtable messages = new Hashtable();
            BodyType type = BodyType.Txt;

			Trace.WriteLine("Converting envelopes to Business objects >> ", CATEGORY);

			//Create each type of envelope
			foreach (DictionaryEntry de in envelope)
			{
				
				try
				{
					if (de.Value.GetType() == typeof(Envelope))
					{
						alist = new List<Address>();

						Envelope env = (Envelope)de.Value;
						for (int i = 0; i < env.Header.Addresses.Count; i++)
						{
							alist.Add(new Address(((Envelope)de.Value).Header.Addresses[i].DisplayName, ((Envelope)de.Value).Header.Addresses[i].Email, Store.Core.EnvelopeConverter.ToDal(((Envelope)de.Value).Header.Addresses[i].Type)));

						}

						// Guarantees at least one To and one From address by adding blank ones
						// when they are missing.
						if (!alist.Exists(ToType))
							alist.Add(new Address(String.Empty, String.Empty, AddressType.To));

						if (!alist.Exists(FromType))
							alist.Add(new Address(String.Empty, String.Empty, AddressType.From));

						msg = new Message(0, 0, 0, ((Envelope)de.Value).Header.MessageDate, ((Envelope)de.Value).Header.ReceivedDate, new DateTime(), false, false, ((Envelope)de.Value).Header.Priority, ((Envelope)de.Value).Header.Subject, null, ((Envelope)de.Value).Header.Size, 0, null);
						msg.AddressCollection = alist.ToArray();

						switch (((Envelope)de.Value).Body.Type)
						{
							case BradaTro.Enveloping.BodyType.Empty:
								type = BodyType.Empty;
								break;
							case BradaTro.Enveloping.BodyType.Html:
								type = BodyType.Html;
								break;
							case BradaTro.Enveloping.BodyType.Txt:
								type = BodyType.Txt;
								break;
						}

						dmsg = new DetailedMessage(msg);
						dmsg.AddressCollection = msg.AddressCollection;
						olist = new List<Owner>();
						for (int i = 0; i < env.Owners.Count; i++)
						{
							olist.Add(new Owner(env.Owners[i].Guid, env.Owners[i].UserName, env.Owners[i].IsPrimary, Store.Core.EnvelopeConverter.ToDal(env.Owners[i].Type)));
						}

						dmsg.OwnerCollection = olist.ToArray();

						// The spam header becomes a spam tag owned by EVERYONE, which is the tag
						// ParseTagCondition looks for.
						if (env.Header.Spam)
						{
							dmsg.TagCollection = new TagOwner[] { new TagOwner("EVERYONE", Tag.SpamTag) };
						}

						// The body file is passed in here; on the envelope path, ScanMessages
						// later searches msg.Body as a file path.
						details = new MessageDetails(dmsg, env.Body.File, type, null);
						messages.Add(de.Key, details);
					}
					else if (de.Value.GetType() == typeof(Message))
					{
						messages = envelope;
						break;
					}

				}
				catch (Exception e)
				{
					Trace.WriteLine(string.Format("Failed to convert envelope [{0}] to DAL business object. [{1}] ", de.Key, e.Message), CATEGORY);
				}

			}

			Trace.WriteLine("Envelopes successfully converted ", CATEGORY);
			return messages;
		}

		/// <summary>
		/// Predicate function that checks if the current Address object is of type To.
		/// </summary>
		/// <param name="input">An Address object.</param>
		/// <returns>true if the address type is "To".</returns>
		static bool ToType(Address input)
		{
			if (input.Type.CompareTo(AddressType.To) == 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Predicate function that checks if the current Address object is of type From.
		/// </summary>
		/// <param name="input">An Address object.</param>
		/// <returns>true if the address type is "From".</returns>
		static bool FromType(Address input)
		{
			if (input.Type.CompareTo(AddressType.From) == 0)
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Applies a matched rule's actions, in order, to one RuleDetails. An action may name a
        /// database, which must be in csDbGuids; after the first unknown one, that action and all
        /// later ones are skipped, because success is never set back to true. An action with
        /// retention period 0 is handled as Delete or Move, and any other period just records the
        /// rule guid.
        /// </summary>
        private void PopulateRetentionWrapper(Rule rule, ref RetentionWrapper retentionWrapper, MessageDetails msg, object messageID)
		{
			bool success = true;
			// Starts at the active database and carries over between actions: an action with no
			// database of its own uses the last valid one named by an earlier action.
			String dbGuid = csActiveDatabase;
			RuleDetails rd = new RuleDetails();
			String ruleGuid = null;

			for (int i = 0; i < rule.Actions.Length; i++)
			{
				if (rule.Actions[i].Db.CompareTo(String.Empty) != 0)
				{
					if (csDbGuids.Contains(rule.Actions[i].Db))
					{
						dbGuid = rule.Actions[i].Db;
					}
					else
					{
						Trace.WriteLine(String.Format("Warning: Invalid Database Guid used in rule [{0}] >> skipping", rule.Guid), CATEGORY);
						success = false;
					}
				}

				if (success)
				{
					if (rule.Actions[i].RetentionPeriod == 0)
					{
						//  Check the rule action type as it could be one of the following: SoftDelete, Delete and Move.
						switch (rule.Actions[i].Type)
						{
							// Delete targets a fixed database guid. That guid also stops category
							// tags from being resolved below.
							case ActionType.Delete:
								rd.DBGuid = "65046387-ED06-429b-B4D1-65A9D1A4FB05";
								ruleGuid = rule.Guid;
								break;
							case ActionType.Move:
                                // When an earlier Move already set a database other than the
                                // active one, an extra entry for the active database is added
                                // first. Example: Move to X then Move to Y yields an entry for the
                                // active database, followed by rd with Y.
                                if (rd.DBGuid != null && rd.DBGuid.CompareTo(csActiveDatabase) != 0)
                                {
                                    RuleDetails rd2 = new RuleDetails();
                                    rd2.DBGuid = csActiveDatabase;
                                    retentionWrapper.AddRule(rd2);
                                }
								rd.DBGuid = dbGuid;
								break;
						}
					}
					else
					{
						ruleGuid = rule.Guid;
					}

					// Written on every accepted action. A Move alone leaves the rule guid null
					// unless an earlier action set it.
					rd.RuleGuid = ruleGuid;
				}
			}

			// No Delete or Move ran, so the entry falls back to the active database.
			if (rd.DBGuid == null)
			{
				rd.DBGuid = csActiveDatabase;
			}

			Trace.WriteLine(String.Format("Rule [{0}] allocated to message in database [{1}]", success ? rule.Priority.ToString() : "none", rd.DBGuid), CATEGORY);

			// Tags are resolved only when retention is not on hold and the message is not bound
			// for the delete database. No database id is passed, so Database conditions hold here.
			if (this.csRetention.OnHold != true && !rd.DBGuid.Equals("65046387-ED06-429b-B4D1-65A9D1A4FB05", StringComparison.InvariantCultureIgnoreCase))
            {
                rd.Tags = ResolveMessageCategory(msg, messageID, null);
			}
            retentionWrapper.AddRule(rd);
		}

		/// <summary>
		/// With getAll, it appends every database guid to csDbGuids and sets csActiveDatabase to
		/// the first active database for msgType. The rules are reloaded either way. An exception
		/// is only logged and the fields keep their old values; if rules was never loaded,
		/// ScanMessages falls to its default entry for every message.
		/// </summary>
		private void LoadStoreSettings(MessageType msgType, bool getAll)
		{
			Trace.WriteLine("Loading CS Settings from local cache >> ", CATEGORY);
			try
			{
				//If got file then sort out the guids we have access to for later checking
				if (getAll)
				{
					for (int i = 0; i < csDatabases.Databases.Length; i++)
					{
						csDbGuids.Add(csDatabases.Databases[i].Guid);
					}

					//  Find our active archive database and set it
					for (int i = 0; i < csDatabases.ActiveDatabases.Length; i++)
					{
						// If no active database matches msgType, csActiveDatabase keeps its
						// previous value, which is null on a fresh instance.
						if (csDatabases.ActiveDatabases[i].MessageType.CompareTo(msgType) == 0)
						{
							csActiveDatabase = csDatabases.ActiveDatabases[i].DatabaseGuid;
							break;
						}
					}

					Trace.WriteLine(String.Format("Active Database set to [{0}] ", csActiveDatabase), CATEGORY);
				}

				//  Get the retention rules and sort them by priority
				rules = SortRules(msgType, csRetention);

			}
			catch (Exception e)
			{
				Trace.WriteLine(String.Format("Load Store Settings failed. [{0}] ", e.Message), CATEGORY);
			}
		}

		/// <summary>
		/// Evaluates a condition tree recursively; a non-complex node goes to
		/// EvaluateSimpleCondition. Children are combined left to right with the node's single
		/// operand. Body words queued beneath a node are searched when the innermost complex node
		/// containing them finishes its loop, and that search clears them.
		/// </summary>
		private bool EvaluateComplexCondition(MessageDetails msg, Condition condition, String dbGuid)
		{
			bool success = true;
			if (condition.Type.CompareTo("Complex") == 0)
			{
				ComplexCondition cc = (ComplexCondition)condition;
				for (int i = 0; i < cc.Conditions.Length; i++)
				{
					// The first child sets success directly. Once bodyFound is set, by this or an
					// earlier body condition for the same message, each later child also
					// overwrites success instead of combining with it. Example under And, with
					// children Body "foo" then Subject: the body child gives true and sets
					// bodyFound, the subject result overwrites it, and the body search result is
					// then And-ed in.
					if (i == 0 || bodyFound)
					{
						success = EvaluateComplexCondition(msg, cc.Conditions[i], dbGuid);
					}
					else
					{
						ApplyOperator(cc.Operand, ref success, EvaluateComplexCondition(msg, cc.Conditions[i], dbGuid));
					}

					//  Dont go past the next condition if a application of an operator would have no affect.
					//  That is, if the previous condition was successful and the current operator is '||' and theres
					//  no more messages to scan then skip the evaluation of the next condition. Basiclly this is short circuiting.
					//  OR   if the previous condition was unsuccessful and the current operator '&&'
					if ((i != cc.Conditions.Length - 1) && ((!success && (cc.Operand.CompareTo(OperandType.AND) == 0 || cc.Operand.CompareTo(OperandType.ANDNOT) == 0)) || (success && wordList.Count == 0 && (cc.Operand.CompareTo(OperandType.OR) == 0 || cc.Operand.CompareTo(OperandType.ORNOT) == 0))))
					{
						// Under Or the loop does not stop early while words are pending, because
						// the body search can still replace success.
						break;
					}
				}

				// When words are pending, the body is searched once for all of them. Under And the
				// result joins the other children's as theirs do. Under the other operands it
				// replaces the combined result, in which the body children counted as true.
				if (wordList.Count > 0)
				{
                    bool bodySuccess;
                    if (!String.IsNullOrEmpty(dbGuid))
                    {
                        bodySuccess = GetBodyStream(dbGuid, ref msg, cc.Operand);
                    }
                    else
                    {
                        bodySuccess = ParseBodyCondition(msg.Body, msg.Type, cc.Operand, wordList.ToArray());
                    }
                    if (cc.Operand.CompareTo(OperandType.AND) == 0)
                        ApplyOperator(cc.Operand, ref success, bodySuccess);
                    else
                        success = bodySuccess;
				}
			}
			else
			{
				// A leaf reached through a complex node gets the real database id, unlike a
				// top-level simple condition in ScanMessages.
				success = EvaluateSimpleCondition(msg, (SimpleCondition)condition, dbGuid);
			}

			return success;
		}

		/// <summary>
		/// Tests a single property. Body, and any property without a case, return true.
		/// </summary>
		private bool EvaluateSimpleCondition(MessageDetails msg, SimpleCondition condition, String dbGuid)
		{
			bool success = true;

			switch (condition.Property)
			{
				case PropertyType.Date:
					success = ParseDateCondition(msg.Message, condition.Value, condition.Operator);
					break;
				case PropertyType.Sender:
					success = ParseStringCondition(msg.Message, condition.Property, condition.Value);
					break;
				case PropertyType.Recipient:
					success = ParseStringCondition(msg.Message, condition.Property, condition.Value);
					break;
				case PropertyType.Subject:
					success = ParseStringCondition(msg.Message, condition.Property, condition.Value);
					break;
				case PropertyType.Body:
                    // A Body condition only queues its HTML-decoded word; the search happens
                    // later, in ParseBodyCondition.
                    wordList.Add(HttpUtility.HtmlDecode(condition.Value));
					if (!bodyFound)
						bodyFound = true;
					break;
				case PropertyType.Size:
					success = ParseIntCondition(msg.Message, condition.Value, condition.Operator);
					break;
				case PropertyType.Database:
                    // A null dbGuid, on the envelope path or for a top-level simple condition,
                    // always holds.
                    success = ParseDBCondition(dbGuid, condition.Value);
					break;
                case PropertyType.Spam:
                    success = ParseTagCondition(msg.Message);
                    break;
			}

			return success;
		}

        /// <summary>
        /// Turns a wildcard pattern into a regex: * matches any run of characters, ? matches any
        /// one character, the listed metacharacters are escaped, and everything else passes
        /// through. The result is not anchored, so it can match anywhere in the input. Example:
        /// "a?c*" becomes "a.c.*", and "bob" matches "bobby".
        /// </summary>
        private String BuilRegExPattern(String userInput)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < userInput.Length; i++)
            {
                switch (userInput[i])
                {
                    case '*':
                        sb.Append(".*");
                        break;
                    case '?':
                        sb.Append(".");
                        break;
                    case ' ':
                    case '\\':
                    case '|':
                    case '$':
                    case '+':
                    case '.':
                    case '^':
                    case '(':
                    case ')':
                    case '[':
                    case '{':
                    case '#':
                        sb.AppendFormat("\\{0}", userInput[i]);
                        break;
                    default:
                        sb.Append(userInput[i]);
                        break;
                }
            }
            return sb.ToString();
        }

		private bool ParseStringCondition(DetailedMessage msg, PropertyType property, String value)
		{
			bool success = false;

            // The value is HTML-decoded before any matching, as body words are.
            value = HttpUtility.HtmlDecode(value);

			switch (property)
			{
				case PropertyType.Sender:
                    //  If this is a list condition hando ff to owner list parse
                    if (value.StartsWith("{") && value.EndsWith("}"))
                    {
                        // A value wrapped in braces is a list. It holds if any From or Sender
                        // owner's Name occurs in it as a substring, an ordinal and case-sensitive
                        // check.
                        for (int i = 0; i < msg.OwnerCollection.Length; i++)
                        {
                            if (msg.OwnerCollection[i].Type.CompareTo(AddressType.From) == 0 || msg.OwnerCollection[i].Type.CompareTo(AddressType.Sender) == 0)
                            {
                                if (value.Contains(msg.OwnerCollection[i].Name))
                                {
                                    success = true;
                                    break;
                                }
                            }
                        }
                        break;
                    }
					// Otherwise the value is a wildcard pattern, tested without case against the
					// email of each From or Sender address.
					for (int i = 0; i < msg.AddressCollection.Length; i++)
					{
						if (msg.AddressCollection[i].Type.CompareTo(AddressType.From) == 0 || msg.AddressCollection[i].Type.CompareTo(AddressType.Sender) == 0)
						{
							if (Regex.IsMatch(msg.AddressCollection[i].Email, BuilRegExPattern(value), RegexOptions.IgnoreCase | RegexOptions.Compiled))
							{
								success = true;
								break;
							}
						}
					}
					break;
				case PropertyType.Recipient:
                    //  If this is a list condition hando ff to owner list parse
                    if (value.StartsWith("{") && value.EndsWith("}"))
                    {
                        // Recipients are owners or addresses of type To, CC or ETo, matched the
                        // same way as senders.
                        for (int i = 0; i < msg.OwnerCollection.Length; i++)
                        {
                            if (msg.OwnerCollection[i].Type.CompareTo(global::Store.Dal.Elements.Email.AddressType.To) == 0 || msg.OwnerCollection[i].Type.CompareTo(global::Store.Dal.Elements.Email.AddressType.CC) == 0 || msg.OwnerCollection[i].Type.CompareTo(global::Store.Dal.Elements.Email.AddressType.ETo) == 0)
                            {
                                if (value.Contains(msg.OwnerCollection[i].Name))
                                {
                                    success = true;
                                    break;
                                }
                            }
                        }
                        break;
                    }
					for (int i = 0; i < msg.AddressCollection.Length; i++)
					{
						if (msg.AddressCollection[i].Type.CompareTo(AddressType.To) == 0 || msg.AddressCollection[i].Type.CompareTo(AddressType.CC) == 0 || msg.AddressCollection[i].Type.CompareTo(AddressType.ETo) == 0)
						{
							if (Regex.IsMatch(msg.AddressCollection[i].Email, BuilRegExPattern(value), RegexOptions.IgnoreCase | RegexOptions.Compiled))
							{
								success = true;
								break;
							}
						}
					}
					break;
				case PropertyType.Subject:
					{
						String regexValue = String.Empty;

						// A value that starts and ends with * matches its inner text anywhere. Any
						// other value must stand alone, bounded by non-word characters or the ends
						// of the subject. Example: "invoice" matches "Re: invoice 42" but not
						// "invoices", while "*voice*" matches both.
						if (value.StartsWith("*") && value.EndsWith("*") && value.Length > 1)
						{
							regexValue = BuilRegExPattern(value.Substring(1, value.Length - 2));
						}
						else
						{
							regexValue = BuilRegExPattern(value);
							regexValue = String.Format(@"(^|\W+){0}(\W+|$)", regexValue);
						}

						success = Regex.IsMatch(msg.Subject, regexValue, RegexOptions.IgnoreCase | RegexOptions.Compiled);
						break;
					}

				case PropertyType.Date:
					break;
			}

			return success;
		}

		/// <summary>
		/// Searches a body file for the queued words. The loop reads the wordList field rather than
		/// the parameter; callers pass a copy of that same list. Both overloads clear the field at
		/// the end, so each queued word is searched only once.
		/// </summary>
		private bool ParseBodyCondition(String bodyFile, BodyType type, OperandType operand, String[] wordList)
		{
			bool success = false;
			int bodyCheckResult = -1;

			bool containsWildcard = false;
			String tempStr = String.Empty;

			List<String> tempWordList = new List<string>();

			//  Go through each word and determine if we have a <Contains> wildcard in there.
			for (int i = 0; i < this.wordList.Count; i++)
			{
				// The length check must come first: a lone * would otherwise reach Substring(1,
				// -1) below and throw. A lone * makes the condition hold without any search.
				if(this.wordList[i].Length == 1 && this.wordList[i].Equals("*",StringComparison.InvariantCultureIgnoreCase))
				{
					success = true;
					break;
				}

				// A word wrapped in stars is stored without them and sets containsWildcard, which
				// the finder receives for the whole list. A word of three stars leaves a single *
				// and also matches everything.
				if (this.wordList[i].StartsWith("*") && this.wordList[i].EndsWith("*"))
				{
					//  Peel away the wildcards
					tempStr = this.wordList[i].Substring(1, this.wordList[i].Length - 2);

					//  If the tempStr is now '*' then we need to treat it as a wildcard for everything
					if (tempStr.Equals("*", StringComparison.InvariantCultureIgnoreCase))
					{
						success = true;
						break;
					}

					//  Found one, add it as usual.
					tempWordList.Add(tempStr);
					containsWildcard = true;
				}
				else
				{
					tempWordList.Add(this.wordList[i]);
				}
			}

			if (!success)
			{
				// Or and OrNot treat a non-negative index from the finder as a hit. Only Txt and
				// Html bodies are searched.
				switch (operand)
				{
					case OperandType.OR:
					case OperandType.ORNOT:
						if (type.CompareTo(BodyType.Txt) == 0)
						{
							if ((bodyCheckResult = BradaTro.Utilities.TextFind.FindAnyInFile(bodyFile, tempWordList.ToArray(), containsWildcard)) >= 0)
							{
								if (operand.CompareTo(OperandType.OR) == 0)
								{
									success = true;
								}
							}
						}
						else if (type.CompareTo(BodyType.Html) == 0)
						{
							if ((bodyCheckResult = BradaTro.Utilities.HtmlFind.FindAnyInFile(bodyFile, tempWordList.ToArray(), containsWildcard)) >= 0)
							{
								if (operand.CompareTo(OperandType.OR) == 0)
								{
									success = true;
								}
							}
						}
						break;
					// And and AndNot subtract the word count from the count returned by
					// FindAllInFile, so the result is non-negative only when the counts cover
					// every word. Example: a count of 2 for 3 words gives -1, which fails And and
					// passes AndNot.
					case OperandType.AND:
					case OperandType.ANDNOT:
                        if (type.CompareTo(BodyType.Txt) == 0)
                        {
                            bodyCheckResult = BradaTro.Utilities.TextFind.FindAllInFile(bodyFile, tempWordList.ToArray(), containsWildcard).Count - tempWordList.Count;
                        }
                        else if (type.CompareTo(BodyType.Html) == 0)
                        {
                            bodyCheckResult = BradaTro.Utilities.HtmlFind.FindAllInFile(bodyFile, tempWordList.ToArray(), containsWildcard).Count - tempWordList.Count;
                        }
						break;
				}
			}

			// bodyCheckResult starts at -1, so a body that is not searched (an empty one) holds none
			// of the words. The And branch sets it negative when a word is missing from the body. The
			// Not operands hold when the search fails: OrNot when no word is in the body, AndNot when
			// a word is missing.
			if(bodyCheckResult>= 0)
			{
				if ((operand.CompareTo(OperandType.OR) == 0) || (operand.CompareTo(OperandType.AND) == 0))
					success = true;
			}
			else if ((operand.CompareTo(OperandType.ORNOT) == 0) || (operand.CompareTo(OperandType.ANDNOT) == 0))
				success = true;

			//Reset the wordlist
			this.wordList.Clear();
			return success;
		}

        /// <summary>
        /// Same rules as the file overload, run on the reader from GetBodyStream. Txt bodies are
        /// read through the reader. Html bodies are read to the end as one string, and the base
        /// stream is then put back to 0.
        /// </summary>
        private bool ParseBodyCondition(StreamReader bodyFile, BodyType type, OperandType operand, String[] wordList)
        {
            bool success = false;
            int bodyCheckResult = -1;

            bool containsWildcard = false;
            String tempStr = String.Empty;

            List<String> tempWordList = new List<string>();

            //  Go through each word and determine if we have a <Contains> wildcard in there.
            for (int i = 0; i < this.wordList.Count; i++)
            {
                //  Is the word merely a wildcard '*', then that means we need to match on anything which means no need to process this condition.
                if (this.wordList[i].Length == 1 && this.wordList[i].Equals("*", StringComparison.InvariantCultureIgnoreCase))
                {
                    success = true;
                    break;
                }

                if (this.wordList[i].StartsWith("*") && this.wordList[i].EndsWith("*"))
                {
                    //  Peel away the wildcards
                    tempStr = this.wordList[i].Substring(1, this.wordList[i].Length - 2);

                    //  If the tempStr is now '*' then we need to treat it as a wildcard for everything
                    if (tempStr.Equals("*", StringComparison.InvariantCultureIgnoreCase))
                    {
                        success = true;
                        break;
                    }

                    //  Found one, add it as usual.
                    tempWordList.Add(tempStr);
                    containsWildcard = true;
                }
                else
                {
                    tempWordList.Add(this.wordList[i]);
                }
            }

            if (!success)
            {
                switch (operand)
                {
                    case OperandType.OR:
                    case OperandType.ORNOT:
                        if (type.CompareTo(BodyType.Txt) == 0)
                        {
                            if ((bodyCheckResult = BradaTro.Utilities.TextFind.FindAny(bodyFile, tempWordList.ToArray(), containsWildcard)) >= 0)
                            {
                                if (operand.CompareTo(OperandType.OR) == 0)
                                {
                                    success = true;
                                }
                            }
                        }
                        else if (type.CompareTo(BodyType.Html) == 0)
                        {
                            if ((bodyCheckResult = BradaTro.Utilities.HtmlFind.FindAny(bodyFile.ReadToEnd(), tempWordList.ToArray(), containsWildcard)) >= 0)
                            {
                                if (operand.CompareTo(OperandType.OR) == 0)
                                {
                                    success = true;
                                }
                            }
                            // Only the base stream position is reset here; GetBodyStream discards
                            // the reader's buffer before the next search.
                            bodyFile.BaseStream.Position = 0;
                        }
                        break;
                    case OperandType.AND:
                    case OperandType.ANDNOT:
                        if (type.CompareTo(BodyType.Txt) == 0)
                        {
                            bodyCheckResult = BradaTro.Utilities.TextFind.FindAll(bodyFile, tempWordList.ToArray(), containsWildcard).Count - tempWordList.Count;
                        }
                        else if (type.CompareTo(BodyType.Html) == 0)
                        {
                            bodyCheckResult = BradaTro.Utilities.HtmlFind.FindAll(bodyFile.ReadToEnd(), tempWordList.ToArray(), containsWildcard).Count - tempWordList.Count;
                            bodyFile.BaseStream.Position = 0;
                        }
                        break;
                }
            }

            // As in the file overload, the Not operands hold when the search fails.
            if (bodyCheckResult >= 0)
            {
                if ((operand.CompareTo(OperandType.OR) == 0) || (operand.CompareTo(OperandType.AND) == 0))
                    success = true;
            }
            else if ((operand.CompareTo(OperandType.ORNOT) == 0) || (operand.CompareTo(OperandType.ANDNOT) == 0))
                success = true;

            //Reset the wordlist
            this.wordList.Clear();
            return success;
        }

		/// <summary>
		/// Compares dates as "yyyy-MM-dd" strings, which sort in date order, so the time of day is
		/// ignored. "Before" is true when the sent date is on or before the value, and "After" when
		/// it is on or after it. An unparseable value throws out of the rule scan.
		/// </summary>
		private bool ParseDateCondition(DetailedMessage msg, String value, OperatorType opType)
		{
			bool success = false;

			switch (opType)
			{
				case OperatorType.SMALLER:
					{
						DateTime compareTime = msg.SentDate;
						// Convert.ToDateTime reads value with the current culture.
						if (compareTime.ToString("yyyy-MM-dd").CompareTo(Convert.ToDateTime(value).ToString("yyyy-MM-dd")) <= 0)
						{
							success = true;
						}
					}
					break;
				case OperatorType.GREATER:
					{
						DateTime compareTime = msg.SentDate;
						if (compareTime.ToString("yyyy-MM-dd").CompareTo(Convert.ToDateTime(value).ToString("yyyy-MM-dd")) >= 0)
						{
							success = true;
						}
					}
					break;
			}

			return success;
		}

		/// <summary>
		/// Compares msg.Size against value taken as whole kilobytes times 1024, so Equal holds for
		/// sizes that round to value. Example: value 10 gives bounds 9728 and 10751; Smaller then
		/// needs at most 9727, Greater at least 10752, and Equal 9728 to 10751. An unparsable value
		/// becomes 0: Smaller never holds, Equal covers 0 to 511 and Greater covers 512 and up.
		/// </summary>
		private bool ParseIntCondition(DetailedMessage msg, String value, OperatorType opType)
		{
			bool success = false;
            
			int compareSizeRaw = 0;
			Int32.TryParse(value, out compareSizeRaw);

			//  Get the lowest size
            int compareLesser = (int)Math.Round(compareSizeRaw * 1024d - 512d, MidpointRounding.AwayFromZero);
			//  Get the highest size
            int compareGreater = (int)Math.Round(compareSizeRaw * 1024d + 511d, MidpointRounding.AwayFromZero);
            
			switch (opType)
			{
				case OperatorType.SMALLER:
                    if ((msg.Size >= 0) && (msg.Size <= compareLesser - 1))
                    {
                        success = true;
                    }
					break;
				case OperatorType.GREATER:
                    if ((msg.Size >= compareGreater + 1) && (msg.Size <= Int32.MaxValue))
                    {
                        success = true;
                    }
					break;
				case OperatorType.EQUAL:
                    if ((msg.Size >= compareLesser) && (msg.Size <= compareGreater))
                    {
                        success = true;
                    }
					break;
			}


			return success;
		}

        /// <summary>
        /// Holds if any tag on the message is the spam tag. A null tag collection gives false.
        /// </summary>
        private bool ParseTagCondition(DetailedMessage msg)
        {
            bool success = false;

            if (msg.TagCollection != null)
            {
                for (int i = 0; i < msg.TagCollection.Length; i++)
                {
                    if (msg.TagCollection[i].TagDetails.Equals(Tag.SpamTag))
                    {
                        success = true;
                        break;
                    }
                }
            }

            return success;
        }

		/// <summary>
		/// An exact, case-sensitive match against the condition's database guid. With no dbGuid
		/// there is nothing to compare, and the condition holds.
		/// </summary>
		private bool ParseDBCondition(String dbGuid, String value)
		{
			bool success = false;
			if (dbGuid != null)
			{
				if (dbGuid.CompareTo(value) == 0)
				{
					success = true;
				}
			}
			else
			{
				success = true;
			}

			return success;
		}

		/// <summary>
		/// This method applies the given operator and the result of a condition evaluation to an existing result.
		/// </summary>
		/// <param name="opType">The type of operator to use.</param>
		/// <param name="result">The result determined up to this point.</param>
		/// <param name="successPrevOp">The result of the condition just evaluated.</param>
		private void ApplyOperator(OperandType opType, ref bool result, bool successPrevOp)
		{
			// Uses non-short-circuit & and |, because both results are already computed. An
			// operand without a case leaves result unchanged.
			switch (opType)
			{
				case OperandType.AND:
					result = result & successPrevOp;
					break;
				case OperandType.OR:
					result = result | successPrevOp;
					break;
				case OperandType.ANDNOT:
					result = result & !successPrevOp;
					break;
				case OperandType.ORNOT:
					result = result | !successPrevOp;
					break;
			}
		}

		/// <summary>
		/// Method retrieve all of the policies from CS that are of a given type and work out all of the applicable validation rules
		/// and then insert them into a SortedDictonary based on the priority of the rules.
		/// </summary>
		/// <param name="msgType">The message type whose policies are used</param>
		/// <returns>SortedDictionary populated with all of the CS rules, ordered by priority.</returns>
		private SortedDictionary<int, Rule> SortRules(MessageType msgType, CSRetention csRetention)
		{
			// Two enabled rules with the same priority make SortedDictionary.Add throw.
			// LoadStoreSettings logs that exception, and the previous rules stay in place.
			SortedDictionary<int, Rule> rules = new SortedDictionary<int, Rule>();

			Trace.WriteLine("Sorting Pre-Archive Rules >>", CATEGORY);

			//  Scan through each of the CS policies for the correct message type and select the rules
			//  that are applicable i.e enabled
			for (int i = 0; i < csRetention.Policies.Length; i++)
			{
				if (csRetention.Policies[i].MessageType.CompareTo(msgType) == 0 && csRetention.Policies[i].Enabled == true)
				{
					//  Pass scan the rules insert the selected ones into the sorted dictionary
					for (int j = 0; j < csRetention.Policies[i].Rules.Length; j++)
					{
						if (csRetention.Policies[i].Rules[j].Enabled == true)
						{
							rules.Add(csRetention.Policies[i].Rules[j].Priority, csRetention.Policies[i].Rules[j]);
						}
					}
					// Only the first enabled policy for msgType is used; later matching policies
					// are ignored.
					break;
				}
			}

			Trace.WriteLine(String.Format("[{0}] Pre-Archive Rules Sorted", rules.Count), CATEGORY);

			return rules;
		}

        #endregion

        
    }
}

/*
 * Reads and writes archived email messages through stored procedures on a caller-supplied
 * SqlConnection, and turns the procedures' result sets into Message, DetailedMessage,
 * SimpleMessage, thread, count and tag-update objects. Most operations come in two variants: a
 * procedure with the FA suffix that receives a single @hash taken from the first token, and a
 * plain procedure that receives a @hashList built from every token. Commands are made by
 * PrepareCommand or CreateCommand and take the timeout fixed at construction, and AddParamToSQLCmd
 * fills in their parameters. Multi-result readers are walked with NextResult in a fixed order: the
 * message rows, then addresses, attachments and owners, then tags, deleted messages and tag
 * updates. That order has to match the order in which each procedure emits its results. The class
 * never opens or closes the connection, so every command runs on whatever state the caller left it
 * in.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Store.Dal.Elements.Email;
using System.Diagnostics;
using BradaTro.Ada.Security;
using Store.Dal.Elements;
using System.Collections.Generic;
using System.Configuration;
using System.Text;

namespace Store.Dal.Gateway.MsSql
{
	/// <summary>
	/// Each instance keeps one connection and one command timeout for its whole life. Every method
	/// creates its own command and disposes it in a finally block, so nothing except the connection
	/// is held between calls.
	/// </summary>
	public class EmailMessage
	{
		/// <summary>
		/// SQL Server error number for a primary or unique key violation; AddMessage logs this
		/// error and continues instead of rethrowing it.
		/// </summary>
		private const int PRIMARY_KEY_VIOLATION = 2627; // Error 2627 occurs when two threads try to add tags
		private const int TOO_MANY_ARGUMENTS = 8144;

		/// <summary>
		/// Set once by a constructor and used by every command in this class; it is never disposed
		/// here, so the caller keeps ownership.
		/// </summary>
		private SqlConnection sqlConnection;
		/// <summary>
		/// Seconds used as CommandTimeout for each command this class builds.
		/// </summary>
		private int timeout;

		/// <summary>
		/// Takes the timeout from the CommandTimeout appSettings key and falls back to 120 seconds
		/// when that key is unusable.
		/// </summary>
		public EmailMessage(SqlConnection connection)
		{
			this.sqlConnection = connection;
			// TryParse leaves 0 when the key is missing or not a number, so the check below covers
			// both cases: "abc" gives 0 and then 120, "-5" gives 120, and "30" is kept as 30.
			int.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out this.timeout);
			if (this.timeout <= 0)
				this.timeout = 120; // For backwards compatiblity, default timeout to 120(2 minutes)
		}

		/// <summary>
		/// Uses the given timeout without checking it; in ADO.NET a CommandTimeout of 0 means the
		/// command waits without limit.
		/// </summary>
		public EmailMessage(SqlConnection connection, int commandTimeout)
		{
			this.sqlConnection = connection;
			this.timeout = commandTimeout;
		}

		/// <summary>
		/// Shortcut for the common case: a stored procedure name with the instance timeout.
		/// </summary>
		private SqlCommand PrepareCommand(string cmdText)
		{
			return PrepareCommand(CommandType.StoredProcedure, cmdText);
		}

		private SqlCommand PrepareCommand(CommandType cmdType, string cmdText)
		{
			return PrepareCommand(cmdType, cmdText, this.timeout);
		}

		/// <summary>
		/// Builds a command that has not run yet, bound to the shared connection. No transaction is
		/// attached, so callers that need one set cmd.Transaction themselves before executing.
		/// </summary>
		private SqlCommand PrepareCommand(CommandType cmdType, string cmdText, int commandTimeout)
		{
			SqlCommand sqlCmd = new SqlCommand();
			sqlCmd.Connection = this.sqlConnection;
			sqlCmd.CommandType = cmdType;
			sqlCmd.CommandText = cmdText;
			sqlCmd.CommandTimeout = commandTimeout;
			return sqlCmd;
		}

		/// <summary>
		/// Adds a parameter, or updates one that already exists, and returns it. If the command
		/// already has a parameter with this name, only its value changes and the type, size and
		/// direction given here are ignored. A size of 0 or less is left unset, so SqlClient works
		/// out the size from the value.
		/// </summary>
		private SqlParameter AddParamToSQLCmd(SqlCommand sqlCmd, string paramId,
			SqlDbType sqlType, int paramSize, ParameterDirection paramDirection,
			object paramValue)
		{
			if(sqlCmd == null)
			{
				throw new ArgumentNullException("sqlCmd");
			}

			// Only the empty string is rejected at this point.
			if(paramId == string.Empty)
			{
				throw new ArgumentOutOfRangeException("paramId");
			}

			SqlParameter sqlParam = null;
			// Reusing the existing parameter means that calling this twice with the same name
			// updates the value instead of adding a second parameter.
			if (sqlCmd.Parameters.Contains(paramId))
			{
				sqlParam = sqlCmd.Parameters[paramId];
			}
			else
			{
				sqlParam = new SqlParameter();
				sqlParam.ParameterName = paramId;
				sqlParam.SqlDbType = sqlType;
				sqlParam.Direction = paramDirection;
				if(paramSize > 0)
				{
					sqlParam.Size = paramSize;
				}
				// Parameters.Add returns the parameter it stored, and that reference is the one
				// given back to the caller.
				sqlParam = sqlCmd.Parameters.Add(sqlParam);
			}

			// A null value leaves Value as it was, so callers pass DBNull.Value when they want SQL
			// NULL sent, as AddItemToFolder and GetMessagesDS do.
			if(paramValue != null)
			{
				sqlParam.Value = paramValue;
			}

			return sqlParam;
		}

		#region UTILITY ROUTINES
		/// <summary>
		/// Copies the values in ascending key order, because SortedDictionary enumerates sorted by
		/// key. Keys 7, 3 and 5 give an array ordered 3, 5, 7, and an empty dictionary gives a
		/// zero-length array. The three overloads below work the same way for the other element
		/// types.
		/// </summary>
		private GenericMessage[] ConvertToArray(SortedDictionary<long, GenericMessage> messages)
		{
			GenericMessage[] result = new GenericMessage[messages.Count];
			messages.Values.CopyTo(result, 0);
			return result;
		}

		private DetailedMessage[] ConvertToArray(SortedDictionary<long, DetailedMessage> messages)
		{
			DetailedMessage[] result = new DetailedMessage[messages.Count];
			messages.Values.CopyTo(result, 0);
			return result;
		}

		private DeletedMessage[] ConvertToArray(SortedDictionary<long, DeletedMessage> messages)
		{
			DeletedMessage[] result = new DeletedMessage[messages.Count];
			messages.Values.CopyTo(result, 0);
			return result;
		}

		private TagUpdate[] ConvertToArray(SortedDictionary<long, TagUpdate> messages)
		{
			TagUpdate[] result = new TagUpdate[messages.Count];
			messages.Values.CopyTo(result, 0);
			return result;
		}
		#endregion

		#region Insert,Update methods
		public int AddMessage(int id, int threadId, string threadIndex,
			DateTime date, DateTime receivedDate, int priority, 
			int size, string fullSubject, int attachmentsCount, bool encrypted, 
			bool signed, string recipients, DateTime? archiveDate, string messageId, 
			string cleanSubject, SqlTransaction transaction)
		{
			SqlCommand cmd = null;
			try
			{
				cmd = sqlConnection.CreateCommand();
				// With a non-null transaction the insert joins it; in ADO.NET that transaction
				// must belong to this same connection.
				if (transaction != null)
				{
					cmd.Transaction = transaction;
				}
				cmd.CommandText = "dbo.AddEmailMessage";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = timeout;
				// Declares each parameter with its type and size first, then assigns the values by
				// name below. SqlClient cuts input strings that are longer than the declared size,
				// so a 300-character full subject is sent as its first 255 characters.
				cmd.Parameters.Add("@thread_id", SqlDbType.Int);
                cmd.Parameters.Add("@thread_index", SqlDbType.NVarChar, 500);
				cmd.Parameters.Add("@date", SqlDbType.DateTime);
				cmd.Parameters.Add("@receivedDate", SqlDbType.DateTime);
				cmd.Parameters.Add("@priority", SqlDbType.Int);
				cmd.Parameters.Add("@size", SqlDbType.Int);
				cmd.Parameters.Add("@full_subject", SqlDbType.NVarChar, 255);
				cmd.Parameters.Add("@attach_count", SqlDbType.Int);
				cmd.Parameters.Add("@encrypted", SqlDbType.Bit);
				cmd.Parameters.Add("@signed", SqlDbType.Bit);
				cmd.Parameters.Add("@recipients", SqlDbType.NVarChar, 1000);
				cmd.Parameters.Add("@archDate", SqlDbType.DateTime);
				cmd.Parameters.Add("@message_id", SqlDbType.VarChar, 255);
				cmd.Parameters.Add("@clean_subject", SqlDbType.NVarChar, 255);
				cmd.Parameters.Add("@id", SqlDbType.Int);
				// @id is output-only; it is read only after ExecuteNonQuery has returned.
				cmd.Parameters["@id"].Direction = ParameterDirection.Output;
				
				cmd.Parameters["@thread_id"].Value = threadId;
				cmd.Parameters["@thread_index"].Value = threadIndex;
				cmd.Parameters["@date"].Value = date;
				cmd.Parameters["@receivedDate"].Value = receivedDate;
				cmd.Parameters["@priority"].Value = priority;
				cmd.Parameters["@size"].Value = size;
				cmd.Parameters["@full_subject"].Value = fullSubject;
				cmd.Parameters["@attach_count"].Value = attachmentsCount;
				cmd.Parameters["@encrypted"].Value = encrypted;
				cmd.Parameters["@signed"].Value = signed;
				cmd.Parameters["@recipients"].Value = recipients;
				// A missing archive date is replaced by the local DateTime.Now, not by a UTC time.
				if (archiveDate.HasValue)
				{
					cmd.Parameters["@archDate"].Value = archiveDate.Value;
				}
				else
				{
					cmd.Parameters["@archDate"].Value = DateTime.Now;
				}
				cmd.Parameters["@message_id"].Value = messageId;
				cmd.Parameters["@clean_subject"].Value = cleanSubject;
				// The inner try swallows only the key-violation error; any other SqlException is
				// rethrown with "throw;", which keeps the original stack trace.
				try
				{
					cmd.ExecuteNonQuery();
				}
				catch (SqlException e)
				{
					if (e.Number == PRIMARY_KEY_VIOLATION)
					{
						Trace.WriteLine("(MsSql) The thread id ["
							+ threadId + "] of this message [" + messageId + "] conflicted " +
							"with another one during upload. Ignoring PKV.",
							"EmailMessageGateway");
					}
					else
					{
						throw;
					}
				}
				// Reads the identifier the procedure set in the output parameter and unboxes it as
				// int.
				id = (int)cmd.Parameters["@id"].Value;
			}
			finally
			{
				// The command is disposed whether the insert succeeded, was swallowed as a key
				// violation, or threw.
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
			return id;
		}

		/// <summary>
		/// Stores a hash for a message through dbo.AddEmailHash, optionally inside the caller's
		/// transaction. The hash parameter is declared VarBinary(100).
		/// </summary>
		public void AddMessageHash(int messageId, DateTime msgDate, byte[] messageHash,
			SqlTransaction transaction)
		{
			SqlCommand cmd = null;

			try
			{
				cmd = sqlConnection.CreateCommand();
				if (transaction != null)
				{
					cmd.Transaction = transaction;
				}
				cmd.CommandText = "dbo.AddEmailHash";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = timeout;
				cmd.Parameters.Add("@msgId", SqlDbType.Int);
				cmd.Parameters.Add("@msgDate", SqlDbType.DateTime);
				cmd.Parameters.Add("@messageHash", SqlDbType.VarBinary, 100);
				cmd.Parameters["@msgId"].Value = messageId;
				cmd.Parameters["@msgDate"].Value = msgDate;
				cmd.Parameters["@messageHash"].Value = messageHash;
				cmd.ExecuteNonQuery();
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
		}

		public void UpdateReadStatus(int messageId, int tagId, bool read, AdaToken[] tokens, bool fullAccess)
		{
			SqlCommand cmd = null;

			try
			{
				if (fullAccess)
				{
					cmd = this.PrepareCommand("dbo.ChangeReadStateFA");
					// The token is cast to long and that value is bound as @hash.
					AddParamToSQLCmd(cmd, "@hash", SqlDbType.BigInt, 0, ParameterDirection.Input, (long)tokens[0]);
				}
				else
				{
					cmd = this.PrepareCommand("dbo.ChangeReadState");
					// Every token is passed through Utils.TokensToHashList, and the string it
					// returns is bound as @hashList.
					AddParamToSQLCmd(cmd, "@hashList", SqlDbType.VarChar, 0, ParameterDirection.Input, Utils.TokensToHashList(tokens));
				}
				AddParamToSQLCmd(cmd, "@msgId", SqlDbType.Int, 0, ParameterDirection.Input, messageId);
				AddParamToSQLCmd(cmd, "@tagId", SqlDbType.Int, 0, ParameterDirection.Input, tagId);
				AddParamToSQLCmd(cmd, "@unread", SqlDbType.Bit, 0, ParameterDirection.Input, !read);

				cmd.ExecuteNonQuery();
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}

		}

		/// <summary>
		/// Places a message or other item in a folder through AddItemToFolderFA or AddItemToFolder.
		/// A null messageId is sent as SQL NULL. The item key and the container key are sent as
		/// UTF-8 bytes in Binary(44) parameters.
		/// </summary>
		public void AddItemToFolder(int? messageId, int tagId, string itemKey,
			string containerKey, bool addMsgFolder, bool read, AdaToken[] tokens, 
			bool fullAccess, SqlTransaction transaction)
		{
			SqlCommand cmd = null;

			try
			{
				if (fullAccess)
				{
					cmd = this.PrepareCommand("dbo.AddItemToFolderFA");
					AddParamToSQLCmd(cmd, "@hash", SqlDbType.BigInt, 0, ParameterDirection.Input, (long)tokens[0]);
				}
				else
				{
					cmd = this.PrepareCommand("dbo.AddItemToFolder");
					AddParamToSQLCmd(cmd, "@hashList", SqlDbType.VarChar, 0, ParameterDirection.Input, Utils.TokensToHashList(tokens));
				}
				// The transaction is attached here because PrepareCommand never sets one.
				if (transaction != null)
				{
					cmd.Transaction = transaction;
				}
				if (messageId.HasValue)
				{
					AddParamToSQLCmd(cmd, "@msgId", SqlDbType.Int, 0, ParameterDirection.Input, messageId);
				}
				else
				{
					AddParamToSQLCmd(cmd, "@msgId", SqlDbType.Int, 0, ParameterDirection.Input, DBNull.Value);
				}
				AddParamToSQLCmd(cmd, "@tagId", SqlDbType.Int, 0, ParameterDirection.Input, tagId);
				AddParamToSQLCmd(cmd, "@unread", SqlDbType.Bit, 0, ParameterDirection.Input, !read);
				// A null or empty key becomes a zero-length array, and "abc" becomes 3 bytes.
				// Characters outside ASCII take more than one byte each, so only 44 bytes of UTF-8
				// fit, not 44 characters. Folder ids read back in GetDetailedMessages are trimmed
				// of trailing zero characters after decoding.
				AddParamToSQLCmd(cmd, "@itemKey", SqlDbType.Binary, 44, ParameterDirection.Input, 
					string.IsNullOrEmpty(itemKey)?new byte[0]:Encoding.UTF8.GetBytes(itemKey));
				AddParamToSQLCmd(cmd, "@containerKey", SqlDbType.Binary, 44, ParameterDirection.Input,
					string.IsNullOrEmpty(containerKey) ? new byte[0] : Encoding.UTF8.GetBytes(containerKey));
				AddParamToSQLCmd(cmd, "@addMsgFolder", SqlDbType.Bit, 0, ParameterDirection.Input, addMsgFolder);

				cmd.ExecuteNonQuery();
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
		}
		#endregion

		#region Select methods

		/// <summary>
		/// Loads one message and up to three related results: addresses, attachments and owners. It
		/// returns null when the first result has no row. If there is no address result, the
		/// message is returned with attachments and owners left unset; a missing attachment or
		/// owner result is only logged.
		/// </summary>
		public Message GetMessage(int messageId, AdaToken[] tokens, bool fullAccess)
		{
			Message result;
			SqlCommand cmd = null;
			EmailAddress emailAddress = null;
			EmailAttachment emailAttachment = null;

			try
			{
				if (fullAccess)
				{
					cmd = PrepareCommand("dbo.BrowseEmailMessageFA");
					AddParamToSQLCmd(cmd, "@hash", SqlDbType.BigInt, 0, ParameterDirection.Input, (long)tokens[0]);
					AddParamToSQLCmd(cmd, "@id", SqlDbType.Int, 0, ParameterDirection.Input, messageId);
				}
				else
				{
					cmd = PrepareCommand("dbo.BrowseEmailMessage");
					AddParamToSQLCmd(cmd, "@hashList", SqlDbType.VarChar, 0, ParameterDirection.Input, Utils.TokensToHashList(tokens));
					AddParamToSQLCmd(cmd, "@id", SqlDbType.Int, 0, ParameterDirection.Input, messageId);
				}

				using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.Default))
				{
					if (!rdr.Read())
					{
						Trace.WriteLine("Warning: (MsSql) GetMessage. Message not found", 
							"EmailMessageGateway");
						return null;
					}

					// GetOrdinal throws IndexOutOfRangeException when a column is absent, so -1
					// here means the duplicateThreadIndex column is not in the result, and an
					// empty string is used for it.
					int duplicateThreadIndex = -1;
					try
					{
						duplicateThreadIndex = rdr.GetOrdinal("duplicateThreadIndex");
					}
					catch (IndexOutOfRangeException)
					{
						// the database schema is not updated yet
						Trace.WriteLine("warning: Database schema is not updated.", "EmailMessageGateway");
					}

					// NULL threadId and parentId become 0. The sent date uses DT and falls back to
					// archDate. The received date tries receivedDate, then DT, then archDate; with
					// receivedDate and DT both NULL, both dates equal archDate. archDate,
					// encrypted, signed, priority (smallint), size and TS are read without null
					// checks, so they must never be NULL. A NULL ruleId becomes null, while a NULL
					// subject or inetMessageID becomes an empty string.
					result = new Message(rdr.GetInt32(rdr.GetOrdinal("id")),
						(!rdr.IsDBNull(rdr.GetOrdinal("threadId")))?rdr.GetInt32(rdr.GetOrdinal("threadId")):0,
						duplicateThreadIndex < 0 ? string.Empty :(!rdr.IsDBNull(rdr.GetOrdinal("duplicateThreadIndex"))) ? rdr.GetString(rdr.GetOrdinal("duplicateThreadIndex")) : string.Empty,
						(!rdr.IsDBNull(rdr.GetOrdinal("parentId")))?rdr.GetInt32(rdr.GetOrdinal("parentId")):0,
						(!rdr.IsDBNull(rdr.GetOrdinal("DT")))?
							rdr.GetDateTime(rdr.GetOrdinal("DT")):
							rdr.GetDateTime(rdr.GetOrdinal("archDate")),
						(!rdr.IsDBNull(rdr.GetOrdinal("receivedDate"))) ? 
							rdr.GetDateTime(rdr.GetOrdinal("receivedDate")) : 
							(!rdr.IsDBNull(rdr.GetOrdinal("DT"))) ?
								rdr.GetDateTime(rdr.GetOrdinal("DT")) :
								rdr.GetDateTime(rdr.GetOrdinal("archDate")),
						rdr.GetDateTime(rdr.GetOrdinal("archDate")),
						rdr.GetBoolean(rdr.GetOrdinal("encrypted")),
						rdr.GetBoolean(rdr.GetOrdinal("signed")),
						rdr.GetInt16(rdr.GetOrdinal("priority")),
						(!rdr.IsDBNull(rdr.GetOrdinal("subject")))?rdr.GetString(rdr.GetOrdinal("subject")):string.Empty,
						(!rdr.IsDBNull(rdr.GetOrdinal("inetMessageID")))?rdr.GetString(rdr.GetOrdinal("inetMessageID")):string.Empty,
						rdr.GetInt32(rdr.GetOrdinal("size")),
						rdr.GetInt64(rdr.GetOrdinal("TS")),
						rdr.IsDBNull(rdr.GetOrdinal("ruleId"))?null:rdr.GetString(rdr.GetOrdinal("ruleId"))
					);

					// Addresses
					if (!rdr.NextResult())
					{
						Trace.WriteLine("(MsSql) GetMessage. Addresses not found",
							"EmailMessageGateway");
						// Returning from inside the using and try blocks still runs the finally
						// block below, so the reader, the command and the helpers are disposed.
						return result;
					}
					// This EmailAddress instance is kept because it also reads the owner result
					// later, and it is disposed in the finally block.
					emailAddress = new EmailAddress();
					result.AddressCollection = emailAddress.GetAddressCollection(rdr);
					Trace.WriteLine("(MsSql) GetMessage. Addresses: " + 
						result.AddressCollection.Length,
						"EmailMessageGateway");

					// Attachments
					if (!rdr.NextResult())
					{
						Trace.WriteLine("(MsSql) GetMessage. Attachments not found",
							"EmailMessageGateway");
					}
					else
					{
						emailAttachment = new EmailAttachment();
						result.AttachmentCollection = 
							emailAttachment.GetAttachmentCollection(rdr);
						Trace.WriteLine("(MsSql) GetMessage. Attachments: " + 
							result.AttachmentCollection.Length,
							"EmailMessageGateway");
					}

					// Owners
					if (!rdr.NextResult())
					{
						Trace.WriteLine("(MsSql) GetMessage. Primary owners not found",
							"EmailMessageGateway");
					}
					else
					{
						// emailAddress is always set at this point, because reaching this point
						// means the address step ran.
						result.OwnersCollection = emailAddress.GetOwnerCollection(rdr);
						Trace.WriteLine("(MsSql) GetMessage. Primary owners: " + 
							result.OwnersCollection.Length, 
							"EmailMessageGateway");
					}
				
				}
				Trace.WriteLine("(MsSql) GetMessage. Ready", "EmailMessageGateway");
			}
			finally
			{
				// Disposes the command and both helper objects that were created, on normal
				// return, on early return and on exception.
				if (cmd != null)
				{
					cmd.Dispose();
				}
				if (emailAddress != null)
				{
					emailAddress.Dispose();
				}
				if (emailAttachment != null)
				{
					emailAttachment.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Returns per-name message counts for the single full-access token from
		/// dbo.CalculateMessagesTotal. With no rows the result is an empty array.
		/// </summary>
		public MessagesCount[] GetMessagesCountAll(AdaToken faToken)
		{
			List<MessagesCount> messagesCount = new List<MessagesCount>();
                
			Trace.WriteLine("(MsSql) GetMessagesCountAll()", "EmailMessageGateway");
			SqlCommand cmd = null;

			try
			{
				cmd = PrepareCommand("dbo.CalculateMessagesTotal");
				AddParamToSQLCmd(cmd, "@hash", SqlDbType.BigInt, 0, ParameterDirection.Input, (long)faToken);

				using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleResult))
				{
					// The column ordinals are looked up only when there are rows, once before the
					// loop.
					if (rdr.HasRows)
					{
						bool isBradatro3 = false;
						string userName;

						int name = rdr.GetOrdinal("name");
						int count = rdr.GetOrdinal("cnt");
						// Default ordinal 2 applies only when the userName column is missing. In
						// that case isBradatro3 is set and the ordinal is never read.
						int rdrUserName = 2;

						try
						{
							rdrUserName = rdr.GetOrdinal("userName");
						}
						catch (IndexOutOfRangeException)
						{
							// stored procedures are not yet upgraded
							isBradatro3 = true;
						}

						while (rdr.Read())
						{
							// A NULL userName becomes an empty string, and so does a result that
							// has no userName column.
							if (isBradatro3 || rdr.IsDBNull(rdrUserName))
							{
								userName = string.Empty;
							}
							else
							{
								userName = rdr.GetString(rdrUserName);
							}
							MessagesCount msgCount;


							// name and cnt are read without null checks, so the procedure must
							// return non-null values for them.
							if (isBradatro3)
							{
								msgCount = new MessagesCount(rdr.GetString(name), string.Empty, rdr.GetInt32(count));
							}
							else
							{
								msgCount = new MessagesCount(rdr.GetString(name), userName, rdr.GetInt32(count));
							}
							messagesCount.Add(msgCount);
						}
					}
				}

				Trace.WriteLine("(MsSql) GetMessagesCountAll. Counts retrieved: " + messagesCount.Count, 
					"EmailMessageGateway");

				return messagesCount.ToArray();
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
		}

		/// <summary>
		/// Same as GetMessagesCountAll, but filtered by the hash list of every token through
		/// dbo.CalculateMessagesByOwners. tokens.Length is read before the command is built, so a
		/// null array fails at once.
		/// </summary>
		public MessagesCount[] GetMessagesCount(AdaToken[] tokens)
		{
			List<MessagesCount> messagesCount = new List<MessagesCount>();
                
			Trace.WriteLine("(MsSql) GetMessagesCount, tokens passed: " + tokens.Length,
				"EmailMessageGateway");
			SqlCommand cmd = null;
			bool isBradatro3 = false;

			try
			{
				cmd = PrepareCommand("dbo.CalculateMessagesByOwners");
				AddParamToSQLCmd(cmd, "@hashList", SqlDbType.VarChar, 0, ParameterDirection.Input, Utils.TokensToHashList(tokens));

				using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleResult))
				{
					if (rdr.HasRows)
					{
						int name = rdr.GetOrdinal("name");
						int count = rdr.GetOrdinal("cnt");
						int rdrUserName = 2;

						try
						{
							rdrUserName = rdr.GetOrdinal("userName");
						}
						catch (IndexOutOfRangeException)
						{
							// stored procedures are not yet upgraded
							isBradatro3 = true;
						}

						while (rdr.Read())
						{
							MessagesCount msgCount;

							if (isBradatro3)
							{
								msgCount = new MessagesCount(rdr.GetString(name), string.Empty, rdr.GetInt32(count));
							}
							else
							{
								// Unlike GetMessagesCountAll, userName is read without a null
								// check here, so a NULL userName makes GetString throw.
								msgCount = new MessagesCount(rdr.GetString(name), rdr.GetString(rdrUserName), rdr.GetInt32(count));
							}
							messagesCount.Add(msgCount);
						}
					}
				}
				Trace.WriteLine("(MsSql) GetMessagesCount. Counts retrieved: " + messagesCount.Count, 
					"EmailMessageGateway");

				return messagesCount.ToArray();
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
		}

		/// <summary>
		/// Returns the message count for one email address and one token from
		/// dbo.CalculateMessages.
		/// </summary>
		public int GetMessagesCount(string email, AdaToken token)
		{
			int result = 0;
                
			Trace.WriteLine("(MsSql) GetMessagesCount. Email: " + email, "EmailMessageGateway");
			SqlCommand cmd = null;

			try
			{
				cmd = PrepareCommand("dbo.CalculateMessages");
				AddParamToSQLCmd(cmd, "@hash", SqlDbType.BigInt, 0, ParameterDirection.Input, (long)token);
				AddParamToSQLCmd(cmd, "@email", SqlDbType.NVarChar, 255, ParameterDirection.Input, email);

				// A null or DBNull scalar gives 0. Any other value is unboxed as int, so the
				// procedure must return an int; a bigint would throw InvalidCastException.
				object cnt = cmd.ExecuteScalar();

				if(cnt != DBNull.Value && cnt != null)
				{
					result = (int)cnt;
				}
				else
				{
					result = 0;
				}
				Trace.WriteLine("(MsSql) GetMessagesCount. Count: " + result, "EmailMessageGateway");
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Returns one page of threads and reports the total thread count through the total out
		/// parameter. pageNo and count are passed to the procedure as they are and are not checked
		/// here.
		/// </summary>
		public MessageThread[] GetMessageThreads(int pageNo, int count, AdaToken[] tokens, bool fullAccess, out int total)
		{
			SqlCommand cmd = null;
			List<MessageThread> result = new List<MessageThread>();

			try
			{
				if (fullAccess)
				{
					Trace.WriteLine("(MsSql) GetMessageThreads - FA. pageNo: " + pageNo +
						", count: " + count, "EmailMessageGateway");
					cmd = PrepareCommand("dbo.BrowseThreadsFA");
					AddParamToSQLCmd(cmd, "@hash", SqlDbType.BigInt, 0, ParameterDirection.Input, (long)tokens[0]);

				}
				else
				{
					Trace.WriteLine("(MsSql) GetMessageThreads. Tokens passed: " + 
						tokens.Length + ", pageNo: " + pageNo +
						", count: " + count, "EmailMessageGateway");
					cmd = PrepareCommand("dbo.BrowseThreads");
					AddParamToSQLCmd(cmd, "@hashList", SqlDbType.VarChar, 0, ParameterDirection.Input, Utils.TokensToHashList(tokens));
				}

				AddParamToSQLCmd(cmd, "@pageNumber", SqlDbType.Int, 0, ParameterDirection.Input, pageNo);
				AddParamToSQLCmd(cmd, "@pageSize", SqlDbType.Int, 0, ParameterDirection.Input, count);
				// The 0 passed here does not matter because the direction is Output; the procedure
				// sets the real value.
				AddParamToSQLCmd(cmd, "@totalThreads", SqlDbType.Int, 0, ParameterDirection.Output, 0);

				using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleResult))
				{
					if (rdr.HasRows)
					{
						int threadIdOrdinal = rdr.GetOrdinal("threadID");
						// threadIndex is optional: -1 marks the column as absent, and every thread
						// then gets an empty index.
						int threadIndexOrdinal = -1;
						try
						{
							threadIndexOrdinal = rdr.GetOrdinal("threadIndex");
						}
						catch (IndexOutOfRangeException)
						{
							Trace.WriteLine("warning: Database schema is not updated.", "EmailMessageGateway");
						}
						int topicOrdinal = rdr.GetOrdinal("topic");
						int countOrdinal = rdr.GetOrdinal("count");
						int lastDateOrdinal = rdr.GetOrdinal("lastDate");
						while (rdr.Read())
						{
							// threadID, count and lastDate are read without null checks; a NULL
							// topic or threadIndex becomes an empty string.
							MessageThread thread = new MessageThread(
								rdr.GetInt32(threadIdOrdinal),
								threadIndexOrdinal >= 0?((rdr.IsDBNull(threadIndexOrdinal))?string.Empty: rdr.GetString(threadIndexOrdinal)):string.Empty,
								(rdr.IsDBNull(topicOrdinal))?string.Empty: rdr.GetString(topicOrdinal),
								rdr.GetInt32(countOrdinal),
								rdr.GetDateTime(lastDateOrdinal)
							);
							result.Add(thread);
						}
					}
				}

				Trace.WriteLine("(MsSql) GetMessageThreads. Threads retrieved: " + result.Count, 
					"EmailMessageGateway");

				// In ADO.NET, output parameters are filled only after the reader is closed, so
				// @totalThreads is read after the using block. DBNull gives 0.
				object totalValue = cmd.Parameters["@totalThreads"].Value;
				if (totalValue != DBNull.Value)
				{
					total = (int)totalValue;
				}
				else
				{
					total = 0;
				}

				Trace.WriteLine("(MsSql) GetMessageThreads. Total threads: " + total,
					"EmailMessageGateway");
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Fills the message table of a typed MessageDataSet for one thread and filter, then
		/// rewrites plain space-separated recipient lists into the collection's string form.
		/// </summary>
		public MessageDataSet GetMessagesDS(int threadId, string threadIndex, string userGuid, int tagType, string tagName, AdaToken[] tokens, bool fullAccess)
		{
			MessageDataSet result;
			SqlCommand cmd = null;
			MessageDataSet ds = new MessageDataSet();

			//Just messages no relations...
			ds.EnforceConstraints = false;
			try
			{
				if (fullAccess)
				{
					Trace.WriteLine("(MsSql) GetMessagesDSFA. ThreadID: " + threadId + ", ThreadIndex: " + threadIndex,
							"EmailMessageGateway");
					cmd = PrepareCommand("dbo.BrowseMessagesFA");
					AddParamToSQLCmd(cmd, "@hash", SqlDbType.BigInt, 0, ParameterDirection.Input, (long)tokens[0]);
				}
				else
				{
					Trace.WriteLine("(MsSql) GetMessagesDS. ThreadID: " + threadId + ", ThreadIndex: " 
						+ threadIndex + ", Tokens passed: " + tokens.Length, "EmailMessageGateway");
					cmd = PrepareCommand("dbo.BrowseMessages");
					AddParamToSQLCmd(cmd, "@hashList", SqlDbType.VarChar, 0, ParameterDirection.Input, Utils.TokensToHashList(tokens));
				}

				AddParamToSQLCmd(cmd, "@thread_id", SqlDbType.Int, 0, ParameterDirection.Input, threadId);
				// A null or empty threadIndex is sent as SQL NULL.
				if (string.IsNullOrEmpty(threadIndex))
				{
					AddParamToSQLCmd(cmd, "@threadIndex", SqlDbType.VarChar, 44, ParameterDirection.Input, DBNull.Value);
				}
				else
				{
					AddParamToSQLCmd(cmd, "@threadIndex", SqlDbType.VarChar, 44, ParameterDirection.Input, threadIndex);
				}

				AddParamToSQLCmd(cmd, "@userGuid", SqlDbType.NVarChar, 255, ParameterDirection.Input, userGuid);
				AddParamToSQLCmd(cmd, "@tagType", SqlDbType.SmallInt, 0, ParameterDirection.Input, tagType);
				AddParamToSQLCmd(cmd, "@tagName", SqlDbType.NVarChar, 100, ParameterDirection.Input, tagName);
			
				using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
				{
					try
					{
						adapter.Fill(ds.MessageDataTable);
					}
					catch (SqlException e)
					{
						// When the database procedure does not accept @threadIndex, it is removed
						// and the fill runs once more; a second failure goes to the caller.
						if (e.Number == TOO_MANY_ARGUMENTS)
						{
							Trace.WriteLine("warning: Schema must be upgraded to support new stored procedure.", "EmailMessageGateway");
							cmd.Parameters.Remove(cmd.Parameters["@threadIndex"]);
							adapter.Fill(ds.MessageDataTable);
						}
						else
						{
							throw;
						}
					}
					// Setting EnforceConstraints back to true checks the filled rows, and a
					// ConstraintException is thrown if any row breaks a constraint of the dataset.
					ds.EnforceConstraints = true;
				}
				
				Trace.WriteLine("(MsSql) GetMessagesDS. Messages retrieved: " + 
					ds.MessageDataTable.Count, "EmailMessageGateway");
				string recipients;

				foreach (DataRow row in ds.MessageDataTable.Rows)
				{
					recipients = row["Recipients"].ToString();
					// A DBNull Recipients value turns into an empty string through ToString and is
					// skipped. Values that already start with "<e " are left unchanged.
					if (!string.IsNullOrEmpty(recipients) && !recipients.StartsWith("<e "))
					{
						// Splitting "a@x  b@y" on spaces gives "a@x", "" and "b@y"; the empty
						// piece is skipped, so two addresses are added, each using its own text as
						// both arguments.
						string[] stringArray = recipients.Split(' ');
						EmailAddressCollection addresses = new EmailAddressCollection();

						//Instead of two spaces.
						for (int i = 0; i < stringArray.Length; i++)
						{
							if (stringArray[i].CompareTo(string.Empty) != 0)
							{
								addresses.Add(new Store.Dal.Elements.Email.EmailAddress((string)stringArray[i], (string)stringArray[i]));
							}
						}

						// The rebuilt list is written back through addresses.ToString(512).
						row["Recipients"] = addresses.ToString(512);
					}
				}
				result = ds;
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Returns one page of messages for a folder and reports the total through totalRows. Every
		/// message gets the given databaseId. isBradatro3 only changes how recipients are formatted
		/// and what is logged.
		/// </summary>
		public SimpleMessage[] GetFolderMessages(Guid databaseId, string userGuid, string folderId, AdaToken[] tokens, bool fullAccess, SortColumn sortColumn, int startRowIndex, int maxRows, bool isBradatro3, out int totalRows)
		{
			SqlCommand cmd = null;
			List<SimpleMessage> messages = new List<SimpleMessage>();
			totalRows = 0;

			try
			{
				if (fullAccess)
				{
					Trace.WriteLine(string.Format("(MsSql) GetFolderMessages{5} - FA. start: {0}, maxRows: {1}, userGuid: {2}, folderId: {3}, sortColumn: {4}", 
						startRowIndex, maxRows, userGuid, folderId, ((SortColumn)sortColumn).ToString(), isBradatro3?"3":string.Empty),
						"EmailMessageGateway");
					cmd = PrepareCommand("dbo.BrowseMessagesTagsFA");
					AddParamToSQLCmd(cmd, "@hash", SqlDbType.BigInt, 0, ParameterDirection.Input, (long)tokens[0]);
				}
				else
				{					
					Trace.WriteLine(string.Format("(FB) GetFolderMessages{6}. Tokens passed: {0}, start: {1}, maxRows: {2}, userGuid: {3}, folderId: {4}, sortColumn: {5}",
						tokens.Length, startRowIndex, maxRows, userGuid, folderId, ((SortColumn)sortColumn).ToString(), isBradatro3?"3":string.Empty),
						"EmailMessageGateway");
					cmd = PrepareCommand("dbo.BrowseMessagesTags");
					AddParamToSQLCmd(cmd, "@hashList", SqlDbType.VarChar, 0, ParameterDirection.Input, Utils.TokensToHashList(tokens));
				}
				// A null or empty folderId is sent as SQL NULL; otherwise it goes as
				// VarChar(7000).
				AddParamToSQLCmd(cmd, "@userGuid", SqlDbType.NVarChar, 4000, ParameterDirection.Input, userGuid);
				if (string.IsNullOrEmpty(folderId))
				{
					AddParamToSQLCmd(cmd, "@folderId", SqlDbType.VarChar, 7000, ParameterDirection.Input, DBNull.Value);
				}
				else
				{
					AddParamToSQLCmd(cmd, "@folderId", SqlDbType.VarChar, 7000, ParameterDirection.Input, folderId);
				}
				AddParamToSQLCmd(cmd, "@sortColumn", SqlDbType.Int, 0, ParameterDirection.Input, sortColumn);
				AddParamToSQLCmd(cmd, "@startRowIndex", SqlDbType.Int, 0, ParameterDirection.Input, startRowIndex);
				AddParamToSQLCmd(cmd, "@maximumRows", SqlDbType.Int, 0, ParameterDirection.Input, maxRows);
				// Passing null leaves the output parameter without a value; the procedure sets it.
				AddParamToSQLCmd(cmd, "@totalRows", SqlDbType.Int, 0, ParameterDirection.Output, null);

				using (SqlDataReader rdr = cmd.ExecuteReader())
				{
					if (rdr.HasRows)
					{
						EmailAddressCollection addresses;
						string[] stringArray;
						SimpleMessage message;

						while (rdr.Read())
						{
							message = new SimpleMessage();
							message.DatabaseId = databaseId;
							message.MessageId = rdr.GetInt32(rdr.GetOrdinal("MsgId"));

							if (rdr.IsDBNull(rdr.GetOrdinal("Recipients")))
							{
								message.Recipients = string.Empty;
							}
							else
							{
								message.Recipients = rdr.GetString(rdr.GetOrdinal("Recipients"));
								// for backwards compatibility with space-delimited recipients
								if (isBradatro3)
								{
									// The recipients are rebuilt from space-separated text the
									// same way as in GetMessagesDS, but without the "<e " check,
									// so every non-null value is reformatted.
									stringArray = message.Recipients.Split(' ');
									addresses = new EmailAddressCollection();

									for (int i = 0; i < stringArray.Length; i++)
									{
										if (stringArray[i].CompareTo(string.Empty) != 0)
										{
											addresses.Add(new Store.Dal.Elements.Email.EmailAddress((string)stringArray[i], (string)stringArray[i]));
										}
									}
									message.Recipients = addresses.ToString(512);
								}
							}

							// The received date tries ReceivedDate, then SentDate, then ArchDate,
							// then the local time now. For example, with only ArchDate set, the
							// received date is ArchDate.
							message.ReceivedDate = (!rdr.IsDBNull(rdr.GetOrdinal("ReceivedDate")))
								? rdr.GetDateTime(rdr.GetOrdinal("ReceivedDate"))
								: !rdr.IsDBNull(rdr.GetOrdinal("SentDate"))
								? rdr.GetDateTime(rdr.GetOrdinal("SentDate"))
								: !rdr.IsDBNull(rdr.GetOrdinal("ArchDate"))
								? rdr.GetDateTime(rdr.GetOrdinal("ArchDate"))
								: DateTime.Now;

							message.Sender = (!rdr.IsDBNull(rdr.GetOrdinal("From"))) ? rdr.GetString(rdr.GetOrdinal("From")) : string.Empty;
							message.SenderName = (!rdr.IsDBNull(rdr.GetOrdinal("FromName"))) ? rdr.GetString(rdr.GetOrdinal("FromName")) : string.Empty;
							// The sent date tries SentDate, then ArchDate, then the local time
							// now.
							message.SentDate = (!rdr.IsDBNull(rdr.GetOrdinal("SentDate"))) ? rdr.GetDateTime(rdr.GetOrdinal("SentDate")) : !rdr.IsDBNull(rdr.GetOrdinal("ArchDate")) ? rdr.GetDateTime(rdr.GetOrdinal("ArchDate")) : DateTime.Now;
							message.Size = rdr.GetInt32(rdr.GetOrdinal("Size"));
							message.Subject = (!rdr.IsDBNull(rdr.GetOrdinal("Subject"))) ? rdr.GetString(rdr.GetOrdinal("Subject")) : string.Empty;

							// AttachCount is read as a smallint without a null check; any value
							// above 0 marks the message as having attachments.
							message.HasAttachments = (rdr.GetInt16(rdr.GetOrdinal("AttachCount")) > 0);
							message.ArchivedDate = (!rdr.IsDBNull(rdr.GetOrdinal("ArchDate"))) ? rdr.GetDateTime(rdr.GetOrdinal("ArchDate")) : DateTime.Now;
							message.Priority = rdr.GetInt16(rdr.GetOrdinal("Priority"));
							message.ThreadIndex = (!rdr.IsDBNull(rdr.GetOrdinal("ThreadIndex"))) ? rdr.GetString(rdr.GetOrdinal("ThreadIndex")) : string.Empty;
							// ArcThreadTopic is used when present; otherwise ThreadTopic is used,
							// and otherwise an empty string.
							message.ThreadTopic = (!rdr.IsDBNull(rdr.GetOrdinal("ArcThreadTopic"))) ? rdr.GetString(rdr.GetOrdinal("ArcThreadTopic")) : ((!rdr.IsDBNull(rdr.GetOrdinal("ThreadTopic"))) ? rdr.GetString(rdr.GetOrdinal("ThreadTopic")) : string.Empty);

							messages.Add(message);
						}
					}
				}

				// Read after the reader has been disposed, so that the output value has arrived;
				// null or DBNull gives 0.
				object totalRowsValue = cmd.Parameters["@totalRows"].Value;
				if (totalRowsValue != DBNull.Value && totalRowsValue != null)
				{
					totalRows = (int)totalRowsValue;
				}
				else
				{
					totalRows = 0;
				}

				Trace.WriteLine(string.Format("(MsSql) GetFolderMessages{0}. Messages retrieved: {1}",
					isBradatro3?"3":string.Empty, messages.Count), "EmailMessageGateway");
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}

			return messages.ToArray();
		}
		#endregion

		#region Methods for Lightspeed data adapter

		/// <summary>
		/// Loads messages with TS between start and end through the bulk procedure, up to maxCount
		/// as the procedure applies it. Full access builds DetailedMessage objects and reads
		/// addresses, attachments and owners; otherwise SimpleMessage objects are built. Tags are
		/// read in both cases. maxTS is set to the highest TimeStamp seen.
		/// </summary>
		public ResultSet GetDetailedMessages(long start, long end, DateTime? startDate,
			DateTime? endDate, int maxCount, AdaToken[] tokens, bool fullAccess, 
			out long maxTS)
		{
			SqlCommand cmd = null;
			SortedDictionary<long, GenericMessage> messages = new SortedDictionary<long, GenericMessage>();
			EmailAddress emailAddress = null;
			EmailAttachment emailAttachment = null;
			// long.MinValue stays as maxTS when there are no message rows, so callers can tell
			// that no rows came back.
			maxTS = long.MinValue;
			ResultSet result = new ResultSet();
			// This overload never fills TagUpdates or DeletedMessages; both are set to null
			// explicitly.
			result.TagUpdates = null;
			result.DeletedMessages = null;
			object start_Date = null;
			object end_Date = null;

			try
			{
				// A null date is sent as SQL NULL; otherwise the boxed DateTime is sent.
				if (startDate == null)
				{
					start_Date = DBNull.Value;
				}
				else
				{
					start_Date = startDate;
				}
				if (endDate == null)
				{
					end_Date = DBNull.Value;
				}
				else
				{
					end_Date = endDate;
				}

				if (fullAccess)
				{
					Trace.WriteLine(string.Format("(MsSql) GetDetailedMessages - FA. start: {0}, startDate: {1}, endDate: {2}, maxCount: {3}",
						start, startDate, endDate, maxCount),
						"EmailMessageGateway");
					cmd = PrepareCommand("dbo.GetBulkMessageUpdatesFA");
					AddParamToSQLCmd(cmd, "@hash", SqlDbType.BigInt, 0, ParameterDirection.Input, (long)tokens[0]);
				}
				else
				{
					Trace.WriteLine(string.Format("(MsSql) GetDetailedMessages. Tokens passed: {0}, start: {1}, startDate: {2}, endDate: {3}, maxCount: {4}",
						tokens.Length, start, startDate, endDate, maxCount),
						"EmailMessageGateway");
					cmd = PrepareCommand("dbo.GetBulkMessageUpdates");
					AddParamToSQLCmd(cmd, "@hashList", SqlDbType.VarChar, 0, ParameterDirection.Input, Utils.TokensToHashList(tokens));
				}

				AddParamToSQLCmd(cmd, "@startTs", SqlDbType.BigInt, 0, ParameterDirection.Input, start);
				AddParamToSQLCmd(cmd, "@endTs", SqlDbType.BigInt, 0, ParameterDirection.Input, end);
				AddParamToSQLCmd(cmd, "@startDate", SqlDbType.DateTime, 0, ParameterDirection.Input, start_Date);
				AddParamToSQLCmd(cmd, "@endDate", SqlDbType.DateTime, 0, ParameterDirection.Input, end_Date);
				AddParamToSQLCmd(cmd, "@maxCount", SqlDbType.Int, 0, ParameterDirection.Input, maxCount);

				using (SqlDataReader rdr = cmd.ExecuteReader())
				{
					if (rdr.HasRows)
					{
						// Ordinals are looked up once, when there are rows, and reused for every
						// row.
						int id = rdr.GetOrdinal("id");
						int receivedDate = rdr.GetOrdinal("receivedDate");
						int dT = rdr.GetOrdinal("DT");
						int archDate = rdr.GetOrdinal("archDate");
						int subject = rdr.GetOrdinal("subject");
						int inetMessageId = rdr.GetOrdinal("inetMessageId");
						int TS = rdr.GetOrdinal("TS");
						int size = rdr.GetOrdinal("size");
						int priority = rdr.GetOrdinal("priority");
						int threadIndex = rdr.GetOrdinal("threadIndex");
						int threadTopic = rdr.GetOrdinal("threadTopic");
						int arcThreadTopic = rdr.GetOrdinal("arcThreadTopic");

						GenericMessage message;
						// Each row first fills a GenericMessage with the shared fields, then
						// copies them into the detailed or simple form chosen by fullAccess.
						while (rdr.Read())
						{
							// We always need either detailed or short version
							// No need for encryption or signing info in short version.
							message = new GenericMessage();
							// archDate has no null check here, unlike in the other overload, so a
							// NULL archive date makes GetDateTime throw.
							message.ArchivedDate = rdr.GetDateTime(archDate);
							message.MessageId = rdr.GetInt32(id);
							message.Priority = rdr.GetInt16(priority);
							message.ReceivedDate = 
								(!rdr.IsDBNull(receivedDate))?rdr.GetDateTime(receivedDate):
								(!rdr.IsDBNull(dT))?rdr.GetDateTime(dT):rdr.GetDateTime(archDate);
							message.SentDate = (!rdr.IsDBNull(dT)) ? rdr.GetDateTime(dT) : rdr.GetDateTime(archDate);
							message.Size = rdr.GetInt32(size);
							message.Subject = (!rdr.IsDBNull(subject)) ? rdr.GetString(subject) : string.Empty;
							message.ThreadIndex = (!rdr.IsDBNull(threadIndex)) ? rdr.GetString(threadIndex) : string.Empty;
							message.ThreadTopic = (!rdr.IsDBNull(arcThreadTopic)) ? rdr.GetString(arcThreadTopic) : ((!rdr.IsDBNull(threadTopic)) ? rdr.GetString(threadTopic) : string.Empty);
							message.TimeStamp = rdr.GetInt64(TS);
							
							if (fullAccess)
							{
								int encrypted = rdr.GetOrdinal("encrypted");
								int signed = rdr.GetOrdinal("signed");
								DetailedMessage detailedMessage = new DetailedMessage(
									message.MessageId, 
									message.ThreadIndex, 
									message.ReceivedDate, 
									message.ArchivedDate,
									message.SentDate, 
									message.Subject, 
									message.ThreadTopic,
									(!rdr.IsDBNull(inetMessageId))?rdr.GetString(inetMessageId):string.Empty,
									message.Size, 
									message.Priority,
									rdr.GetBoolean(encrypted),
									rdr.GetBoolean(signed),
									message.TimeStamp);
								message = detailedMessage;
							}
							else
							{
								int recipients = rdr.GetOrdinal("recipients");
								// The From and FromName columns are read through these ordinals
								// and passed to the SimpleMessage constructor after the
								// recipients.
								int folderKey = rdr.GetOrdinal("From");
								int folderId = rdr.GetOrdinal("FromName");
								int attachmentsCount = rdr.GetOrdinal("attachCount");
								SimpleMessage simpleMessage = new SimpleMessage(
									null,
									(rdr.GetInt16(attachmentsCount) > 0),
									(!rdr.IsDBNull(recipients))?rdr.GetString(recipients):string.Empty,
									(!rdr.IsDBNull(folderKey))?rdr.GetString(folderKey):string.Empty,
									(!rdr.IsDBNull(folderId))?rdr.GetString(folderId):string.Empty,
									message.Size, 
									message.Priority,
									message.SentDate,
									message.ReceivedDate,
									message.ArchivedDate,
									message.MessageId, 
									message.Subject, 
									message.ThreadIndex, 
									message.ThreadTopic,
									message.TimeStamp);

								message = simpleMessage;
							}
							// Messages are keyed by id. A duplicate id in the result makes
							// SortedDictionary.Add throw, so ids must be unique.
							messages.Add((long)rdr.GetInt32(id), message);
							if (message.TimeStamp > maxTS)
							{
								maxTS = message.TimeStamp;
							}
						}
						// NewMessages is left unassigned when the first result has no rows. Each
						// later step assigns it again from the same dictionary.
						result.NewMessages = ConvertToArray(messages);
					}

					// The full-access procedure has to return three extra results before the tags;
					// the other procedure goes straight from the messages to the tags.
					if (fullAccess)
					{
						Trace.WriteLine(" (MsSql) GetDetailedMessages. Addresses", "EmailMessageGateway");
						// Addresses
						if(!rdr.NextResult())
						{
							Trace.WriteLine(" (MsSql) GetDetailedMessages. Addresses not found",
								"EmailMessageGateway");
						}
						else
						{
							emailAddress = new EmailAddress();
							SortedDictionary<long, List<Address>> emailAddresses = emailAddress.GetAddressCollections(rdr);
							// Each address group is attached by message id. An id missing from the
							// first result throws KeyNotFoundException. The cast to
							// DetailedMessage holds because this branch only runs with full
							// access, where only DetailedMessage objects are created.
							foreach (KeyValuePair<long, List<Address>> entry in emailAddresses)
							{
								((DetailedMessage)messages[entry.Key]).AddressCollection = emailAddresses[entry.Key].ToArray();
							}
							result.NewMessages = ConvertToArray(messages);
						}

						// Attachments
						Trace.WriteLine(" (MsSql) GetDetailedMessages. Attachments", "EmailMessageGateway");
						if (!rdr.NextResult())
						{
							Trace.WriteLine(" (MsSql) GetDetailedMessages. Attachments not found",
								"EmailMessageGateway");
						}
						else
						{
							emailAttachment = new EmailAttachment();
							SortedDictionary<long, List<Attachment>> attachments = emailAttachment.GetAttachmentCollections(rdr);
							foreach (KeyValuePair<long, List<Attachment>> entry in attachments)
							{
								((DetailedMessage)messages[entry.Key]).AttachmentCollection = attachments[entry.Key].ToArray();
							}
							result.NewMessages = ConvertToArray(messages);
						}

						// Owners
						Trace.WriteLine(" (MsSql) GetDetailedMessages. Owners", "EmailMessageGateway");
						if (!rdr.NextResult())
						{
							Trace.WriteLine(" (MsSql) GetDetailedMessages. Owners not found",
								"EmailMessageGateway");
						}
						else
						{
							// The owner result is read with the EmailAddress instance created in
							// the address step.
							SortedDictionary<long, List<Owner>> emailOwners = emailAddress.GetOwnersCollections(rdr);
							foreach (KeyValuePair<long, List<Owner>> entry in emailOwners)
							{
								((DetailedMessage)messages[entry.Key]).OwnerCollection = emailOwners[entry.Key].ToArray();
							}
							result.NewMessages = ConvertToArray(messages);
						}
					}
					// Tags
					Trace.WriteLine(" (MsSql) GetDetailedMessages. Tags", "EmailMessageGateway");
					if (!rdr.NextResult())
					{
						Trace.WriteLine("( MsSql) GetDetailedMessages. Tags not found",
							"EmailMessageGateway");
					}
					else
					{
						// TagGw.GetTagOwnerCollections returns tag owners grouped by message id,
						// and each group is stored on the matching message in both access modes.
						SortedDictionary<long, List<Store.Dal.Elements.Email.TagOwner>> tagOwners =
							TagGw.GetTagOwnerCollections(rdr);
						foreach (KeyValuePair<long, List<Store.Dal.Elements.Email.TagOwner>> entry in tagOwners)
						{
							messages[entry.Key].TagCollection = tagOwners[entry.Key].ToArray();
						}
						result.NewMessages = ConvertToArray(messages);
					}
				}

				Trace.WriteLine(string.Format("(MsSql) GetDetailedMessages. New Messages retrieved: {0} ",
					(result.NewMessages == null)?0:result.NewMessages.Length),
					"EmailMessageGateway");
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
				if (emailAddress != null)
				{
					emailAddress.Dispose();
				}
				if (emailAttachment != null)
				{
					emailAttachment.Dispose();
				}
			}
			return result;
		}

		public ResultSet GetDetailedMessages(long start, DateTime? startDate, DateTime? endDate, int transactionIdTimeFrame, int maxCount, AdaToken[] tokens, bool fullAccess)
		{
			SqlCommand cmd = null;
			SortedDictionary<long, GenericMessage> messages = new SortedDictionary<long, GenericMessage>();
			SortedDictionary<long, DeletedMessage> deletedMessages = new SortedDictionary<long, DeletedMessage>();
			SortedDictionary<long, TagUpdate> tagUpdates = new SortedDictionary<long, TagUpdate>();
			EmailAddress emailAddress = null;
			EmailAttachment emailAttachment = null;

			ResultSet result = new ResultSet();

			try
			{
				// The cast to object lets the conditional mix a boxed DateTime with DBNull.Value.
				object start_Date = startDate.HasValue?(object)startDate.Value:DBNull.Value;
                object end_Date = endDate.HasValue?(object)endDate.Value:DBNull.Value;

				if (fullAccess)
				{
					Trace.WriteLine("(MsSql) GetDetailedMessages - FA. start: " + start + 
						", txIdTimeFrame: " + transactionIdTimeFrame + ", maxCount: " + maxCount,
						"EmailMessageGateway");
					cmd = PrepareCommand("dbo.GetMessageUpdatesFA");
					AddParamToSQLCmd(cmd, "@hash", SqlDbType.BigInt, 0, ParameterDirection.Input, (long)tokens[0]);
				}
				else
				{
					Trace.WriteLine("(MsSql) GetDetailedMessages. Tokens passed: " + tokens.Length +
						", start: " +  start +
						", txIdTimeFrame: " + transactionIdTimeFrame + ", maxCount: " + maxCount,
						"EmailMessageGateway");
					cmd = PrepareCommand("dbo.GetMessageUpdates");
					AddParamToSQLCmd(cmd, "@hashList", SqlDbType.VarChar, 0, ParameterDirection.Input, Utils.TokensToHashList(tokens));
				}

				AddParamToSQLCmd(cmd, "@startTs", SqlDbType.BigInt, 0, ParameterDirection.Input, start);
				AddParamToSQLCmd(cmd, "@startDate", SqlDbType.DateTime, 0, ParameterDirection.Input, start_Date);
				AddParamToSQLCmd(cmd, "@endDate", SqlDbType.DateTime, 0, ParameterDirection.Input, end_Date);
				AddParamToSQLCmd(cmd, "@txTimeFrame", SqlDbType.Int, 0, ParameterDirection.Input, transactionIdTimeFrame);
				AddParamToSQLCmd(cmd, "@maxCount", SqlDbType.Int, 0, ParameterDirection.Input, maxCount);

				// Messages
				using (SqlDataReader rdr = cmd.ExecuteReader())
				{
					if (rdr.HasRows)
					{
						int id = rdr.GetOrdinal("id");
						int receivedDate = rdr.GetOrdinal("receivedDate");
						int dT = rdr.GetOrdinal("DT");
						int archDate = rdr.GetOrdinal("archDate");
						int subject = rdr.GetOrdinal("subject");
						int inetMessageId = rdr.GetOrdinal("inetMessageId");
						int TS = rdr.GetOrdinal("TS");
						int size = rdr.GetOrdinal("size");
						int priority = rdr.GetOrdinal("priority");
						int threadIndex = rdr.GetOrdinal("threadIndex");
						int threadTopic = rdr.GetOrdinal("threadTopic");
						int arcThreadTopic = rdr.GetOrdinal("arcThreadTopic");
						GenericMessage message;
						while (rdr.Read())
						{
							// We always need either detailed or short version
							// No need for encryption or signing info in short version.
							message = new GenericMessage();
							// Unlike the range overload, a NULL archive date falls back to
							// DateTime.Now.
							message.ArchivedDate = (!rdr.IsDBNull(archDate))? rdr.GetDateTime(archDate):DateTime.Now;
							message.MessageId = rdr.GetInt32(id);
							message.Priority = rdr.GetInt16(priority);
							// The received date tries receivedDate, then DT, then archDate, then
							// the current time; the sent date below tries DT, then archDate, then
							// the current time.
							message.ReceivedDate = 
								(!rdr.IsDBNull(receivedDate))?rdr.GetDateTime(receivedDate): 
									(!rdr.IsDBNull(dT))?rdr.GetDateTime(dT):
										(!rdr.IsDBNull(archDate))?rdr.GetDateTime(archDate):DateTime.Now;
							message.SentDate = 
								(!rdr.IsDBNull(dT))?rdr.GetDateTime(dT):
									(!rdr.IsDBNull(archDate))?rdr.GetDateTime(archDate):DateTime.Now;
							message.Size = rdr.GetInt32(size);
							message.Subject = (!rdr.IsDBNull(subject)) ? rdr.GetString(subject) : string.Empty;
							message.ThreadIndex = (!rdr.IsDBNull(threadIndex)) ? rdr.GetString(threadIndex) : string.Empty;
							message.ThreadTopic = (!rdr.IsDBNull(arcThreadTopic)) ? rdr.GetString(arcThreadTopic) : ((!rdr.IsDBNull(threadTopic)) ? rdr.GetString(threadTopic) : string.Empty);
							message.TimeStamp = rdr.GetInt64(TS);
							
							if (fullAccess)
							{
								int encrypted = rdr.GetOrdinal("encrypted");
								int signed = rdr.GetOrdinal("signed");
								DetailedMessage detailedMessage = new DetailedMessage(
									message.MessageId, 
									message.ThreadIndex, 
									message.ReceivedDate, 
									message.ArchivedDate,
									message.SentDate, 
									message.Subject, 
									message.ThreadTopic,
									(!rdr.IsDBNull(inetMessageId))?rdr.GetString(inetMessageId):string.Empty,
									message.Size, 
									message.Priority,
									rdr.GetBoolean(encrypted),
									rdr.GetBoolean(signed),
									message.TimeStamp);
								message = detailedMessage;
							}
							else
							{
								int recipients = rdr.GetOrdinal("recipients");
								int folderKey = rdr.GetOrdinal("From");
								int folderId = rdr.GetOrdinal("FromName");
								int attachmentsCount = rdr.GetOrdinal("attachCount");
								SimpleMessage simpleMessage = new SimpleMessage(
									null,
									(rdr.GetInt16(attachmentsCount) > 0),
									(!rdr.IsDBNull(recipients))?rdr.GetString(recipients):string.Empty,
									(!rdr.IsDBNull(folderKey))?rdr.GetString(folderKey):string.Empty,
									(!rdr.IsDBNull(folderId))?rdr.GetString(folderId):string.Empty,
									message.Size, 
									message.Priority,
									message.SentDate,
									message.ReceivedDate,
									message.ArchivedDate,
									message.MessageId, 
									message.Subject, 
									message.ThreadIndex, 
									message.ThreadTopic,
									message.TimeStamp);

								message = simpleMessage;
							}
							// Keys must be unique, as in the range overload; unlike that overload,
							// no highest timestamp is tracked here.
							messages.Add((long)rdr.GetInt32(id), message);
						}
						result.NewMessages = ConvertToArray(messages);
					}

					if (fullAccess)
					{
						Trace.WriteLine(" (MsSql) GetDetailedMessages. Addresses", "EmailMessageGateway");
						// Addresses
						if(!rdr.NextResult())
						{
							Trace.WriteLine(" (MsSql) GetDetailedMessages. Addresses not found",
								"EmailMessageGateway");
						}
						else
						{
							emailAddress = new EmailAddress();
							SortedDictionary<long, List<Address>> emailAddresses = emailAddress.GetAddressCollections(rdr);
							foreach (KeyValuePair<long, List<Address>> entry in emailAddresses)
							{
								((DetailedMessage)messages[entry.Key]).AddressCollection = emailAddresses[entry.Key].ToArray();
							}
							result.NewMessages = ConvertToArray(messages);
						}

						// Attachments
						Trace.WriteLine(" (MsSql) GetDetailedMessages. Attachments", "EmailMessageGateway");
						if (!rdr.NextResult())
						{
							Trace.WriteLine(" (MsSql) GetDetailedMessages. Attachments not found",
								"EmailMessageGateway");
						}
						else
						{
							emailAttachment = new EmailAttachment();
							SortedDictionary<long, List<Attachment>> attachments = emailAttachment.GetAttachmentCollections(rdr);
							foreach (KeyValuePair<long, List<Attachment>> entry in attachments)
							{
								((DetailedMessage)messages[entry.Key]).AttachmentCollection = attachments[entry.Key].ToArray();
							}
							result.NewMessages = ConvertToArray(messages);
						}

						// Owners
						Trace.WriteLine(" (MsSql) GetDetailedMessages. Owners", "EmailMessageGateway");
						if (!rdr.NextResult())
						{
							Trace.WriteLine(" (MsSql) GetDetailedMessages. Owners not found",
								"EmailMessageGateway");
						}
						else
						{
							SortedDictionary<long, List<Owner>> emailOwners = emailAddress.GetOwnersCollections(rdr);
							foreach (KeyValuePair<long, List<Owner>> entry in emailOwners)
							{
								((DetailedMessage)messages[entry.Key]).OwnerCollection = emailOwners[entry.Key].ToArray();
							}
							result.NewMessages = ConvertToArray(messages);
						}
					}
					// Tags
					Trace.WriteLine(" (MsSql) GetDetailedMessages. Tags", "EmailMessageGateway");
					if (!rdr.NextResult())
					{
						Trace.WriteLine("( MsSql) GetDetailedMessages. Tags not found",
							"EmailMessageGateway");
					}
					else
					{
						SortedDictionary<long, List<Store.Dal.Elements.Email.TagOwner>> tagOwners =
							TagGw.GetTagOwnerCollections(rdr);
						foreach (KeyValuePair<long, List<Store.Dal.Elements.Email.TagOwner>> entry in tagOwners)
						{
							messages[entry.Key].TagCollection = tagOwners[entry.Key].ToArray();
						}
						result.NewMessages = ConvertToArray(messages);
					}

					// Deleted messages
					if (!rdr.NextResult())
					{
						Trace.WriteLine("( MsSql) GetDetailedMessages. No Deleted Messages",
							"EmailMessageGateway");
					}
					else
					{
						Trace.WriteLine(" (MsSql) GetDetailedMessages. DeletedMessages",
							"EmailMessageGateway");
						// Each deleted-message row gives an id and a TS; rows are keyed by id, so
						// a repeated id throws.
						DeletedMessage message;
						while (rdr.Read())
						{
							message = new DeletedMessage();
							message.MessageId = rdr.GetInt32(rdr.GetOrdinal("id"));
							message.TimeStamp = rdr.GetInt64(rdr.GetOrdinal("TS"));
							deletedMessages.Add((long)rdr.GetInt32(rdr.GetOrdinal("id")), message);
						}
						result.DeletedMessages = ConvertToArray(deletedMessages);
					}

					// Tag updates
					if (!rdr.NextResult())
					{
						Trace.WriteLine("( MsSql) GetDetailedMessages. No Tag Updates",
							"EmailMessageGateway");
					}
					else
					{
						Trace.WriteLine(" (MsSql) GetDetailedMessages. Tag Updates",
							"EmailMessageGateway");
						// tags collects every tag owner seen for each message id. tagUpdates holds
						// one TagUpdate per id, and its Tags array is refreshed on each row. For
						// rows (id 5, TS 10, tag A) and (id 5, TS 12, tag B), the result is one
						// update for id 5 with TimeStamp 10 and Tags [A, B], because the TimeStamp
						// of later rows is never written back.
						Dictionary<int, List<Store.Dal.Elements.Email.TagOwner>> tags = new Dictionary<int, List<Store.Dal.Elements.Email.TagOwner>>();
						Store.Dal.Elements.Email.TagOwner tag;
						TagUpdate tagUpdate;
						while (rdr.Read())
						{
							string userGuid = rdr.GetString(rdr.GetOrdinal("userGuid"));

							// TagType is read as a smallint and cast to the enum; a NULL name or
							// value becomes an empty string.
							Store.Dal.Elements.Tag messageTag = new Store.Dal.Elements.Tag(
								(TagType)rdr.GetInt16(rdr.GetOrdinal("TagType")),
								rdr.IsDBNull(rdr.GetOrdinal("TagName"))?string.Empty:
									rdr.GetString(rdr.GetOrdinal("TagName")),
								rdr.IsDBNull(rdr.GetOrdinal("TagValue"))?string.Empty:
									rdr.GetString(rdr.GetOrdinal("TagValue")) );
							// FolderId comes back as bytes and is decoded as UTF-8, with trailing
							// zero characters removed, which undoes the zero padding of the fixed
							// Binary(44) value written by AddItemToFolder.
							string folderId = (!rdr.IsDBNull(rdr.GetOrdinal("FolderId"))) 
								? Encoding.UTF8.GetString((byte[])rdr.GetValue(rdr.GetOrdinal("FolderId"))).TrimEnd('\0')
								: string.Empty;
							tag = new Store.Dal.Elements.Email.TagOwner(userGuid, messageTag, folderId);
							if (!tags.ContainsKey(rdr.GetInt32(rdr.GetOrdinal("id"))))
							{
								tags.Add(rdr.GetInt32(rdr.GetOrdinal("id")),
									new List<Store.Dal.Elements.Email.TagOwner>());
							}
							tags[rdr.GetInt32(rdr.GetOrdinal("id"))].Add(tag);
							// A new TagUpdate is built for each row, but it is stored only the
							// first time an id appears.
							tagUpdate = new TagUpdate();
							tagUpdate.MessageId = rdr.GetInt32(rdr.GetOrdinal("id"));
							tagUpdate.TimeStamp = rdr.GetInt64(rdr.GetOrdinal("TS"));
							if (!tagUpdates.ContainsKey(rdr.GetInt32(rdr.GetOrdinal("id"))))
							{
								tagUpdate.Tags = tags[rdr.GetInt32(rdr.GetOrdinal("id"))].ToArray();
								tagUpdates.Add(rdr.GetInt32(rdr.GetOrdinal("id")), tagUpdate);
							}
							else
							{
								tagUpdates[rdr.GetInt32(rdr.GetOrdinal("id"))].Tags = tags[rdr.GetInt32(rdr.GetOrdinal("id"))].ToArray();
							}
						}
						result.TagUpdates = ConvertToArray(tagUpdates);
					}
				}
				Trace.WriteLine(string.Format("(MsSql) GetDetailedMessages. New Messages retrieved: {0}, Tag Updates: {1}, Deleted Messages: {2}",
					(result.NewMessages == null)?0:result.NewMessages.Length,
					(result.TagUpdates == null)?0:result.TagUpdates.Length,
					(result.DeletedMessages == null)?0:result.DeletedMessages.Length),
					"EmailMessageGateway");
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
				if (emailAddress != null)
				{
					emailAddress.Dispose();
				}
				if (emailAttachment != null)
				{
					emailAttachment.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Loads one message with its addresses, attachments, owners and tags. It returns null when
		/// there is no message row. Each missing later result causes an early return, leaving the
		/// remaining collections unset.
		/// </summary>
		public DetailedMessage GetDetailedMessage(int messageId, AdaToken[] tokens, bool fullAccess)
		{
			SqlCommand cmd = null;
			// This empty instance is replaced at 1526 on every path that reaches the final return.
			DetailedMessage message = new DetailedMessage();
			EmailAddress emailAddress = null;
			EmailAttachment emailAttachment = null;
			try
			{
				if (fullAccess)
				{
					Trace.WriteLine("(MsSql) GetDetailedMessages - FA. messageId: " + messageId, "EmailMessageGateway");
					cmd = PrepareCommand("dbo.GetSearchEmailMessageFA");
					AddParamToSQLCmd(cmd, "@hash", SqlDbType.BigInt, 0, ParameterDirection.Input, (long)tokens[0]);
				}
				else
				{
					Trace.WriteLine("(MsSql) GetDetailedMessages. Tokens passed: " + tokens.Length +
						", messageId: " + messageId, "EmailMessageGateway");
					cmd = PrepareCommand("dbo.GetSearchEmailMessage");
					AddParamToSQLCmd(cmd, "@hashList", SqlDbType.VarChar, 0, ParameterDirection.Input, Utils.TokensToHashList(tokens));
				}
				AddParamToSQLCmd(cmd, "@id", SqlDbType.Int, 0, ParameterDirection.Input, messageId);

				using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.Default))
				{
					if (!rdr.Read())
					{
						Trace.WriteLine("Warning: (MsSql) GetDetailedMessages. Message not found", 
							"EmailMessageGateway");
						return null;
					}

					int id = rdr.GetOrdinal("id");
					int receivedDate = rdr.GetOrdinal("receivedDate");
					int dT = rdr.GetOrdinal("DT");
					int archDate = rdr.GetOrdinal("archDate");
					int subject = rdr.GetOrdinal("subject");
					int inetMessageId = rdr.GetOrdinal("inetMessageId");
					int TS = rdr.GetOrdinal("TS");
					int size = rdr.GetOrdinal("size");
					int priority = rdr.GetOrdinal("priority");
					int threadIndex = rdr.GetOrdinal("threadIndex");
					int encrypted = rdr.GetOrdinal("encrypted");
					int signed = rdr.GetOrdinal("signed");
					int threadTopic = rdr.GetOrdinal("threadTopic");

					// Every column is read without null checks, so threadIndex, receivedDate, DT,
					// subject, threadTopic and inetMessageId must all be non-null, or the Get call
					// throws.
					message = new DetailedMessage(
						rdr.GetInt32(id),
						rdr.GetString(threadIndex),
						rdr.GetDateTime(receivedDate),
						rdr.GetDateTime(archDate),
						rdr.GetDateTime(dT),
						rdr.GetString(subject),
						rdr.GetString(threadTopic),
						rdr.GetString(inetMessageId),
						rdr.GetInt32(size),
						rdr.GetInt16(priority),
						rdr.GetBoolean(encrypted),
						rdr.GetBoolean(signed),
						rdr.GetInt64(TS));

					// Addresses
					if (!rdr.NextResult())
					{
						Trace.WriteLine("(MsSql) GetDetailedMessages. Addresses not found",
							"EmailMessageGateway");
						return message;
					}
					emailAddress = new EmailAddress();
					message.AddressCollection = emailAddress.GetAddressCollection(rdr);
					Trace.WriteLine("(MsSql) GetDetailedMessages. Addresses: " +
						message.AddressCollection.Length, "EmailMessageGateway");

					// Attachments
					if (!rdr.NextResult())
					{
						Trace.WriteLine("(MsSql) GetDetailedMessages. Attachments not found",
							"EmailMessageGateway");
						return message;
					}
					emailAttachment = new EmailAttachment();
					message.AttachmentCollection = emailAttachment.GetAttachmentCollection(rdr);

					// Owners
					if (!rdr.NextResult())
					{
						Trace.WriteLine("(MsSql) GetDetailedMessages. Owners not found",
							"EmailMessageGateway");
						return message;
					}
					message.OwnerCollection = emailAddress.GetOwnerCollection(rdr);

					// Tags
					if (!rdr.NextResult())
					{
						Trace.WriteLine("(MsSql) GetDetailedMessages. Tags not found",
							"EmailMessageGateway");
						return message;
					}
					// The tag result goes through TagGw.GetTagOwnerCollection, the single-message
					// form of the grouped reader used above.
					message.TagCollection = TagGw.GetTagOwnerCollection(rdr);
				}
				Trace.WriteLine("(MsSql) GetDetailedMessages. Ready", "EmailMessageGateway");
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
				if (emailAddress != null)
				{
					emailAddress.Dispose();
				}
				if (emailAttachment != null)
				{
					emailAttachment.Dispose();
				}
			}
			return message;
		}

		public long GetLatestTimeStamp()
		{
			long result = 0;
			SqlCommand cmd = null;

			try
			{
				cmd = this.PrepareCommand(CommandType.Text, "SELECT CAST(@@DBTS AS BIGINT)");

				object ts = cmd.ExecuteScalar();
				if (ts != DBNull.Value)
				{
					result = (long)ts;
				}
				else
				{
					result = 0;
				}
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
			return result;
		}

		public long GetLatestTimeStamp(DateTime? endDate)
		{
			long result = 0;
			SqlCommand cmd = null;

			try
			{
				// A null endDate falls back to the database-wide timestamp; cmd stays null in that
				// case, so the finally block has nothing to dispose.
				if (endDate == null)
				{
					result = GetLatestTimeStamp();
				}
				else
				{
					cmd = sqlConnection.CreateCommand();
					cmd.CommandText = "dbo.GetLatestTimeStamp";
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandTimeout = timeout;
					cmd.Parameters.Add("@endDate", SqlDbType.DateTime);
					cmd.Parameters["@endDate"].Value = endDate;
					// The procedure's scalar must be a bigint for the unboxing to long below;
					// DBNull gives 0.
					object ts = cmd.ExecuteScalar();
					if (ts != DBNull.Value)
					{
						result = (long)ts;
					}
					else
					{
						result = 0;
					}
				}
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
			return result;
		}
		#endregion

		#region Notification methods

		/// <summary>
		/// Streams the message ids that dbo.GetRetentionEmailMessages returns for a date and a rule
		/// into the callback, one call per row, and returns the number of calls. The callback runs
		/// while the reader is still open on this connection. If the callback throws, the count is
		/// lost and the exception goes to the caller after the command is disposed.
		/// </summary>
		public int GetMessages(DateTime archiveDate, string retentionRuleGuid, bool distributedTransactions, RetainMessageDelegate callback)
		{
			SqlCommand cmd = null;
            int count = 0;
			try
			{
				cmd = sqlConnection.CreateCommand();
				cmd.CommandText = "dbo.GetRetentionEmailMessages";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = timeout;
				cmd.Parameters.Add("@archiveDate", SqlDbType.DateTime);
				cmd.Parameters.Add("@ruleGuid", SqlDbType.VarChar, 255);
				cmd.Parameters["@archiveDate"].Value = archiveDate;
				cmd.Parameters["@ruleGuid"].Value = retentionRuleGuid;

				using (SqlDataReader rdr = cmd.ExecuteReader())
				{
					if (rdr.HasRows)
					{
						int id = rdr.GetOrdinal("msgId");
						while(rdr.Read())
						{
							// The distributedTransactions flag is turned into the TransactionType
							// passed with every id.
							callback.Invoke(rdr.GetInt32(id), 
								(distributedTransactions)? TransactionType.Distibuted:TransactionType.Local);
                            count++;
						}
					}
				}
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
            return count;
		}

        /// <summary>
        /// Runs the same retention query as the overload above, but passes the source and
        /// destination database ids to the callback together with each message id.
        /// </summary>
        public int GetMessages(DateTime archiveDate, string retentionRuleGuid, Guid source, Guid destination, RetainMessageBetweenDBsDelegate callback)
		{
			SqlCommand cmd = null;
            int count = 0;
			try
			{
				cmd = sqlConnection.CreateCommand();
				cmd.CommandText = "dbo.GetRetentionEmailMessages";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = timeout;
				cmd.Parameters.Add("@archiveDate", SqlDbType.DateTime);
				cmd.Parameters.Add("@ruleGuid", SqlDbType.VarChar, 255);
				cmd.Parameters["@archiveDate"].Value = archiveDate;
				cmd.Parameters["@ruleGuid"].Value = retentionRuleGuid;

				using (SqlDataReader rdr = cmd.ExecuteReader())
				{
					if (rdr.HasRows)
					{
						int id = rdr.GetOrdinal("msgId");
						while(rdr.Read())
						{
							callback.Invoke(source, destination, rdr.GetInt32(id));
                            count++;
						}
					}
				}
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
            return count;
        }
		#endregion

		#region DELETE methods
		/// <summary>
		/// Removes a message by id through dbo.RemoveEmailMessage, with no token check, optionally
		/// inside the caller's transaction.
		/// </summary>
		public void DeleteMessage(int messageId, SqlTransaction transaction)
		{
			SqlCommand cmd = null;

			try
			{
				cmd = sqlConnection.CreateCommand();
				if(transaction != null)
				{
					cmd.Transaction = transaction;
				}
				cmd.CommandText = "dbo.RemoveEmailMessage";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = timeout;
				cmd.Parameters.Add("@id", SqlDbType.Int);
				cmd.Parameters["@id"].Value = messageId;
				cmd.ExecuteNonQuery();
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
		}

		/// <summary>
		/// Deletes a message through DeleteEmailMessageFA or DeleteEmailMessage and returns the
		/// procedure's return code.
		/// </summary>
		public int DeleteMessage(int messageId, SqlTransaction transaction, AdaToken[] tokens, bool fullAccess)
		{
			SqlCommand cmd = null;
			int rc = 0;

			try
			{
				if (fullAccess)
				{
					cmd = this.PrepareCommand("dbo.DeleteEmailMessageFA");
					AddParamToSQLCmd(cmd, "@hash", SqlDbType.BigInt, 0, ParameterDirection.Input, (long)tokens[0]);
				}
				else
				{
					cmd = this.PrepareCommand("dbo.DeleteEmailMessage");
					AddParamToSQLCmd(cmd, "@hashList", SqlDbType.VarChar, 0, ParameterDirection.Input, Utils.TokensToHashList(tokens));
				}
				AddParamToSQLCmd(cmd, "@id", SqlDbType.Int, 0, ParameterDirection.Input, messageId);
				// With direction ReturnValue, the rc value given here is ignored; SqlClient fills
				// the parameter from the procedure's RETURN statement.
				AddParamToSQLCmd(cmd, "RETURN_VALUE", SqlDbType.Int, 0, ParameterDirection.ReturnValue, rc);

				if (transaction != null)
				{
					cmd.Transaction = transaction;
				}

				cmd.ExecuteNonQuery();
				// The return code is available once ExecuteNonQuery has finished and is unboxed as
				// int.
				rc = (int)cmd.Parameters["RETURN_VALUE"].Value;
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
			return rc;
		}

        /// <summary>
        /// Runs dbo.RemoveEmailMessages for an archive date and a retention rule and returns the
        /// scalar the procedure selects. That scalar must be a non-null int, or the unboxing
        /// throws.
        /// </summary>
        public int DeleteMessages(DateTime archiveDate, string retentionRuleGuid, SqlTransaction transaction)
		{
			SqlCommand cmd = null;
			try
			{
				cmd = sqlConnection.CreateCommand();
				if(transaction != null)
				{
					cmd.Transaction = transaction;
				}
				cmd.CommandText = "dbo.RemoveEmailMessages";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = timeout;
				cmd.Parameters.Add("@archiveDate", SqlDbType.DateTime);
				cmd.Parameters.Add("@ruleGuid", SqlDbType.VarChar, 255);
				cmd.Parameters["@archiveDate"].Value = archiveDate;
				cmd.Parameters["@ruleGuid"].Value = retentionRuleGuid;

				return (int)cmd.ExecuteScalar();
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
		}
		#endregion
		
		#region BETA METHODS
		/// <summary>
		/// Works like GetMessage but calls the Message constructor overload without a duplicate
		/// thread index. The received date is set to the same DT-or-archDate value as the sent
		/// date, and attachments are read with GetAttachmentCollection3. Priority, timestamp and
		/// rule id are fixed values rather than column reads.
		/// </summary>
		public Message GetMessage3(int messageId, AdaToken[] tokens, bool fullAccess)
		{
			Message result;
			SqlCommand cmd = null;
			EmailAddress emailAddress = null;
			EmailAttachment emailAttachment = null;

			try
			{
				if (fullAccess)
				{
					Trace.WriteLine("(MsSql) GetMessageFA3. MessageId:" + messageId, 
						"EmailMessageGateway");
					cmd = PrepareCommand("dbo.BrowseEmailMessageFA");
					AddParamToSQLCmd(cmd, "@hash", SqlDbType.BigInt, 0, ParameterDirection.Input, (long)tokens[0]);
					AddParamToSQLCmd(cmd, "@id", SqlDbType.Int, 0, ParameterDirection.Input, messageId);
				}
				else
				{
					Trace.WriteLine("(MsSql) GetMessage3. MessageId:" + messageId, 
						"EmailMessageGateway");
					cmd = PrepareCommand("dbo.BrowseEmailMessage");
					AddParamToSQLCmd(cmd, "@hashList", SqlDbType.VarChar, 0, ParameterDirection.Input, Utils.TokensToHashList(tokens));
					AddParamToSQLCmd(cmd, "@id", SqlDbType.Int, 0, ParameterDirection.Input, messageId);
				}

				using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.Default))
				{
					if (!rdr.Read())
					{
						Trace.WriteLine("Warning: (MsSql) GetMessage3. Message not found", 
							"EmailMessageGateway");
						return null;
					}

					result = new Message(rdr.GetInt32(rdr.GetOrdinal("id")),
						(!rdr.IsDBNull(rdr.GetOrdinal("threadId")))?rdr.GetInt32(rdr.GetOrdinal("threadId")):0,
						(!rdr.IsDBNull(rdr.GetOrdinal("parentId")))?rdr.GetInt32(rdr.GetOrdinal("parentId")):0,
						(!rdr.IsDBNull(rdr.GetOrdinal("DT")))?
							rdr.GetDateTime(rdr.GetOrdinal("DT")):
							rdr.GetDateTime(rdr.GetOrdinal("archDate")),
						(!rdr.IsDBNull(rdr.GetOrdinal("DT")))?
							rdr.GetDateTime(rdr.GetOrdinal("DT")):
							rdr.GetDateTime(rdr.GetOrdinal("archDate")),
						rdr.GetDateTime(rdr.GetOrdinal("archDate")),
						rdr.GetBoolean(rdr.GetOrdinal("encrypted")),
						rdr.GetBoolean(rdr.GetOrdinal("signed")),
						0,	// default priority
						(!rdr.IsDBNull(rdr.GetOrdinal("subject")))?rdr.GetString(rdr.GetOrdinal("subject")):string.Empty,
						(!rdr.IsDBNull(rdr.GetOrdinal("inetMessageID")))?rdr.GetString(rdr.GetOrdinal("inetMessageID")):string.Empty,
						rdr.GetInt32(rdr.GetOrdinal("size")),
						0L,	// default timestamp
						null	// default retention rule id
					);

					// Addresses
					if (!rdr.NextResult())
					{
						Trace.WriteLine("(MsSql) GetMessage3. Addresses not found",
							"EmailMessageGateway");
						return result;
					}
					emailAddress = new EmailAddress();
					result.AddressCollection = emailAddress.GetAddressCollection(rdr);
					Trace.WriteLine("(MsSql) GetMessage3. Addresses: " + 
						result.AddressCollection.Length, "EmailMessageGateway");

					// Attachments
					if (!rdr.NextResult())
					{
						Trace.WriteLine("(MsSql) GetMessage3. Attachments not found",
							"EmailMessageGateway");
					}
					else
					{
						emailAttachment = new EmailAttachment();
						// As in GetMessage, a missing attachment or owner result is only logged,
						// but a missing address result returns early.
						result.AttachmentCollection = 
							emailAttachment.GetAttachmentCollection3(rdr);
						Trace.WriteLine("(MsSql) GetMessage3. Attachments: " + 
							result.AttachmentCollection.Length, "EmailMessageGateway");
					}

					// Owners
					if (!rdr.NextResult())
					{
						Trace.WriteLine("(MsSql) GetMessage3. Primary owners not found",
							"EmailMessageGateway");
					}
					else
					{
						result.OwnersCollection = emailAddress.GetOwnerCollection(rdr);
						Trace.WriteLine("(MsSql) GetMessage3. Primary owners: " + 
							result.OwnersCollection.Length, 
							"EmailMessageGateway");
					}
				
				}
				Trace.WriteLine("(MsSql) GetMessage3. Ready", "EmailMessageGateway");
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
				if (emailAddress != null)
				{
					emailAddress.Dispose();
				}
				if (emailAttachment != null)
				{
					emailAttachment.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Fills the message table through BrowseMessagesEx or BrowseMessagesFAEx for one thread,
		/// with no index or tag filters. The adapter is disposed in its own finally block, and the
		/// dataset is returned even when it has no rows.
		/// </summary>
		public MessageDataSet GetMessagesDS3(int threadId, AdaToken[] tokens, bool fullAccess)
		{
			MessageDataSet result;
			SqlCommand cmd = null;

			MessageDataSet ds = new MessageDataSet();

			//Just messages no relations...
			ds.EnforceConstraints = false;
			try
			{
				if (fullAccess)
				{
					Trace.WriteLine("(MsSql) GetMessagesDSFA3. ThreadID:" + threadId,
						"EmailMessageGateway");
					cmd = PrepareCommand("dbo.BrowseMessagesFAEx");
					AddParamToSQLCmd(cmd, "@hash", SqlDbType.BigInt, 0, ParameterDirection.Input, (long)tokens[0]);
				}
				else
				{
					Trace.WriteLine("(MsSql) GetMessagesDS3. ThreadID:" + threadId +
						", tokens passed: " + tokens.Length, "EmailMessageGateway");
					cmd = PrepareCommand("dbo.BrowseMessagesEx");
					AddParamToSQLCmd(cmd, "@hashList", SqlDbType.VarChar, 0, ParameterDirection.Input, Utils.TokensToHashList(tokens));
				}

				AddParamToSQLCmd(cmd, "@thread_id", SqlDbType.Int, 0, ParameterDirection.Input, threadId);

				SqlDataAdapter da = new SqlDataAdapter(cmd);
				try
				{
					da.Fill(ds.MessageDataTable);
					ds.EnforceConstraints = true;
				}
				finally
				{
					if (da != null)
					{
						da.Dispose();
					}
				}

				Trace.WriteLine("(MsSql) GetMessagesDS3. Messages retrieved: " + 
					ds.MessageDataTable.Count, "EmailMessageGateway");
				string recipients;
				foreach (DataRow row in ds.MessageDataTable.Rows)
				{
					recipients = row["Recipients"].ToString();
					// Unlike GetMessagesDS, every row is reformatted, including values already
					// starting with "<e ". A DBNull value turns into an empty string here, which
					// gives an empty collection.
					string[] stringArray = recipients.Split(' ');
					EmailAddressCollection addresses = new EmailAddressCollection();

					//Instead of two spaces.
					for (int i = 0; i < stringArray.Length; i++)
					{
						if (stringArray[i].CompareTo(string.Empty) != 0)
						{
							addresses.Add(new Store.Dal.Elements.Email.EmailAddress((string)stringArray[i], (string)stringArray[i]));
						}
					}

					row["Recipients"] = addresses.ToString(512);
				}
				result = ds;
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
			return result;
		}

		public long GetLatestTimeStamp3()
		{
			long result = 0;
			Trace.WriteLine("(MsSql) GetLatestTimeStamp3.", "EmailMessageGateway");
			SqlCommand cmd = null;
			try
			{
				// The procedure name has no dbo. prefix, so SQL Server resolves it through the
				// caller's default schema. The scalar must be a bigint to unbox as long, and
				// DBNull gives 0.
				cmd = this.PrepareCommand( CommandType.StoredProcedure, "GetLatestTS");
				object ts = cmd.ExecuteScalar();
				if (ts != DBNull.Value)
				{
					result = (long)ts;
				}
				else
				{
					result = 0;
				}
				Trace.WriteLine("(MsSql) GetLatestTimeStamp3: " + result, "EmailMessageGateway");
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}
			return result;
		}
		#endregion
	}
}

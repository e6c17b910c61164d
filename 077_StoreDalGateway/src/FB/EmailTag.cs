/*
 * Wraps a caller-supplied Firebird connection to run stored procedures that assign, remove and
 * read email message tags and folder membership. Each data method asks a private Prepare method
 * for a cached FbCommand, fills its parameters and executes it, inside a given transaction for the
 * three tag writers. Every procedure has two variants chosen by fullAccess: the FA one takes a
 * single 64-bit @HASH from the first token, the other a @HASHLIST string built from all tokens. A
 * Prepare method rebuilds its cached command whenever the stored procedure name differs from the
 * variant asked for. Dispose releases the cached commands but leaves the connection to its owner.
 */
using System;
using System.Data;
using System.Configuration;
using FirebirdSql.Data.FirebirdClient;
using BradaTro.Ada.Security;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using Store.UpdatesNotification;

namespace Store.Dal.Gateway.FB
{
	/// <summary>
	/// Holds one lazily built command per operation, so an instance is meant to be reused for many
	/// calls on the same connection.
	/// </summary>
	public class EmailTag : IDisposable
	{
		/// <summary>
		/// Supplied by the caller and never opened, closed or disposed here, so its lifetime
		/// belongs to whoever passed it in.
		/// </summary>
		FbConnection fbConnection;
		FbCommand setMessageTagCommand;
		FbCommand removeMessageTagCommand;
		FbCommand removeMessageSpamTagCommand;
		FbCommand getMessageTagsCommand;
		/// <summary>
		/// Shared by PrepareGetMessagesTags, PrepareGetBulkMessagesTags and
		/// PrepareGetNormalMessagesTags, so alternating between those three procedures rebuilds the
		/// command on each switch.
		/// </summary>
		FbCommand getMessagesTagsCommand;
		FbCommand removeMessagesFromFolderSqlCommand;
		FbCommand removeItemFromFolderSqlCommand;
		/// <summary>
		/// Seconds applied to every command as it is built; changing it later would not affect
		/// commands already cached.
		/// </summary>
		int commandTimeout;
        
		#region INIT

		#region INIT DISPOSE

		/// <summary>
		/// Leaves the connection null, so any data method called on this instance fails in its
		/// Prepare step when CreateCommand is called on null.
		/// </summary>
		public EmailTag()
		{
			fbConnection = null;
		}
        
		public EmailTag(FbConnection connection)
		{
			int timeout = 0;
			// A missing key gives null and a non-numeric value fails to parse; both leave timeout
			// at 0.
			Int32.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out timeout);
			// Falls back to 120 seconds for zero or negative values, e.g. "-5" or "abc" become
			// 120, while "30" stays 30.
			if (timeout <= 0) timeout = 120;
			Init(connection, timeout);
		}
        
		/// <summary>
		/// Uses the given timeout as is, with no check for zero or negative values.
		/// </summary>
		public EmailTag(FbConnection connection, int commandTimeout)
		{
			Init(connection, commandTimeout);
		}
        
		void Init(FbConnection connection, int commandTimeout)
		{
			fbConnection = connection;
			this.commandTimeout = commandTimeout;
		}
        
		/// <summary>
		/// Runs only when Dispose was not called; Dispose(false) touches none of the managed
		/// commands, since they may already have been finalized.
		/// </summary>
		~EmailTag()
		{
			Dispose(false);
		}
		bool disposed;

		/// <summary>
		/// Disposes each cached command that was built; commands never prepared stay null and are
		/// skipped.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (setMessageTagCommand != null) setMessageTagCommand.Dispose();
				if (removeMessageTagCommand != null) removeMessageTagCommand.Dispose();
				if (removeMessageSpamTagCommand != null) removeMessageSpamTagCommand.Dispose();
				if (getMessageTagsCommand != null) getMessageTagsCommand.Dispose();
				if (getMessagesTagsCommand != null) getMessagesTagsCommand.Dispose();
				if (removeMessagesFromFolderSqlCommand != null) removeMessagesFromFolderSqlCommand.Dispose();
				if (removeItemFromFolderSqlCommand != null) removeItemFromFolderSqlCommand.Dispose();
			}
		}

		/// <summary>
		/// Suppresses finalization after releasing the commands so the finalizer does not run a
		/// second cleanup pass.
		/// </summary>
		public void Dispose()
		{
			if (!disposed)
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		#endregion

		#region Commands
		/// <summary>
		/// Returns the cached tag-assign command, building it on first use or when the other access
		/// variant is requested.
		/// </summary>
		FbCommand PrepareSetMessageTag(bool fullAccess)
		{
			// Rebuilds when nothing is cached or when the cached procedure name does not match the
			// requested variant; e.g. after a full-access call the text is SETEMAILTAGFA, so a
			// later call with fullAccess false fails the first comparison and gets a fresh command
			// carrying @HASHLIST instead of @HASH.
			if (setMessageTagCommand == null ||
				 (setMessageTagCommand.CommandText.CompareTo("SetEmailTag") != 0 && fullAccess == false) ||
				 (setMessageTagCommand.CommandText.CompareTo("SETEMAILTAGFA") != 0 && fullAccess))
			{
				setMessageTagCommand = fbConnection.CreateCommand();
				if (fullAccess)
				{
					setMessageTagCommand.CommandText = "SETEMAILTAGFA";
					setMessageTagCommand.Parameters.Add("@HASH", FbDbType.BigInt);
				}
				else
				{
					setMessageTagCommand.CommandText = "SetEmailTag";
					// The non-full variant sends a token hash list as text capped at 7000
					// characters; callers truncate to this Size before assigning.
					setMessageTagCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
				}
				setMessageTagCommand.CommandType = CommandType.StoredProcedure;
				setMessageTagCommand.CommandTimeout = commandTimeout;
				setMessageTagCommand.Parameters.Add("@TAGID", FbDbType.Integer);
				setMessageTagCommand.Parameters.Add("@MSGID", FbDbType.Integer);
			}
			return setMessageTagCommand;
		}

		/// <summary>
		/// Same caching and variant rule as PrepareSetMessageTag, for the tag-removal procedure.
		/// </summary>
		FbCommand PrepareRemoveMessageTag(bool fullAccess)
		{
			if (removeMessageTagCommand == null ||
				(removeMessageTagCommand.CommandText.CompareTo("REMOVEEMAILTAG") != 0 && fullAccess == false) ||
				(removeMessageTagCommand.CommandText.CompareTo("REMOVEEMAILTAGFA") != 0 && fullAccess))
			{
				removeMessageTagCommand = fbConnection.CreateCommand();
				if (fullAccess)
				{
					removeMessageTagCommand.CommandText = "REMOVEEMAILTAGFA";
					removeMessageTagCommand.Parameters.Add("@HASH", FbDbType.BigInt);
				}
				else
				{
					removeMessageTagCommand.CommandText = "REMOVEEMAILTAG";
					removeMessageTagCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
				}
				removeMessageTagCommand.CommandType = CommandType.StoredProcedure;
				removeMessageTagCommand.CommandTimeout = commandTimeout;
				removeMessageTagCommand.Parameters.Add("@TAGID", FbDbType.Integer);
				removeMessageTagCommand.Parameters.Add("@MSGID", FbDbType.Integer);
			}
			return removeMessageTagCommand;
		}

		FbCommand PrepareRemoveMessageSpamTag(bool fullAccess)
		{
			if (removeMessageSpamTagCommand == null ||
				(removeMessageSpamTagCommand.CommandText.CompareTo("REMOVEEMAILSPAMTAG") != 0 && fullAccess == false) ||
				(removeMessageSpamTagCommand.CommandText.CompareTo("REMOVEEMAILSPAMTAGFA") != 0 && fullAccess))
			{
				removeMessageSpamTagCommand = fbConnection.CreateCommand();
				if (fullAccess)
				{
					removeMessageSpamTagCommand.CommandText = "REMOVEEMAILSPAMTAGFA";
					removeMessageSpamTagCommand.Parameters.Add("@HASH", FbDbType.BigInt);
				}
				else
				{
					removeMessageSpamTagCommand.CommandText = "REMOVEEMAILSPAMTAG";
					removeMessageSpamTagCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
				}
				removeMessageSpamTagCommand.CommandType = CommandType.StoredProcedure;
				removeMessageSpamTagCommand.CommandTimeout = commandTimeout;
				removeMessageSpamTagCommand.Parameters.Add("@TAGID", FbDbType.Integer);
				removeMessageSpamTagCommand.Parameters.Add("@MSGID", FbDbType.Integer);
				removeMessageSpamTagCommand.Parameters.Add("@SPAMRULEGUID", FbDbType.VarChar, 255);
			}
			return removeMessageSpamTagCommand;
		}

		/// <summary>
		/// Builds the per-message tag reader; unlike the write commands it also takes the user
		/// guid.
		/// </summary>
		FbCommand PrepareGetMessageTag(bool fullAccess)
		{
			if (getMessageTagsCommand == null ||
				 (getMessageTagsCommand.CommandText.CompareTo("GETEMAILTAG") != 0 && fullAccess == false) ||
				 (getMessageTagsCommand.CommandText.CompareTo("GETEMAILTAGFA") != 0 && fullAccess))
			{
				getMessageTagsCommand = fbConnection.CreateCommand();
				if (fullAccess)
				{
					getMessageTagsCommand.CommandText = "GETEMAILTAGFA";
					getMessageTagsCommand.Parameters.Add("@HASH", FbDbType.BigInt);
				}
				else
				{
					getMessageTagsCommand.CommandText = "GETEMAILTAG";
					getMessageTagsCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
				}
				getMessageTagsCommand.CommandType = CommandType.StoredProcedure;
				getMessageTagsCommand.CommandTimeout = commandTimeout;
				getMessageTagsCommand.Parameters.Add("@MSGID", FbDbType.Integer);
				getMessageTagsCommand.Parameters.Add("@USERGUID", FbDbType.VarChar, 255);
				// Sends the user guid with UTF-8 charset rather than the connection default.
				getMessageTagsCommand.Parameters["@USERGUID"].Charset = FbCharset.Utf8;
			}
			return getMessageTagsCommand;
		}

		FbCommand PrepareGetMessagesTags(bool fullAccess)
		{
			if (getMessagesTagsCommand == null ||
				(getMessagesTagsCommand.CommandText.CompareTo("GETEMAILMESSAGESTAGS") != 0 && fullAccess == false) ||
				(getMessagesTagsCommand.CommandText.CompareTo("GETEMAILMESSAGESTAGSFA") != 0 && fullAccess))
			{
				getMessagesTagsCommand = fbConnection.CreateCommand();
				if (fullAccess)
				{
					getMessagesTagsCommand.CommandText = "GETEMAILMESSAGESTAGSFA";
					getMessagesTagsCommand.Parameters.Add("@HASH", FbDbType.BigInt);
				}
				else
				{
					getMessagesTagsCommand.CommandText = "GETEMAILMESSAGESTAGS";
					getMessagesTagsCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
				}
				getMessagesTagsCommand.CommandType = CommandType.StoredProcedure;
				getMessagesTagsCommand.CommandTimeout = commandTimeout;
				getMessagesTagsCommand.Parameters.Add("@START", FbDbType.BigInt);
				getMessagesTagsCommand.Parameters.Add("@END", FbDbType.BigInt);
				getMessagesTagsCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
			}
			return getMessagesTagsCommand;
		}

		/// <summary>
		/// Bulk update reader taking a timestamp range plus optional date bounds; its procedure
		/// name differs from the other two readers sharing the field, so it is rebuilt after either
		/// of them ran.
		/// </summary>
		FbCommand PrepareGetBulkMessagesTags(bool fullAccess)
		{
			if (getMessagesTagsCommand == null ||
				 (getMessagesTagsCommand.CommandText.CompareTo("GETBULKMESSAGEUPDATESTAGS") != 0 && fullAccess == false) ||
				 (getMessagesTagsCommand.CommandText.CompareTo("GETBULKMESSAGEUPDATESTAGSFA") != 0 && fullAccess))
			{
				getMessagesTagsCommand = fbConnection.CreateCommand();
				if (fullAccess)
				{
					getMessagesTagsCommand.CommandText = "GETBULKMESSAGEUPDATESTAGSFA";
					getMessagesTagsCommand.Parameters.Add("@HASH", FbDbType.BigInt);
				}
				else
				{
					getMessagesTagsCommand.CommandText = "GETBULKMESSAGEUPDATESTAGS";
					getMessagesTagsCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
				}
				getMessagesTagsCommand.CommandType = CommandType.StoredProcedure;
				getMessagesTagsCommand.CommandTimeout = commandTimeout;
				getMessagesTagsCommand.Parameters.Add("@STARTTS", FbDbType.BigInt);
				getMessagesTagsCommand.Parameters.Add("@ENDTS", FbDbType.BigInt);
				getMessagesTagsCommand.Parameters.Add("@STARTDATE", FbDbType.Date);
				getMessagesTagsCommand.Parameters.Add("@ENDDATE", FbDbType.Date);
				getMessagesTagsCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
			}
			return getMessagesTagsCommand;
		}

		/// <summary>
		/// Update reader with a single start timestamp, a transaction timestamp and optional date
		/// bounds, sharing the cached field with the other two range readers.
		/// </summary>
		FbCommand PrepareGetNormalMessagesTags(bool fullAccess)
		{
			if (getMessagesTagsCommand == null ||
				 (getMessagesTagsCommand.CommandText.CompareTo("GETMESSAGEUPDATESTAGS") != 0 && fullAccess == false) ||
				 (getMessagesTagsCommand.CommandText.CompareTo("GETMESSAGEUPDATESTAGSFA") != 0 && fullAccess))
			{
				getMessagesTagsCommand = fbConnection.CreateCommand();
				if (fullAccess)
				{
					getMessagesTagsCommand.CommandText = "GETMESSAGEUPDATESTAGSFA";
					getMessagesTagsCommand.Parameters.Add("@HASH", FbDbType.BigInt);
				}
				else
				{
					getMessagesTagsCommand.CommandText = "GETMESSAGEUPDATESTAGS";
					getMessagesTagsCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
				}
				getMessagesTagsCommand.CommandType = CommandType.StoredProcedure;
				getMessagesTagsCommand.CommandTimeout = commandTimeout;
				getMessagesTagsCommand.Parameters.Add("@STARTTS", FbDbType.BigInt);
				getMessagesTagsCommand.Parameters.Add("@MAXCOUNT", FbDbType.Integer);
				getMessagesTagsCommand.Parameters.Add("@TXTIMESTAMP", FbDbType.BigInt);
				getMessagesTagsCommand.Parameters.Add("@STARTDATE", FbDbType.Date);
				getMessagesTagsCommand.Parameters.Add("@ENDDATE", FbDbType.Date);
			}
			return getMessagesTagsCommand;
		}

		FbCommand PrepareRemoveMessagesFromFolder(bool fullAccess)
		{
			if (removeMessagesFromFolderSqlCommand == null ||
				(removeMessagesFromFolderSqlCommand.CommandText.CompareTo("REMOVEALLMESSAGESFROMFOLDER") != 0 && fullAccess == false) ||
				(removeMessagesFromFolderSqlCommand.CommandText.CompareTo("REMOVEALLMESSAGESFROMFOLDERFA") != 0 && fullAccess))
			{
				removeMessagesFromFolderSqlCommand = fbConnection.CreateCommand();
				if (fullAccess)
				{
					removeMessagesFromFolderSqlCommand.CommandText = "REMOVEALLMESSAGESFROMFOLDERFA";
					removeMessagesFromFolderSqlCommand.Parameters.Add("@HASH", FbDbType.BigInt);
				}
				else
				{
					removeMessagesFromFolderSqlCommand.CommandText = "REMOVEALLMESSAGESFROMFOLDER";
					removeMessagesFromFolderSqlCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
				}
				removeMessagesFromFolderSqlCommand.CommandType = CommandType.StoredProcedure;
				removeMessagesFromFolderSqlCommand.CommandTimeout = commandTimeout;
				removeMessagesFromFolderSqlCommand.Parameters.Add("@TAGID", FbDbType.Integer);
			}
			return removeMessagesFromFolderSqlCommand;
		}

		FbCommand PrepareRemoveItemFromFolder(bool fullAccess)
		{
			if (removeItemFromFolderSqlCommand == null ||
				(removeItemFromFolderSqlCommand.CommandText.CompareTo("REMOVEITEMFROMFOLDER") != 0 && fullAccess == false) ||
				(removeItemFromFolderSqlCommand.CommandText.CompareTo("REMOVEITEMFROMFOLDERFA") != 0 && fullAccess))
			{
				removeItemFromFolderSqlCommand = fbConnection.CreateCommand();
				if (fullAccess)
				{
					removeItemFromFolderSqlCommand.CommandText = "REMOVEITEMFROMFOLDERFA";
					removeItemFromFolderSqlCommand.Parameters.Add("@HASH", FbDbType.BigInt);
				}
				else
				{
					removeItemFromFolderSqlCommand.CommandText = "REMOVEITEMFROMFOLDER";
					removeItemFromFolderSqlCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
				}
				removeItemFromFolderSqlCommand.CommandType = CommandType.StoredProcedure;
				removeItemFromFolderSqlCommand.CommandTimeout = commandTimeout;
				removeItemFromFolderSqlCommand.Parameters.Add("@MSGID", FbDbType.Integer);
				removeItemFromFolderSqlCommand.Parameters.Add("@TAGID", FbDbType.Integer);
			}
			return removeItemFromFolderSqlCommand;
		}
		#endregion

		#endregion

		#region Data Methods
		/// <summary>
		/// Requires at least one token when fullAccess is true, because only tokens[0] is read and
		/// an empty array throws IndexOutOfRangeException.
		/// </summary>
		public void RemoveTag(int messageId, int tagId, AdaToken[] tokens, bool fullAccess, FbTransaction transaction)
		{
			FbCommand command = PrepareRemoveMessageTag(fullAccess);
			// A null transaction leaves the command's Transaction property as it was, which may be
			// one set by an earlier call since the command object is reused.
			if (transaction != null) command.Transaction = transaction;
			// Full access passes the first token as a 64-bit hash; otherwise all tokens are joined
			// by Utils.TokensToHashList and passed through Globals.Truncate with the parameter's
			// 7000 size.
			if (fullAccess)
				command.Parameters["@HASH"].Value = tokens[0].ToInt64();
			else
				command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
			command.Parameters["@TAGID"].Value = tagId;
			command.Parameters["@MSGID"].Value = messageId;
			command.ExecuteNonQuery();
		}
		/// <summary>
		/// Same token and transaction handling as RemoveTag, plus the spam rule guid.
		/// </summary>
		public void RemoveSpamTag(int messageId, int spamTagId, AdaToken[] tokens, bool fullAccess, FbTransaction transaction, string spamRuleGuid)
		{
			FbCommand command = PrepareRemoveMessageSpamTag(fullAccess);
			if (transaction != null) command.Transaction = transaction;
			if (fullAccess)
				command.Parameters["@HASH"].Value = tokens[0].ToInt64();
			else
				command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
			command.Parameters["@TAGID"].Value = spamTagId;
			command.Parameters["@MSGID"].Value = messageId;
			// The guid goes through Globals.Truncate with the parameter's size of 255.
			command.Parameters["@SPAMRULEGUID"].Value = Globals.Truncate(spamRuleGuid, command.Parameters["@SPAMRULEGUID"].Size);
			command.ExecuteNonQuery();
		}
		/// <summary>
		/// Mirrors RemoveTag but runs the tag-assign procedure; both variants take the same tag and
		/// message ids.
		/// </summary>
		public void AssignTag(int messageId, int tagId, AdaToken[] tokens, bool fullAccess, FbTransaction transaction)
		{
			FbCommand command = PrepareSetMessageTag(fullAccess);
			if (transaction != null) command.Transaction = transaction;
			if (fullAccess)
				command.Parameters["@HASH"].Value = tokens[0].ToInt64();
			else
				command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
			command.Parameters["@TAGID"].Value = tagId;
			command.Parameters["@MSGID"].Value = messageId;
			command.ExecuteNonQuery();
		}
		/// <summary>
		/// Runs without assigning a transaction, reads the result through TagGw.GetTags, and
		/// returns its tags together with the ids it writes to tagIds.
		/// </summary>
		public Tag[] GetTags(int messageId, string userGuid, AdaToken[] tokens, bool fullAccess, out int[] tagIds)
		{
			Tag[] tags = null;

			FbCommand command = PrepareGetMessageTag(fullAccess);

			if (fullAccess)
				command.Parameters["@HASH"].Value = tokens[0].ToInt64();
			else
				command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
			command.Parameters["@MSGID"].Value = messageId;
			command.Parameters["@USERGUID"].Value = userGuid;

			// The reader is disposed before returning, so TagGw.GetTags must consume every row it
			// needs inside this block.
			using (FbDataReader reader = command.ExecuteReader())
			{
				tags = TagGw.GetTags(reader, out tagIds);
			}

			return tags;
		}
		/// <summary>
		/// No transaction is assigned here, so the call runs with whatever Transaction the cached
		/// command already carries.
		/// </summary>
		public void RemoveAllMessagesFromFolder(int tagId, AdaToken[] tokens, bool fullAccess)
		{
			FbCommand command = PrepareRemoveMessagesFromFolder(fullAccess);
			if (fullAccess)
				command.Parameters["@HASH"].Value = tokens[0].ToInt64();
			else
				command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
			command.Parameters["@TAGID"].Value = tagId;
			command.ExecuteNonQuery();
		}
		/// <summary>
		/// Like RemoveAllMessagesFromFolder but limited to one message; no transaction is assigned.
		/// </summary>
		public void RemoveItemFromFolder(int messageId, int tagId, AdaToken[] tokens, bool fullAccess)
		{
			FbCommand command = PrepareRemoveItemFromFolder(fullAccess);
			if (fullAccess)
				command.Parameters["@HASH"].Value = tokens[0].ToInt64();
			else
				command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
			command.Parameters["@MSGID"].Value = messageId;
			command.Parameters["@TAGID"].Value = tagId;
			command.ExecuteNonQuery();
		}
		/// <summary>
		/// Groups the procedure's rows by message id; an empty result yields an empty dictionary,
		/// not null.
		/// </summary>
		internal System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<TagOwner>> GetTagsCollection(long start, long end, int maxCount, AdaToken[] tokens, bool fullAccess)
		{
			FbCommand command = PrepareGetMessagesTags(fullAccess);

			System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<TagOwner>> messagesTags = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<TagOwner>>();
			if (fullAccess)
				command.Parameters["@HASH"].Value = tokens[0].ToInt64();
			else
				command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
			command.Parameters["@START"].Value = start;
			command.Parameters["@END"].Value = end;
			command.Parameters["@MAXCOUNT"].Value = maxCount;
			using (FbDataReader reader = command.ExecuteReader())
			{
				// Column ordinals are looked up once, only when rows exist, and reused for every
				// row.
				if (reader.HasRows)
				{
					int ordMsgId = reader.GetOrdinal("MSGID");
					int ordUserGuid = reader.GetOrdinal("USERGUID");
					int ordTagType = reader.GetOrdinal("TAGTYPE");
					int ordTagName = reader.GetOrdinal("TAGNAME");
					int ordTagValue = reader.GetOrdinal("TAGVALUE");

					while (reader.Read())
					{
						// TAGTYPE is read as a 16-bit integer and cast to TagType; a NULL in any
						// string column would make GetString throw.
						TagOwner to = new TagOwner(reader.GetString(ordUserGuid), new Tag((TagType)reader.GetInt16(ordTagType), reader.GetString(ordTagName), reader.GetString(ordTagValue)));
						// Creates the list on the first row of each message id, so rows (5,a),
						// (5,b), (7,c) become {5: [a, b], 7: [c]}.
						if (!messagesTags.ContainsKey(reader.GetInt32(ordMsgId)))
							messagesTags.Add(reader.GetInt32(ordMsgId), new System.Collections.Generic.List<TagOwner>());
						messagesTags[reader.GetInt32(ordMsgId)].Add(to);
					}
				}
			}
			return messagesTags;
		}
		/// <summary>
		/// Same grouping as GetTagsCollection, but each TagOwner also carries the FOLDERID column,
		/// read as a string.
		/// </summary>
		internal System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<TagOwner>> GetBulkTagsCollection(long start, long end, DateTime? startDate, DateTime? endDate, int maxCount, AdaToken[] tokens, bool fullAccess)
		{
			FbCommand command = PrepareGetBulkMessagesTags(fullAccess);

			object objStartDate = null;
			object objEndDate = null;
			// A missing date is sent as DBNull.Value so the procedure receives SQL NULL; a present
			// value is boxed as its DateTime.
			if (!startDate.HasValue)
				objStartDate = DBNull.Value;
			else
				objStartDate = startDate;

			if (!endDate.HasValue)
				objEndDate = DBNull.Value;
			else
				objEndDate = endDate;

			// Created before the query runs so it is returned empty when the procedure yields no
			// rows.
			System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<TagOwner>> messagesTags = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<TagOwner>>();
			if (fullAccess)
				command.Parameters["@HASH"].Value = tokens[0].ToInt64();
			else
				command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
			command.Parameters["@STARTTS"].Value = start;
			command.Parameters["@ENDTS"].Value = end;
			command.Parameters["@STARTDATE"].Value = objStartDate;
			command.Parameters["@ENDDATE"].Value = objEndDate;
			command.Parameters["@MAXCOUNT"].Value = maxCount;
			using (FbDataReader reader = command.ExecuteReader())
			{
				if (reader.HasRows)
				{
					int ordMsgId = reader.GetOrdinal("MSGID");
					int ordUserGuid = reader.GetOrdinal("USERGUID");
					int ordTagType = reader.GetOrdinal("TAGTYPE");
					int ordTagName = reader.GetOrdinal("TAGNAME");
					int ordTagValue = reader.GetOrdinal("TAGVALUE");
					int ordFolderId = reader.GetOrdinal("FOLDERID");

					while (reader.Read())
					{
						// Adds FOLDERID as a third TagOwner argument, unlike the range reader
						// above.
						TagOwner to = new TagOwner(reader.GetString(ordUserGuid), new Tag((TagType)reader.GetInt16(ordTagType), reader.GetString(ordTagName), reader.GetString(ordTagValue)), reader.GetString(ordFolderId));
						if (!messagesTags.ContainsKey(reader.GetInt32(ordMsgId)))
							messagesTags.Add(reader.GetInt32(ordMsgId), new System.Collections.Generic.List<TagOwner>());
						messagesTags[reader.GetInt32(ordMsgId)].Add(to);
					}
				}
			}
			return messagesTags;
		}
		/// <summary>
		/// Reads updates from a single start timestamp with a transaction timestamp, grouping rows
		/// by message id exactly as GetBulkTagsCollection does.
		/// </summary>
		internal System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<TagOwner>> GetNormalTagsCollection(long start, DateTime? startDate, DateTime? endDate, long transactionTimeStamp, int maxCount, AdaToken[] tokens, bool fullAccess)
		{
			FbCommand command = PrepareGetNormalMessagesTags(fullAccess);

			System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<TagOwner>> messagesTags = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<TagOwner>>();

			// Same null-to-DBNull mapping as GetBulkTagsCollection, written as conditional
			// expressions; the object cast lets both branches share one type.
			object objStartDate = startDate.HasValue ? (object)startDate.Value : DBNull.Value;
			object objEndDate = endDate.HasValue ? (object)endDate.Value : DBNull.Value;

			if (fullAccess)
				command.Parameters["@HASH"].Value = tokens[0].ToInt64();
			else
				command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
			command.Parameters["@STARTTS"].Value = start;
			command.Parameters["@MAXCOUNT"].Value = maxCount;
			// Passes the transaction timestamp as its own parameter, separate from the start
			// timestamp in @STARTTS.
			command.Parameters["@TXTIMESTAMP"].Value = transactionTimeStamp;
			command.Parameters["@STARTDATE"].Value = objStartDate;
			command.Parameters["@ENDDATE"].Value = objEndDate;

			using (FbDataReader reader = command.ExecuteReader())
			{
				if (reader.HasRows)
				{
					int ordMsgId = reader.GetOrdinal("MSGID");
					int ordUserGuid = reader.GetOrdinal("USERGUID");
					int ordTagType = reader.GetOrdinal("TAGTYPE");
					int ordTagName = reader.GetOrdinal("TAGNAME");
					int ordTagValue = reader.GetOrdinal("TAGVALUE");
					int ordFolderId = reader.GetOrdinal("FOLDERID");

					while (reader.Read())
					{
						// Each row becomes one TagOwner with its folder id; messages with several
						// tags collect several entries under the same key.
						TagOwner to = new TagOwner(reader.GetString(ordUserGuid), new Tag((TagType)reader.GetInt16(ordTagType), reader.GetString(ordTagName), reader.GetString(ordTagValue)), reader.GetString(ordFolderId));
						if (!messagesTags.ContainsKey(reader.GetInt32(ordMsgId)))
							messagesTags.Add(reader.GetInt32(ordMsgId), new System.Collections.Generic.List<TagOwner>());
						messagesTags[reader.GetInt32(ordMsgId)].Add(to);
					}
				}
			}
			return messagesTags;
		}
		#endregion

	}
}

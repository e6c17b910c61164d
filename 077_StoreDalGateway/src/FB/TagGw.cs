using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using Store.Dal;
using FirebirdSql.Data.FirebirdClient;
using System.Diagnostics;
using System.Configuration;


namespace Store.Dal.Gateway.FB
{
    /// <summary>
    /// Handles tasks related to tag handling in the Firebird database.
    /// </summary>
    public class TagGw : IDisposable
    {
        #region Privates

        /// <summary>
        /// Reference to the sql connection for firebird.
        /// </summary>
        FbConnection sqlConnection;

        /// <summary>
        /// Object used for adding tags.
        /// </summary>
        FbCommand addTagCommand;

        /// <summary>
        /// Object used for removing message tags.
        /// </summary>
        FbCommand deleteTagCommand;

        /// <summary>
        /// Object used to get a collection of tags.
        /// </summary>
        FbCommand listAllTagsCommand;

        /// <summary>
        /// Object used to fetch all folders in given mailbox(s).
        /// </summary>
        FbCommand listAllFoldersCommand;

        /// <summary>
        /// Object used for getting tag information.
        /// </summary>
        FbCommand getTagInfoCommand;

        /// <summary>
        /// Object used for getting the tag collection.
        /// </summary>
        FbCommand getTagsCommand;

        /// <summary>
        /// Object used for renaming a tag.
        /// </summary>
        FbCommand renameTagSqlCommand;

        /// <summary>
        /// Holds the command timeout in seconds.
        /// </summary>
        int commandTimeout;

        /// <summary>
        /// Object initialization flag.
        /// </summary>
        bool disposed;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor for the TagGw class.
        /// </summary>
        public TagGw()
        {
            // No connection is set here. Each Prepare method calls CreateCommand on the
            // connection, so every gateway method throws on an instance built with this
            // constructor.
            this.sqlConnection = null;
        }

        /// <summary>
        /// Constructor for the TagGw class.
        /// </summary>
        /// <param name="connection">A valid connection for the database.</param>
        public TagGw(FbConnection connection)
        {
            // A missing or unparsable "CommandTimeout" setting leaves timeOut at 0 after TryParse.
            // Zero and negative values both fall back to 120 seconds.
            int timeOut = 0;
            int.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out timeOut);
            if (timeOut <= 0) timeOut = 120;
            Init(connection, timeOut);
        }

        /// <summary>
        /// Constructor for the TagGw class.
        /// </summary>
        /// <param name="connection">A valid connection for the database.</param>
        /// <param name="commandTimeout">A custom timeout period for the database commands executed.</param>
        public TagGw(FbConnection connection, int commandTimeout)
        {
            // This timeout is applied to every command as given, with no range check.
            Init(connection, commandTimeout);
        }

        /// <summary>
        /// Instantiates basic properties of this object.
        /// </summary>
        /// <param name="connection">A valid connection for the database.</param>
        /// <param name="commandTimeout">A custom timeout period for the database commands executed.</param>
        void Init(FbConnection connection, int commandTimeout)
        {
            this.sqlConnection = connection;
            this.commandTimeout = commandTimeout;
        }

        /// <summary>
        /// Basic destructor for the TagGw class.
        /// </summary>
        ~TagGw()
        {
            // The finalizer passes false so that the command objects are left alone, because they
            // may already have been finalized themselves.
            Dispose(false);
        }


        #endregion

        #region Privates

        #region Input Command Generation

        /// <summary>
        /// Prepares the firebird SQL command for adding a tag to a message.
        /// </summary>
        /// <param name="fullAccess">Flag that indicates whether the add operation will be executed with the admin account.</param>
        /// <returns>The firebird SQL command for adding a tag to a message.</returns>
        FbCommand PrepareAddTagCommand(bool fullAccess)
        {
            // The command object is cached in a field and built only when this condition holds.
            // Otherwise the cached instance is returned with its parameter values from the
            // previous call still set, so callers must assign every parameter they rely on. The
            // same pattern is used by every Prepare method below.
            if (addTagCommand == null
                || (addTagCommand.CommandText.CompareTo("ADDTAG") != 0 && fullAccess == false)
                || (addTagCommand.CommandText.CompareTo("ADDTAGFA") != 0 && fullAccess == true))
            {
                addTagCommand = sqlConnection.CreateCommand();
                // The hash parameter is added first in both modes, so the parameters that follow
                // have the same positions whether the full-access or the restricted procedure is
                // used.
                if (fullAccess == true)
                {
                    addTagCommand.CommandText = "ADDTAGFA";
                    addTagCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    addTagCommand.CommandText = "ADDTAG";
                    // The declared size of 7000 is also the limit callers pass to Globals.Truncate
                    // when they fill this parameter.
                    addTagCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }
                addTagCommand.CommandType = System.Data.CommandType.StoredProcedure;
                addTagCommand.CommandTimeout = commandTimeout;
                addTagCommand.Parameters.Add("@TAGID", FbDbType.Integer);
                addTagCommand.Parameters.Add("@USERGUID", FbDbType.VarChar, 255);
                addTagCommand.Parameters.Add("@USERHASH", FbDbType.BigInt);
                addTagCommand.Parameters.Add("@USERNAME", FbDbType.VarChar, 255);
                addTagCommand.Parameters.Add("@TAGTYPE", FbDbType.SmallInt);
                addTagCommand.Parameters.Add("@TAGNAME", FbDbType.VarChar, 100);
                addTagCommand.Parameters.Add("@TAGVALUE", FbDbType.VarChar, 500);
                // This must stay nullable because AddTag sends DBNull when no tag ID is given.
                addTagCommand.Parameters["@TAGID"].IsNullable = true;
                // Text parameters are sent with the Unicode charset so that names and values
                // outside a single-byte charset reach the procedure unchanged.
                addTagCommand.Parameters["@USERGUID"].Charset = FbCharset.Utf8;
                addTagCommand.Parameters["@USERNAME"].Charset = FbCharset.Utf8;
                addTagCommand.Parameters["@TAGNAME"].Charset = FbCharset.Utf8;
                addTagCommand.Parameters["@TAGVALUE"].Charset = FbCharset.Utf8;
            }
            return addTagCommand;
        }

        /// <summary>
        /// Prepares the firebird SQL command for deleting a message tag.
        /// </summary>
        /// <param name="fullAccess">Flag that indicates whether the delete operation will be executed with the admin account.</param>
        /// <returns>The firebird SQL command for deleting a message tag.</returns>
        FbCommand PrepareDeleteTagCommand(bool fullAccess)
        {
            if (deleteTagCommand == null
                || (deleteTagCommand.CommandText.CompareTo("DELETETAG") != 0 && fullAccess == false)
                || (deleteTagCommand.CommandText.CompareTo("DELETETAGFA") != 0 && fullAccess == true))
            {
                deleteTagCommand = sqlConnection.CreateCommand();
                if (fullAccess == true)
                {
                    deleteTagCommand.CommandText = "DELETETAGFA";
                    deleteTagCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    deleteTagCommand.CommandText = "DELETETAG";
                    deleteTagCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }
                deleteTagCommand.CommandType = System.Data.CommandType.StoredProcedure;
                deleteTagCommand.CommandTimeout = commandTimeout;
                deleteTagCommand.Parameters.Add("@TAGID", FbDbType.Integer);
            }
            return deleteTagCommand;
        }

        /// <summary>
        /// Prepares the firebird SQL command for listing all det message tags.
        /// </summary>
        /// <param name="fullAccess">Flag that indicates whether the list all operation will be executed with the admin account.</param>
        /// <returns>The firebird SQL command for listing all message tags.</returns>
        FbCommand PrepareListAllTagCommand(bool fullAccess)
        {
            if (listAllTagsCommand == null
                || (listAllTagsCommand.CommandText.CompareTo("GETUSERTAGS") != 0 && fullAccess == false)
                || (listAllTagsCommand.CommandText.CompareTo("GETUSERTAGSFA") != 0 && fullAccess == true))
            {
                listAllTagsCommand = sqlConnection.CreateCommand();
                if (fullAccess == true)
                {
                    listAllTagsCommand.CommandText = "GETUSERTAGSFA";
                    listAllTagsCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    listAllTagsCommand.CommandText = "GETUSERTAGS";
                    listAllTagsCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }
                listAllTagsCommand.CommandType = System.Data.CommandType.StoredProcedure;
                listAllTagsCommand.CommandTimeout = commandTimeout;
                listAllTagsCommand.Parameters.Add("@USERGUID", FbDbType.VarChar, 255);
                listAllTagsCommand.Parameters.Add("@TAGTYPE", FbDbType.SmallInt);
                listAllTagsCommand.Parameters["@USERGUID"].Charset = FbCharset.Utf8;
            }
            return listAllTagsCommand;
        }

        /// <summary>
        /// Prepares the command that lists folders. It uses the full-access procedure with a single
        /// hash, or the restricted procedure with a hash list, and takes the user guid as a Unicode
        /// parameter.
        /// </summary>
        FbCommand PrepareListAllFoldersCommand(bool fullAccess)
        {
            if (listAllFoldersCommand == null
                || (listAllFoldersCommand.CommandText.CompareTo("GETUSERFOLDERS") != 0 && fullAccess == false)
                || (listAllFoldersCommand.CommandText.CompareTo("GETUSERFOLDERSFA") != 0 && fullAccess == true))
            {
                listAllFoldersCommand = sqlConnection.CreateCommand();
                if (fullAccess == true)
                {
                    listAllFoldersCommand.CommandText = "GETUSERFOLDERSFA";
                    listAllFoldersCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    listAllFoldersCommand.CommandText = "GETUSERFOLDERS";
                    listAllFoldersCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }
                listAllFoldersCommand.CommandType = System.Data.CommandType.StoredProcedure;
                listAllFoldersCommand.CommandTimeout = commandTimeout;
                listAllFoldersCommand.Parameters.Add("@USERGUID", FbDbType.VarChar, 255);
                listAllFoldersCommand.Parameters["@USERGUID"].Charset = FbCharset.Utf8;
            }
            return listAllFoldersCommand;
        }

        /// <summary>
        /// Prepares the firebird SQL command for getting the details of a message tag.
        /// </summary>
        /// <param name="fullAccess">Flag that indicates whether the requested information will be fetched with the admin account.</param>
        /// <returns>The firebird SQL command for getting the details of a message tag.</returns>
        FbCommand PrepareGetTagInfoCommand(bool fullAccess)
        {
            if (getTagInfoCommand == null
                || (getTagInfoCommand.CommandText.CompareTo("GETTAGINFO") != 0 && fullAccess == false)
                || (getTagInfoCommand.CommandText.CompareTo("GETTAGINFOFA") != 0 && fullAccess == true))
            {
                getTagInfoCommand = sqlConnection.CreateCommand();
                if (fullAccess == true)
                {
                    getTagInfoCommand.CommandText = "GETTAGINFOFA";
                    getTagInfoCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    getTagInfoCommand.CommandText = "GETTAGINFO";
                    getTagInfoCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }
                getTagInfoCommand.CommandType = System.Data.CommandType.StoredProcedure;
                getTagInfoCommand.CommandTimeout = commandTimeout;
                getTagInfoCommand.Parameters.Add("@TAGID", FbDbType.Integer);
            }
            return getTagInfoCommand;
        }

        /// <summary>
        /// Prepares the firebird SQL command for getting the tags associated with an email message.
        /// </summary>
        /// <param name="fullAccess">Flag that indicates whether the tags fetching will be executed with the admin account.</param>
        /// <returns>The firebird SQL command for getting the tags related to an email message.</returns>
        FbCommand PrepareGetTagCollection(bool fullAccess)
        {
            if (getTagsCommand == null
                || (getTagsCommand.CommandText.CompareTo("GETEMAILMESSAGETAGS") != 0 && fullAccess == false)
                || (getTagsCommand.CommandText.CompareTo("GETEMAILMESSAGETAGSFA") != 0 && fullAccess == true))
            {
                getTagsCommand = sqlConnection.CreateCommand();
                if (fullAccess == true)
                {
                    getTagsCommand.CommandText = "GETEMAILMESSAGETAGSFA";
                    getTagsCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    getTagsCommand.CommandText = "GETEMAILMESSAGETAGS";
                    getTagsCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }
                getTagsCommand.CommandType = System.Data.CommandType.StoredProcedure;
                getTagsCommand.CommandTimeout = commandTimeout;
                getTagsCommand.Parameters.Add("@ID", FbDbType.Integer);
            }
            return getTagsCommand;
        }

        /// <summary>
        /// Prepares the command that changes the type, name and value of an existing tag, in either
        /// full-access or restricted form.
        /// </summary>
        FbCommand PrepareRenameMessageTag(bool fullAccess)
        {
            if (renameTagSqlCommand == null
                || (renameTagSqlCommand.CommandText.CompareTo("RENAMETAG") != 0 && fullAccess == false)
                || (renameTagSqlCommand.CommandText.CompareTo("RENAMETAGFA") != 0 && fullAccess == true))
            {
                renameTagSqlCommand = sqlConnection.CreateCommand();
                if (fullAccess == true)
                {
                    renameTagSqlCommand.CommandText = "RENAMETAGFA";
                    renameTagSqlCommand.Parameters.Add("@HASH", FbDbType.BigInt);
                }
                else
                {
                    renameTagSqlCommand.CommandText = "RENAMETAG";
                    renameTagSqlCommand.Parameters.Add("@HASHLIST", FbDbType.VarChar, 7000);
                }
                renameTagSqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                renameTagSqlCommand.CommandTimeout = commandTimeout;
                renameTagSqlCommand.Parameters.Add("@TAGID", FbDbType.Integer);
                renameTagSqlCommand.Parameters.Add("@TAGTYPE", FbDbType.SmallInt);
                renameTagSqlCommand.Parameters.Add("@TAGNAME", FbDbType.VarChar, 100);
                renameTagSqlCommand.Parameters.Add("@TAGVALUE", FbDbType.VarChar, 500);
                renameTagSqlCommand.Parameters["@TAGNAME"].Charset = FbCharset.Utf8;
                renameTagSqlCommand.Parameters["@TAGVALUE"].Charset = FbCharset.Utf8;
            }
            return renameTagSqlCommand;
        }

        #endregion

        /// <summary>
        /// Performs the specific tasks to dispose unmanaged resourced used by this object.
        /// </summary>
        /// <param name="disposing">Value that indicates whether the unmanaged resources should be freed up.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the cached commands are disposed. The connection came from the caller and stays
            // open under the caller's ownership.
            if (disposing)
            {
                if (addTagCommand != null)
                    addTagCommand.Dispose();
                if (deleteTagCommand != null)
                    deleteTagCommand.Dispose();
                if (listAllTagsCommand != null)
                    listAllTagsCommand.Dispose();
                if (listAllFoldersCommand != null)
                    listAllFoldersCommand.Dispose();
                if (getTagInfoCommand != null)
                    getTagInfoCommand.Dispose();
                if (getTagsCommand != null)
                    getTagsCommand.Dispose();
                if (renameTagSqlCommand != null)
                    renameTagSqlCommand.Dispose();
            }
        }

        /// <summary>
        /// Reads rows carrying the TAG_ID, TAG_TYPE, TAG_NAME and TAG_VALUE columns. The returned
        /// tags and tagIds are parallel arrays: tagIds[i] is the ID of tags[i]. A reader with no
        /// rows gives two empty arrays, not null. Name and value are read without a null check, so
        /// the procedure must not return NULL in those columns.
        /// </summary>
        internal static Tag[] GetTags(FbDataReader reader, out int[] tagIds)
        {
            List<Tag> tags = new List<Tag>();
            List<int> ids = new List<int>();
            if (reader.HasRows)
            {
                // Ordinals are resolved once before the loop and reused for every row.
                int idIndex = reader.GetOrdinal("TAG_ID");
                int typeIndex = reader.GetOrdinal("TAG_TYPE");
                int nameIndex = reader.GetOrdinal("TAG_NAME");
                int valueIndex = reader.GetOrdinal("TAG_VALUE");
                while (reader.Read())
                {
                    ids.Add(reader.GetInt32(idIndex));
                    tags.Add(new Tag((TagType)reader.GetInt16(typeIndex), reader.GetString(nameIndex), reader.GetString(valueIndex)));
                }
            }
            tagIds = ids.ToArray();
            return tags.ToArray();
        }

        /// <summary>
        /// The column names differ from those in GetTagOwnerCollections. Each reader helper must be
        /// paired with the procedure that returns its own column set.
        /// </summary>
        internal static Folder[] GetFolders(FbDataReader reader)
        {
            List<Folder> folders = new List<Folder>();
            if (reader.HasRows)
            {
                int idIndex = reader.GetOrdinal("FOLDER_ID");
                int nameIndex = reader.GetOrdinal("TAG_NAME");
                int valueIndex = reader.GetOrdinal("TAG_VALUE");
                int dateIndex = reader.GetOrdinal("FOLDER_DATE");
                while (reader.Read())
                {
                    // The folder ID is read as a string and trimmed, so trailing padding in the
                    // returned value is removed before it reaches the Folder.
                    folders.Add(new Folder(reader.GetString(idIndex).Trim(),
                        reader.GetString(nameIndex),
                        reader.GetString(valueIndex),
                        reader.GetDateTime(dateIndex)));
                }
            }
            // An empty reader gives an empty array, never null.
            return folders.ToArray();
        }

        #endregion

        #region Gateway Methods

        /// <summary>
        /// Gets a collection of tags for a given community message.
        /// </summary>
        /// <param name="messageId">The ID of the community message.</param>
        /// <param name="tokens">A collection of Ada tokens proclaiming the identity of the caller.</param>
        /// <param name="fullAccess">Flag that indicates whether the call will happen in administrative context.</param>
        /// <returns>An array of tag owner objects.</returns>
        internal TagOwner[] GetTagsCollection(int messageId, BradaTro.Ada.Security.AdaToken[] tokens, bool fullAccess)
        {
            FbCommand command = PrepareGetTagCollection(fullAccess);
            List<TagOwner> tags = new List<TagOwner>();

            if (fullAccess == true)
            {
                // In full-access mode only the first token is used. A null or empty tokens array
                // throws here before anything is sent to the database.
                command.Parameters["@HASH"].Value = tokens[0].ToInt64();
            }
            else
            {
                // In restricted mode all tokens are joined into one hash list and passed through
                // Globals.Truncate with the parameter's declared size of 7000.
                command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
            }
            command.Parameters["@ID"].Value = messageId;
            using (FbDataReader reader = command.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    // This procedure returns column names without underscores, unlike the TAG_*
                    // columns read by GetTags.
                    int ownerIndex = reader.GetOrdinal("USERGUID");
                    int typeIndex = reader.GetOrdinal("TAGTYPE");
                    int nameIndex = reader.GetOrdinal("TAGNAME");
                    int valueIndex = reader.GetOrdinal("TAGVALUE");
                    while (reader.Read())
                    {
                        TagOwner to = new TagOwner(reader.GetString(ownerIndex)
                            , new Tag((TagType)reader.GetInt16(typeIndex)
                            , reader.GetString(nameIndex)
                            , reader.GetString(valueIndex)));
                        tags.Add(to);
                    }
                }
            }
            // An empty result gives an empty array, never null.
            return tags.ToArray();
        }

        /// <summary>
        /// Associates a given tag with a given message.
        /// </summary>
        /// <param name="tagId">The ID of the tag to be added, if any. Send the value as null if the tag should be added as new.</param>
        /// <param name="tagOwner">The tag owner object which describes the tag to be added to the message.</param>
        /// <param name="userHash">The hash of the caller.</param>
        /// <param name="userName">The name of the caller.</param>
        /// <param name="tokens">A collection of Ada tokens proclaiming the identity of the caller.</param>
        /// <param name="fullAccess">Flag that indicates whether the call will be made in administrative context.</param>
        /// <param name="transaction">A valid instance of a transaction object, if any.</param>
        /// <returns>The ID of the tag; an exception is thrown if no ID is returned.</returns>
        public int AddTag(int? tagId, TagOwner tagOwner, long userHash, string userName, BradaTro.Ada.Security.AdaToken[] tokens, bool fullAccess, FbTransaction transaction)
        {
            FbCommand command = PrepareAddTagCommand(fullAccess);
            if (transaction != null) command.Transaction = transaction;
            if (fullAccess == true)
            {
                command.Parameters["@HASH"].Value = tokens[0].ToInt64();
            }
            else
            {
                command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
            }

            // A null tagId is sent as a database NULL, which the procedure receives for a tag to
            // be added as new.
            if (tagId.HasValue == true)
                command.Parameters["@TAGID"].Value = tagId.Value;
            else
                command.Parameters["@TAGID"].Value = DBNull.Value;

            //in the database, tags can belong to user guids(and their parent group hierarchy) or to message / actor guids (and their parent account/email/contact)
            //so pass hash of current user to be also saved in the database
            command.Parameters["@USERGUID"].Value = tagOwner.OwnerGuid;
            command.Parameters["@USERHASH"].Value = userHash;
            command.Parameters["@USERNAME"].Value = userName;
            // The enum is narrowed to short to match the SmallInt parameter.
            command.Parameters["@TAGTYPE"].Value = (short)tagOwner.TagDetails.Type;
            // Name and value are passed through Globals.Truncate with the declared sizes of 100
            // and 500.
            command.Parameters["@TAGNAME"].Value = Globals.Truncate(tagOwner.TagDetails.Name, command.Parameters["@TAGNAME"].Size);
            command.Parameters["@TAGVALUE"].Value = Globals.Truncate(tagOwner.TagDetails.Value, command.Parameters["@TAGVALUE"].Size);
            var result = command.ExecuteScalar();
            // A missing result and a database NULL are both treated as failure and turned into an
            // exception. Any other scalar goes through Convert.ToInt32, which accepts any numeric
            // type and throws if the value is out of the Int32 range.
            if (result != DBNull.Value && result != null)
                return Convert.ToInt32(result);
            throw new Exception("Invalid userGuid for tagId");
        }

        /// <summary>
        /// Associates one or several tags to a given message.
        /// </summary>
        /// <param name="tagOwners">The tag owners to be added to the given message.</param>
        /// <param name="tokens">A collection of Ada tokens proclaiming the identity of the caller.</param>
        /// <param name="fullAccess">Flag that indicates whether the call will be made in administrative context.</param>
        /// <param name="transaction">A valid instance of a transaction object, if any.</param>
        public void AddTags(TagOwner[] tagOwners, BradaTro.Ada.Security.AdaToken[] tokens, bool fullAccess, FbTransaction transaction)
        {
            // A null array only writes a trace warning and runs nothing. An empty array runs no
            // command.
            if (tagOwners != null)
            {
                FbCommand command = PrepareAddTagCommand(fullAccess);
                if (transaction != null) command.Transaction = transaction;
                // The hash or hash list is set once before the loop and is shared by every tag
                // added in this call.
                if (fullAccess == true)
                {
                    command.Parameters["@HASH"].Value = tokens[0].ToInt64();
                }
                else
                {
                    command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
                }
                // Each owner is sent with its own ExecuteNonQuery. The rows commit together only
                // when a transaction is supplied.
                for (int i = 0; i < tagOwners.Length; i++)
                {
                    command.Parameters["@TAGID"].Value = DBNull.Value;
                    command.Parameters["@USERGUID"].Value = tagOwners[i].OwnerGuid;
                    command.Parameters["@USERHASH"].Value = DBNull.Value;
                    command.Parameters["@USERNAME"].Value = DBNull.Value;
                    command.Parameters["@TAGTYPE"].Value = (short)tagOwners[i].TagDetails.Type;
                    command.Parameters["@TAGNAME"].Value = tagOwners[i].TagDetails.Name;
                    command.Parameters["@TAGVALUE"].Value = tagOwners[i].TagDetails.Value;
                    command.ExecuteNonQuery();
                }
            }
            else
            {
                Trace.WriteLine("warning: (Fb) AddTags() - no tag details/owners are specified", "EmailMessageGateway");
            }
        }

        /// <summary>
        /// Dissociates the given tag from the community message it is coupled with.
        /// </summary>
        /// <param name="tagId">The ID of the tag to be removed.</param>
        /// <param name="tokens">A collection of Ada tokens proclaiming the identity of the caller.</param>
        /// <param name="fullAccess">Flag that indicates whether the call will be made in administrative context.</param>
        /// <param name="transaction">A valid instance of a transaction object, if any.</param>
        /// <returns>The number of tag rows dissociations, if call succeeds, -1 otherwise.</returns>
        public int DeleteTag(int tagId, BradaTro.Ada.Security.AdaToken[] tokens, bool fullAccess, FbTransaction transaction)
        {
            FbCommand command = PrepareDeleteTagCommand(fullAccess);
            if (transaction != null) command.Transaction = transaction;
            if (fullAccess == true)
            {
                command.Parameters["@HASH"].Value = tokens[0].ToInt64();
            }
            else
            {
                command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
            }
            command.Parameters["@TAGID"].Value = tagId;

            // The result is unboxed straight to int, so the procedure must return a 32-bit
            // integer. A null result, DBNull or a boxed value of any other numeric type, such as a
            // long, makes this cast throw instead of returning a count.
            return (int)command.ExecuteScalar();
        }

        /// <summary>
        /// Changes the details of an existing tag.
        /// </summary>
        /// <param name="tagId">The ID of the tag to rename.</param>
        /// <param name="newTag">The new details of the tag.</param>
        /// <param name="tokens">A collection of Ada tokens proclaiming the identity of the caller.</param>
        /// <param name="fullAccess">Flag that indicates whether the call will be made in administrative context.</param>
        public void RenameTag(int tagId, Tag newTag, BradaTro.Ada.Security.AdaToken[] tokens, bool fullAccess)
        {
            // This method takes no transaction argument and never assigns one.
            FbCommand command = PrepareRenameMessageTag(fullAccess);
            if (fullAccess == true)
            {
                command.Parameters["@HASH"].Value = tokens[0].ToInt64();
            }
            else
            {
                command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
            }
            command.Parameters["@TAGID"].Value = tagId;
            command.Parameters["@TAGTYPE"].Value = (short)newTag.Type;
            // Name and value are passed through Globals.Truncate with the declared sizes of 100
            // and 500.
            command.Parameters["@TAGNAME"].Value = Globals.Truncate(newTag.Name, command.Parameters["@TAGNAME"].Size);
            command.Parameters["@TAGVALUE"].Value = Globals.Truncate(newTag.Value, command.Parameters["@TAGVALUE"].Size);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Gets a list of all tags for the caller in the given or any available mailboxes.
        /// </summary>
        /// <param name="userGuid">The guid associated with the tag.</param>
        /// <param name="tagType">The type of the tag for which to fetch the tag details.</param>
        /// <param name="tokens">A collection of Ada tokens proclaiming the identity of the caller.</param>
        /// <param name="fullAccess">Flag that indicates whether the call will be made in administrative context.</param>
        /// <param name="tagIds">Out parameter that will be filled with tag IDs matching respective tags.</param>
        /// <returns>A list of tag details as requested, if any.</returns>
        public Tag[] ListAllTags(string userGuid, TagType tagType, BradaTro.Ada.Security.AdaToken[] tokens, bool fullAccess, out int[] tagIds)
        {
            // The out array is filled inside GetTags, in step with the returned tags.
            Tag[] retVal = null;
            FbCommand command = PrepareListAllTagCommand(fullAccess);
            if (fullAccess == true)
            {
                command.Parameters["@HASH"].Value = tokens[0].ToInt64();
            }
            else
            {
                command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
            }
            command.Parameters["@USERGUID"].Value = userGuid;
            command.Parameters["@TAGTYPE"].Value = (short)tagType;
            // Both arrays are fully built before the reader is disposed at the end of this block.
            using (FbDataReader reader = command.ExecuteReader())
            {
                // tagIds[i] holds the ID of retVal[i].
                retVal = GetTags(reader, out tagIds);
            }
            return retVal;
        }

        /// <summary>
        /// Gets a list of all folders for the caller in the given or any available mailboxes.
        /// </summary>
        /// <param name="userGuid">The guid associated with the folders.</param>
        /// <param name="tokens">A collection of Ada tokens proclaiming the identity of the caller.</param>
        /// <param name="fullAccess">Flag that indicates whether the call will be made in administrative context.</param>
        /// <returns>A list of folders as requested, if any.</returns>
        public Folder[] ListAllFolders(string userGuid, BradaTro.Ada.Security.AdaToken[] tokens, bool fullAccess)
        {
            Folder[] retVal = null;
            FbCommand command = PrepareListAllFoldersCommand(fullAccess);
            if (fullAccess == true)
            {
                command.Parameters["@HASH"].Value = tokens[0].ToInt64();
            }
            else
            {
                command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
            }
            command.Parameters["@USERGUID"].Value = userGuid;
            // The reader is fully consumed by GetFolders before it is disposed.
            using (FbDataReader reader = command.ExecuteReader())
            {
                retVal = GetFolders(reader);
            }
            return retVal;
        }

        /// <summary>
        /// Gets the details of a given tag.
        /// </summary>
        /// <param name="tagId">The ID of the tag for which to fetch the details.</param>
        /// <param name="tokens">A collection of Ada tokens proclaiming the identity of the caller.</param>
        /// <param name="fullAccess">Flag that indicates whether the call will happen in administrative context.</param>
        /// <returns>The details of the given tag, of null if call fails.</returns>
        public Tag GetTagInfo(int tagId, BradaTro.Ada.Security.AdaToken[] tokens, bool fullAccess)
        {
            Tag retVal = null;
            FbCommand command = PrepareGetTagInfoCommand(fullAccess);
            if (fullAccess == true)
            {
                command.Parameters["@HASH"].Value = tokens[0].ToInt64();
            }
            else
            {
                command.Parameters["@HASHLIST"].Value = Globals.Truncate(Utils.TokensToHashList(tokens), command.Parameters["@HASHLIST"].Size);
            }
            command.Parameters["@TAGID"].Value = tagId;
            using (FbDataReader reader = command.ExecuteReader())
            {
                // Only the first row is read. When no row is returned the result is null.
                if (reader.Read())
                {
                    retVal = new Tag((TagType)reader.GetInt16(reader.GetOrdinal("TAGTYPE")), reader.GetString(reader.GetOrdinal("TAGNAME")), reader.GetString(reader.GetOrdinal("TAGVALUE")));
                }
            }
            return retVal;
        }

        #region Static Utility Methods

        /// <summary>
        /// Gets the tags and tag owners associated with a collection of messages.
        /// </summary>
        /// <param name="reader">An instance of a FbDataReader class currently pointing to the dataset returned by a relevant command.</param>
        /// <returns>A collection of TagOwner instances.</returns>
        public static TagOwner[] GetTagOwnerCollection(FbDataReader reader)
        {
            // The reader must be positioned on a result set with USERGUID, TAGTYPE, TAGNAME and
            // TAGVALUE columns. All its rows are consumed. A reader with no rows gives an empty
            // array.
            List<TagOwner> retVal = new List<TagOwner>();
            if (reader.HasRows)
            {
                int index = reader.GetOrdinal("USERGUID");
                int catIndex = reader.GetOrdinal("TAGTYPE");
                int tagIndex = reader.GetOrdinal("TAGNAME");
                int tagValue = reader.GetOrdinal("TAGVALUE");
                while (reader.Read())
                {
                    var to = new TagOwner(reader.GetString(index),
                        new Tag((TagType)reader.GetInt16(catIndex), reader.GetString(tagIndex), reader.GetString(tagValue)));
                    retVal.Add(to);
                }
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// Builds a map from message ID to the tag owners of that message from one result set. It
        /// needs the ID, USERGUID, TAGTYPE, TAGNAME, TAGVALUE and FOLDERID columns. A reader with
        /// no rows gives an empty dictionary.
        /// </summary>
        public static SortedDictionary<long, List<TagOwner>> GetTagOwnerCollections(FbDataReader reader)
        {
            var retVal = new SortedDictionary<long, List<TagOwner>>();
            if (reader.HasRows)
            {
                int idIdx = reader.GetOrdinal("ID");
                int guidIdx = reader.GetOrdinal("USERGUID");
                int catIndex = reader.GetOrdinal("TAGTYPE");
                int nameIdx = reader.GetOrdinal("TAGNAME");
                int valIdx = reader.GetOrdinal("TAGVALUE");
                int folderIdx = reader.GetOrdinal("FOLDERID");
                while (reader.Read())
                {
                    // A NULL folder ID becomes an empty string. Any other value is trimmed.
                    var to = new TagOwner(
                        reader.GetString(guidIdx),
                        new Tag((TagType)reader.GetInt16(catIndex), reader.GetString(nameIdx), reader.GetString(valIdx)),
                        reader.IsDBNull(folderIdx) ? string.Empty : reader.GetString(folderIdx).Trim()
                        );
                    // Rows are grouped by the message ID column. The key is read as Int32 and
                    // widened to long. For rows with IDs 7, 3, 7 the result is {3: [second row],
                    // 7: [first row, third row]}. Keys come out ascending, and each list keeps the
                    // order the reader returned its rows in.
                    if (!retVal.ContainsKey(reader.GetInt32(idIdx)))
                        retVal.Add(reader.GetInt32(idIdx), new List<TagOwner>());
                    retVal[reader.GetInt32(idIdx)].Add(to);
                }
            }
            return retVal;
        }
  
        #endregion

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                Dispose(true);
                // After an explicit dispose the finalizer has nothing left to do, so it is
                // suppressed.
                GC.SuppressFinalize(this);
            }
        }

        #endregion

    }
}

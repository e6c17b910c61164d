/*
 * Runs the tag stored procedures for a store over a SqlConnection that the caller supplies: add
 * (single or batch), delete, rename, list tags, list folders and read one tag. Each public
 * operation gets its command from a Prepare method, which builds it once, caches it in a field and
 * rebuilds it when the fullAccess flag no longer matches the cached procedure. The operation then
 * fills in either a single @hash taken from the first token or a @hashList built from all tokens,
 * plus its own arguments. Static parsers turn the returned readers into Tag, Folder and TagOwner
 * arrays or groups. Dispose releases the cached commands.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;
using System.Diagnostics;

using BradaTro.Ada.Security;

using Store.Dal.Elements;
using Store.Dal.Elements.Email;

namespace Store.Dal.Gateway.MsSql
{
    public class TagGw : IDisposable
    {
        /// <summary>
        /// Owned by the caller and never opened, closed or disposed here; each cached command is
        /// created from it.
        /// </summary>
        private SqlConnection sqlConnection;
        // tag mangement
        private SqlCommand addTagSqlCommand;
        /// <summary>
        /// Each command field below stays null until its Prepare method first runs, and Dispose
        /// checks for that.
        /// </summary>
        private SqlCommand deleteTagSqlCommand;
        private SqlCommand listAllTagsSqlCommand;
        private SqlCommand listAllFoldersSqlCommand;
        private SqlCommand getTagInfoSqlCommand;
        private SqlCommand renameTagSqlCommand;

        /// <summary>
        /// Copied into CommandTimeout, in seconds, on every command the Prepare methods build. It
        /// is fixed at construction, so a command that is already cached keeps the value it was
        /// built with.
        /// </summary>
        private int commandTimeout;

        
        /// <summary>
        /// Leaves the connection null and commandTimeout at zero.
        /// </summary>
        public TagGw()
        {
            sqlConnection = null;   
        }

        /// <summary>
        /// Creates a new Instance of TagGw that uses the specified SqlConnection to communicate with the store
        /// </summary>
        /// <param name="connection">connction object</param>
        public TagGw(SqlConnection connection)
        {
            // This local shadows the field, and Init copies it across. Example: "30" gives 30
            // seconds; a missing setting, "abc" or "-5" gives 120.
            int commandTimeout = 0;
            int.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out commandTimeout);
            if (commandTimeout <= 0)
                commandTimeout = 120;

            Init(connection, commandTimeout);
        }

        public TagGw(SqlConnection connection, int commandTimeout)
        {
            Init(connection, commandTimeout);
        }

        /// <summary>
        /// Shared by both connection constructors so that the connection and timeout are always
        /// assigned together.
        /// </summary>
        private void Init(SqlConnection connection, int commandTimeout)
        {
            this.sqlConnection = connection;
            this.commandTimeout = commandTimeout;
        }


        // add tag
        private SqlCommand PrepareAddTagCommand(bool fullAccess)
        {
            // The cache is rebuilt when it is empty or its procedure does not match the requested
            // mode. Example: a cached dbo.AddTag and a call with fullAccess true make
            // CompareTo("dbo.AddTagFA") non-zero, so a new command is created. Calls that
            // alternate between modes therefore rebuild the command every time.
            if (addTagSqlCommand == null
                || (addTagSqlCommand.CommandText.CompareTo("dbo.AddTagFA") != 0 && fullAccess == true) // change command
                || (addTagSqlCommand.CommandText.CompareTo("dbo.AddTag") != 0 && fullAccess == false) // change command
                )
            {
                this.addTagSqlCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    addTagSqlCommand.CommandText = "dbo.AddTagFA";
                    // Only one token parameter exists on a given command (@hash here, @hashList in
                    // the other branch), so callers must set the one that matches fullAccess or
                    // the name lookup fails.
                    addTagSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
                }
                else
                {
                    addTagSqlCommand.CommandText = "dbo.AddTag";
                    addTagSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                }

                // stored proc
                addTagSqlCommand.CommandType = CommandType.StoredProcedure;
                addTagSqlCommand.CommandTimeout = commandTimeout;
           
                // parameters
                addTagSqlCommand.Parameters.Add("@tagId", SqlDbType.Int);
                addTagSqlCommand.Parameters.Add("@userGuid", SqlDbType.NVarChar, 255);
                addTagSqlCommand.Parameters.Add("@userHash", SqlDbType.BigInt);
                addTagSqlCommand.Parameters.Add("@userName", SqlDbType.NVarChar, 255);
                addTagSqlCommand.Parameters.Add("@tagType", SqlDbType.SmallInt);
                addTagSqlCommand.Parameters.Add("@tagName", SqlDbType.NVarChar, 100);
                addTagSqlCommand.Parameters.Add("@tagValue", SqlDbType.NVarChar, 500);
                // AddTag sends DBNull when no tag id is given, and AddTags always does.
                addTagSqlCommand.Parameters["@tagId"].IsNullable = true;
            }

            return addTagSqlCommand;
        }

        // delete tag
        private SqlCommand PrepareDeleteTagCommand(bool fullAccess)
        {
            // Follows the same cache and rebuild rule as PrepareAddTagCommand. Beyond the token
            // parameter, only @tagId is bound.
            if (deleteTagSqlCommand == null
                || (deleteTagSqlCommand.CommandText.CompareTo("dbo.DeleteTagFA") != 0 && fullAccess == true) // change command
                || (deleteTagSqlCommand.CommandText.CompareTo("dbo.DeleteTag") != 0 && fullAccess == false) // change command
                )
            {
                this.deleteTagSqlCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    deleteTagSqlCommand.CommandText = "dbo.DeleteTagFA";
                    deleteTagSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
                }
                else
                {
                    deleteTagSqlCommand.CommandText = "dbo.DeleteTag";
                    deleteTagSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                }

                // stored proc
                deleteTagSqlCommand.CommandType = CommandType.StoredProcedure;
                deleteTagSqlCommand.CommandTimeout = commandTimeout;
           
                // tagId
                deleteTagSqlCommand.Parameters.Add("@tagId", SqlDbType.Int);
            }

            return deleteTagSqlCommand;
        }

        // list all tags
        private SqlCommand PrepareListAllTagCommand(bool fullAccess)
        {
            // Same cache and rebuild rule; the extra arguments are @userGuid and @tagType, filled
            // in by ListAllTags.
            if (listAllTagsSqlCommand == null
                || (listAllTagsSqlCommand.CommandText.CompareTo("dbo.GetUserTagsFA") != 0 && fullAccess == true) // change command
                || (listAllTagsSqlCommand.CommandText.CompareTo("dbo.GetUserTags") != 0 && fullAccess == false) // change command
                )
            {
                this.listAllTagsSqlCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    listAllTagsSqlCommand.CommandText = "dbo.GetUserTagsFA";
                    listAllTagsSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
                }
                else
                {
                    listAllTagsSqlCommand.CommandText = "dbo.GetUserTags";
                    listAllTagsSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                }

                // stored proc
                listAllTagsSqlCommand.CommandType = CommandType.StoredProcedure;
                listAllTagsSqlCommand.CommandTimeout = commandTimeout;
          
                // @userGuid
                listAllTagsSqlCommand.Parameters.Add("@userGuid", SqlDbType.NVarChar, 255);

                // @tagType
                listAllTagsSqlCommand.Parameters.Add("@tagType", SqlDbType.SmallInt);
            }

            return listAllTagsSqlCommand;
        }

        // list all folders
        private SqlCommand PrepareListAllFoldersCommand(bool fullAccess)
        {
            // Same cache and rebuild rule; only @userGuid is added beyond the token parameter.
            if (listAllFoldersSqlCommand == null
                || (listAllFoldersSqlCommand.CommandText.CompareTo("dbo.GetUserFoldersFA") != 0 && fullAccess == true) // change command
                || (listAllFoldersSqlCommand.CommandText.CompareTo("dbo.GetUserFolders") != 0 && fullAccess == false) // change command
                )
            {
                this.listAllFoldersSqlCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    listAllFoldersSqlCommand.CommandText = "dbo.GetUserFoldersFA";
                    listAllFoldersSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
                }
                else
                {
                    listAllFoldersSqlCommand.CommandText = "dbo.GetUserFolders";
                    listAllFoldersSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                }

                // stored proc
                listAllFoldersSqlCommand.CommandType = CommandType.StoredProcedure;
                listAllFoldersSqlCommand.CommandTimeout = commandTimeout;
          
                // @userGuid
                listAllFoldersSqlCommand.Parameters.Add("@userGuid", SqlDbType.NVarChar, 255);
            }

            return listAllFoldersSqlCommand;
        }

        // get tag info
        private SqlCommand PrepareGetTagInfoCommand(bool fullAccess)
        {
            // Same cache and rebuild rule; GetTagInfo binds @tagId and reads the first row.
            if (getTagInfoSqlCommand == null
                || (getTagInfoSqlCommand.CommandText.CompareTo("dbo.GetTagInfoFA") != 0 && fullAccess == true) // change command
                || (getTagInfoSqlCommand.CommandText.CompareTo("dbo.GetTagInfo") != 0 && fullAccess == false) // change command
                )
            {
                this.getTagInfoSqlCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    getTagInfoSqlCommand.CommandText = "dbo.GetTagInfoFA";
                    getTagInfoSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
                }
                else
                {
                    getTagInfoSqlCommand.CommandText = "dbo.GetTagInfo";
                    getTagInfoSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                }

                // stored proc
                getTagInfoSqlCommand.CommandType = CommandType.StoredProcedure;
                getTagInfoSqlCommand.CommandTimeout = commandTimeout;
          
                // tagId
                getTagInfoSqlCommand.Parameters.Add("@tagId", SqlDbType.Int);
            }

            return getTagInfoSqlCommand;
        }

        // rename
        private SqlCommand PrepareRenameMessageTag(bool fullAccess)
        {
            // Same cache and rebuild rule. Type, name and value are bound together, so a rename
            // always replaces all three details.
            if (renameTagSqlCommand == null
                || (renameTagSqlCommand.CommandText.CompareTo("dbo.RenameTagFA") != 0 && fullAccess == true) // change command
                || (renameTagSqlCommand.CommandText.CompareTo("dbo.RenameTag") != 0 && fullAccess == false) // change command
                )
            {
                this.renameTagSqlCommand = sqlConnection.CreateCommand();

                if (fullAccess)
                {
                    renameTagSqlCommand.CommandText = "dbo.RenameTagFA";
                    renameTagSqlCommand.Parameters.Add("@hash", SqlDbType.BigInt);
                }
                else
                {
                    renameTagSqlCommand.CommandText = "dbo.RenameTag";
                    renameTagSqlCommand.Parameters.Add("@hashList", SqlDbType.VarChar, 7000);
                }

                // stored proc
                renameTagSqlCommand.CommandType = CommandType.StoredProcedure;
                renameTagSqlCommand.CommandTimeout = commandTimeout;
                
                // @tagId
                renameTagSqlCommand.Parameters.Add("@tagId", SqlDbType.Int);
				
				// tag details
				renameTagSqlCommand.Parameters.Add("@tagType", SqlDbType.SmallInt);
                renameTagSqlCommand.Parameters.Add("@tagName", SqlDbType.NVarChar, 100);
                renameTagSqlCommand.Parameters.Add("@tagValue", SqlDbType.NVarChar, 500);
            }

            return renameTagSqlCommand;
        }

        // parser
        internal static Tag[] GetTags(SqlDataReader reader, out int[] tagIds)
        {
            // The two lists grow in step, so tagIds[i] is the database id of the returned tag at
            // index i. A reader with no rows yields two empty arrays, not null.
            List<Tag> resultList = new List<Tag>();
            List<int> tagIdsList = new List<int>();

            if (reader.HasRows)
            {
                // Column positions are looked up once before the loop and reused for every row. A
                // result set without these column names makes GetOrdinal throw.
                int IDid = reader.GetOrdinal("tagId");
                int TYPEid = reader.GetOrdinal("tagType");
                int NAMEid = reader.GetOrdinal("tagName");
                int VALUEid = reader.GetOrdinal("tagValue");

                while (reader.Read())
                {
                    tagIdsList.Add(reader.GetInt32(IDid));
                    resultList.Add(
                        new Tag((TagType)reader.GetInt16(TYPEid),
                        reader.GetString(NAMEid), reader.GetString(VALUEid)));
                }
            }

            tagIds = tagIdsList.ToArray();
            return resultList.ToArray();
        }

        // parser
        internal static Folder[] GetFolders(SqlDataReader reader)
        {
            List<Folder> resultList = new List<Folder>();
            if (reader.HasRows)
            {
                int tagKeyId = reader.GetOrdinal("containerKey");
                int tagNameId = reader.GetOrdinal("tagName");
                int tagValueId = reader.GetOrdinal("tagValue");
                int folderDateId = reader.GetOrdinal("folderDate");

                while (reader.Read())
                {
                    resultList.Add(
                        new Folder(
                            Encoding.UTF8.GetString((byte[])reader.GetValue(tagKeyId)).TrimEnd(new char[] { '\0' }),
                            reader.GetString(tagNameId),
                            reader.GetString(tagValueId),
                            reader.GetDateTime(folderDateId)));
                }
            }
            return resultList.ToArray();
        }
        #region ITagGateway Members

        /// <summary>
        /// Adds one tag for tagOwner and returns the integer that the procedure sends back as its
        /// scalar result. A null or DBNull result raises an Exception.
        /// </summary>
        public int AddTag(int? tagId, TagOwner tagOwner, long userHash, string userName, AdaToken[] tokens, bool fullAccess, SqlTransaction transaction)
        {
            SqlCommand cmd = PrepareAddTagCommand(fullAccess);
            // A null transaction leaves the cached command with whatever Transaction it was given
            // on an earlier call.
            if (transaction != null)
                cmd.Transaction = transaction;

            // In full-access mode only tokens[0] is sent, as a 64-bit value. Otherwise every token
            // goes through Utils.TokensToHashList into the 7000-character @hashList parameter.
            if (fullAccess)
                cmd.Parameters["@hash"].Value = tokens[0].ToInt64();
            else
                cmd.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);

            if (tagId != null)
                cmd.Parameters["@tagId"].Value = tagId.Value;
            else
                cmd.Parameters["@tagId"].Value = DBNull.Value;

            cmd.Parameters["@userGuid"].Value = tagOwner.OwnerGuid;
            cmd.Parameters["@userHash"].Value = userHash;
            cmd.Parameters["@userName"].Value = userName;

            cmd.Parameters["@tagType"].Value = (short)tagOwner.TagDetails.Type;
            cmd.Parameters["@tagName"].Value = tagOwner.TagDetails.Name;
            cmd.Parameters["@tagValue"].Value = tagOwner.TagDetails.Value;

            // ExecuteScalar returns the first column of the first row. Null (no rows) and DBNull
            // (a null value) both end in the exception below, and any other value is converted
            // with Convert.ToInt32.
            object result = cmd.ExecuteScalar();
            if (result != DBNull.Value && result != null)
                return Convert.ToInt32(result);
            else
                throw new Exception("Invalid userGuid for tagId");

        }

        /// <summary>
        /// Adds one tag per owner over a single command, with no return value. A null array only
        /// writes a trace warning; an empty array executes nothing and writes no warning.
        /// </summary>
        public void AddTags(TagOwner[] tagOwners, AdaToken[] tokens, bool fullAccess, SqlTransaction transaction)
        {
            if (tagOwners != null)
            {
                // add tag
                SqlCommand cmd = PrepareAddTagCommand(fullAccess);
                if (transaction != null)
                    cmd.Transaction = transaction;

                // The token parameter is set once before the loop because it is the same for every
                // owner.
                if (fullAccess)
                    cmd.Parameters["@hash"].Value = tokens[0].ToInt64();
                else
                    cmd.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);

                // adding for everyone
                for (int i = 0; i < tagOwners.Length; i++)
                {
                    // Every parameter is reassigned on each pass so that no value carries over
                    // from the previous owner. Tag id, user hash and user name are always sent as
                    // DBNull in batch mode.
                    cmd.Parameters["@tagId"].Value = DBNull.Value;
                    cmd.Parameters["@userGuid"].Value = tagOwners[i].OwnerGuid;
                    cmd.Parameters["@userHash"].Value = DBNull.Value;
                    cmd.Parameters["@userName"].Value = DBNull.Value;
                    cmd.Parameters["@tagType"].Value = (short)tagOwners[i].TagDetails.Type;
                    cmd.Parameters["@tagName"].Value = tagOwners[i].TagDetails.Name;
                    cmd.Parameters["@tagValue"].Value = tagOwners[i].TagDetails.Value;

                    cmd.ExecuteNonQuery();
                }
            }
            else
                Trace.WriteLine("warning: (MsSql) AddTags() - no tag details/owners are specified", "EmailMessageGateway");

        }

        /// <summary>
        /// Returns the procedure's scalar result cast directly to int. That cast requires the first
        /// column to come back as a non-null int.
        /// </summary>
        public int DeleteTag(int tagId, AdaToken[] tokens, bool fullAccess, SqlTransaction transaction)
        {
            SqlCommand cmd = PrepareDeleteTagCommand(fullAccess);
            if (transaction != null)
                cmd.Transaction = transaction;

            if (fullAccess)
                cmd.Parameters["@hash"].Value = tokens[0].ToInt64();
            else
                cmd.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);

            cmd.Parameters["@tagId"].Value = tagId;

            return (int)cmd.ExecuteScalar();
        }

        /// <summary>
        /// Sets the tag's type, name and value in one call. No transaction is assigned here, and no
        /// result is read.
        /// </summary>
        public void RenameTag(int tagId, Tag newTag, AdaToken[] tokens, bool fullAccess)
        {
			// create command
			SqlCommand cmd = PrepareRenameMessageTag(fullAccess);

            if (fullAccess)
                cmd.Parameters["@hash"].Value = tokens[0].ToInt64();
            else
                cmd.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);

            cmd.Parameters["@tagId"].Value = tagId;
			cmd.Parameters["@tagType"].Value = (short)newTag.Type;
            cmd.Parameters["@tagName"].Value = newTag.Name;
            cmd.Parameters["@tagValue"].Value = newTag.Value;
			
			cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the user's tags of the given type, with their database ids in tagIds at matching
        /// positions.
        /// </summary>
        public Tag[]  ListAllTags(string userGuid, TagType tagType, AdaToken[] tokens, bool fullAccess, out int[] tagIds)
        {
            Tag[] messageIds = null;

            SqlCommand cmd = PrepareListAllTagCommand(fullAccess);

            if (fullAccess)
                cmd.Parameters["@hash"].Value = tokens[0].ToInt64();
            else
                cmd.Parameters["@hashlist"].Value = Utils.TokensToHashList(tokens);

            cmd.Parameters["@tagType"].Value = (short)tagType;
            cmd.Parameters["@userGuid"].Value = userGuid;

            // The reader is disposed as soon as GetTags has consumed it, which frees the
            // connection for the next command.
            using (SqlDataReader reader = cmd.ExecuteReader())
                messageIds = GetTags(reader, out tagIds);

            return messageIds;
        }

        /// <summary>
        /// Returns the user's folders as parsed by GetFolders, or an empty array when the procedure
        /// returns no rows.
        /// </summary>
        public Folder[] ListAllFolders(string userGuid, AdaToken[] tokens, bool fullAccess)
        {
            Folder[] retVal = null;
            SqlCommand cmd = PrepareListAllFoldersCommand(fullAccess);

            if (fullAccess)
                cmd.Parameters["@hash"].Value = tokens[0].ToInt64();
            else
                cmd.Parameters["@hashlist"].Value = Utils.TokensToHashList(tokens);

            cmd.Parameters["@userGuid"].Value = userGuid;

            using (SqlDataReader reader = cmd.ExecuteReader())
                retVal = GetFolders(reader);

            return retVal;
        }
        /// <summary>
        /// Returns null when the procedure returns no row for tagId.
        /// </summary>
        public Tag GetTagInfo(int tagId, AdaToken[] tokens, bool fullAccess)
        {
            Tag result = null;

            // create sql command
            SqlCommand cmd = PrepareGetTagInfoCommand(fullAccess);

            if (fullAccess)
                cmd.Parameters["@hash"].Value = tokens[0].ToInt64();
            else
                cmd.Parameters["@hashList"].Value = Utils.TokensToHashList(tokens);

            cmd.Parameters["@tagId"].Value = tagId;

            // Only the first row is read; ordinals are looked up by name on that row.
            using (SqlDataReader reader = cmd.ExecuteReader())
                if (reader.Read())
                    result = new Tag((TagType)reader.GetInt16(reader.GetOrdinal("tagType")),
                        reader.GetString(reader.GetOrdinal("tagName")),
                        reader.GetString(reader.GetOrdinal("tagValue")));

            return result;
        }
        /// <summary>
        /// Builds one TagOwner per row from the userGuid and tag columns, in reader order; no rows
        /// gives an empty array.
        /// </summary>
        public static TagOwner[] GetTagOwnerCollection(SqlDataReader reader)
        {
            List<TagOwner> resultList = new List<TagOwner>();
            if (reader.HasRows)
            {
                int userGuidId = reader.GetOrdinal("userGuid");
                int TYPEid = reader.GetOrdinal("tagType");
                int NAMEid = reader.GetOrdinal("tagName");
                int VALUEid = reader.GetOrdinal("tagValue");

                while (reader.Read())
                {
                    TagOwner tagOwner = new TagOwner(reader.GetString(userGuidId), new Tag((TagType)reader.GetInt16(TYPEid),
                        reader.GetString(NAMEid), reader.GetString(VALUEid)));
                    resultList.Add(tagOwner);
                }
            }

            return resultList.ToArray();
        }

        /// <summary>
        /// Groups owners by the "id" column, and the SortedDictionary keeps the keys in ascending
        /// order. Example: rows (5,a), (3,b), (5,c) give {3: [b], 5: [a, c]}, with each list in
        /// reader order.
        /// </summary>
        public static SortedDictionary<long, List<TagOwner>> GetTagOwnerCollections(SqlDataReader reader)
        {
            SortedDictionary<long, List<TagOwner>> resultList = new SortedDictionary<long, List<TagOwner>>();
            if (reader.HasRows)
            {
                int tagIdOrdinal = reader.GetOrdinal("id");
                int userGuidOrdinal = reader.GetOrdinal("userGuid");
                int tagTypeOrdinal = reader.GetOrdinal("tagType");
                int tagNameOrdinal = reader.GetOrdinal("tagName");
                int tagValueOrdinal = reader.GetOrdinal("tagValue");
                int tagFolder = reader.GetOrdinal("folderId");

                while (reader.Read())
                {
                    string userGuid = reader.GetString(userGuidOrdinal);
                    Tag tag = new Tag((TagType)reader.GetInt16(tagTypeOrdinal), reader.GetString(tagNameOrdinal),
                        reader.GetString(tagValueOrdinal));
                    // A null folderId becomes an empty string; otherwise trailing NUL characters
                    // are trimmed.
                    TagOwner tagOwner = new TagOwner(userGuid, tag, reader.IsDBNull(tagFolder) ? string.Empty : reader.GetString(tagFolder).TrimEnd(new char[] { '\0' }));

                    // create tag list for the message if the message is not registered yet
                    int tagId = reader.GetInt32(tagIdOrdinal);
                    // The first row with a given id creates its list, and later rows with the same
                    // id append to it.
                    if (!resultList.ContainsKey(tagId))
                        resultList.Add(tagId, new List<TagOwner>());

                    resultList[tagId].Add(tagOwner);
                }
            }

            return resultList;
        }
        #endregion



        #region IDisposable Members

        /// <summary>
        /// Disposes only the commands that were actually built; the connection is left for its
        /// owner to close.
        /// </summary>
        public void Dispose()
        {
            if (addTagSqlCommand != null)
                addTagSqlCommand.Dispose();

            if (deleteTagSqlCommand != null)
                deleteTagSqlCommand.Dispose();

            if (listAllTagsSqlCommand != null)
                listAllTagsSqlCommand.Dispose();

            if (listAllFoldersSqlCommand != null)
                listAllFoldersSqlCommand.Dispose();

            if (getTagInfoSqlCommand != null)
                getTagInfoSqlCommand.Dispose();

            if (renameTagSqlCommand != null)
                renameTagSqlCommand.Dispose();
        }

        #endregion
    }
}

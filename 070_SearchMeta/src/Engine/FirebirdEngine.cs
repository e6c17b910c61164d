/*
 * Keeps a message metadata index in an embedded Firebird database file: documents, their owners
 * and tags are written into numbered sub-index tables through stored procedures, later merged into
 * the main tables, and read back to mark matching document ids in per-sub-index search filters.
 * Construction creates the file from a schema script when it is missing, then brings an older
 * schema up to VERSION one step at a time. Write methods share one connection and a pool of
 * reusable commands, and each first calls CheckMergeState so that a recorded merge is finished
 * before new rows land. Read methods open their own short-lived connections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;

using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;

using Store.Dal.Elements;
using Store.Dal.Elements.Email;

using System.IO;
using System.Reflection;

namespace Search.Meta.Engine
{
    /// <summary>
    /// Each instance serves the single database file named by its IndexDetails; the only state it
    /// adds to the base is the command pool.
    /// </summary>
    internal class FirebirdEngine : EngineBase
    {
        /// <summary>
        /// Trace category for schema and write-side messages; search and statistics traces use
        /// CATEGORY_READ, which the constructor sets, and failures are also logged under
        /// CATEGORY_ERROR.
        /// </summary>
        private static string CATEGORY_WRITE = "Meta.Engine.Firebird";
        /// <summary>
        /// Each value is a slot index into cmdPool, so the array created in the constructor must
        /// have at least as many slots as there are values (seven); adding a value means enlarging
        /// that array.
        /// </summary>
        private enum Commands
        {
            AddDoc = 0,
            AddOwner,
            AddTag,
            RemoveDoc,
            SetVersion,
            RemoveTags,
            CheckMergeState
        }
        /// <summary>
        /// Schema version that new databases are stamped with and that upgrades aim for; the
        /// upgrade blocks in CheckDbSchema only reach 11, so raising this number needs a matching
        /// block or existing databases stop at 11 while new ones are stamped higher.
        /// </summary>
        private const int VERSION = 11;

        /// <summary>
        /// Reusable commands, one per Commands slot, created on first use by the Prepare methods
        /// and given new parameter values on each later call; a slot stays null until its command
        /// is first needed, and Dispose releases only the non-null ones.
        /// </summary>
        private FbCommand[] cmdPool;

        #region Constructor

        /// <summary>
        /// Engine constructor
        /// </summary>
        /// <param name="indexDetails"></param>
        public FirebirdEngine(IndexDetails indexDetails)
            : base(indexDetails)
        {
            // Read paths such as GetSearchFilter and GetStatistics trace under this category.
            CATEGORY_READ = "Meta.Engine.Firebird.Search";
            Trace.WriteLine(string.Format("Initialising [{0}]", IndexId), CATEGORY_WRITE);

            // checking if database exists. If not provision it
            if (!File.Exists(indexDetails.MetaEngineConfiguration.File))
            {
                // Only a missing file triggers creation; an existing file, even an empty or
                // damaged one, is left to CheckDbSchema, which throws a MetaException when it
                // cannot read a version.
                this.CreateDatabase();
            }

            // Search and statistics methods don't use this connection; they open their own, built
            // from the same settings.
            DatabaseConnection = new FbConnection(BuildConnectionString().ConnectionString);

            // Seven slots, one per Commands value.
            cmdPool = new FbCommand[7];

            // Runs on every construction, including just after CreateDatabase; a fresh database
            // already carries VERSION, so only older existing files go through upgrades.
            this.CheckDbSchema();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Builds connection string for the index
        /// </summary>
        /// <returns></returns>
        private FbConnectionStringBuilder BuildConnectionString()
        {
            // A new builder on every call, so no caller can alter settings another caller relies
            // on; every connection in this class, including creation and drop, comes from here, so
            // a change affects them all.
            FbConnectionStringBuilder fbConnectionStringBuilder = new FbConnectionStringBuilder();

            // Creation, upgrade, writes, reads and the drop in RecreateDatabase all target the
            // file named by DatabaseName.
            fbConnectionStringBuilder["initial catalog"] = DatabaseName;
            fbConnectionStringBuilder["user id"] = "SYSDBA";
            fbConnectionStringBuilder.Password = "masterkey";
            // Embedded mode runs the Firebird engine inside this process against the local file,
            // with no separate server.
            fbConnectionStringBuilder.ServerType = FbServerType.Embedded;
            // Attachments are not pooled: RecreateDatabase drops the database file, which an idle
            // pooled attachment would hold (clearing the pool of FirebirdClient 10 blocks on Mono).
            fbConnectionStringBuilder.Pooling = false;
            return fbConnectionStringBuilder;
        }

        #region Command preparation methods
        /// <summary>
        /// Prepares command for document addition
        /// </summary>
        /// <param name="subIndex">Sub index to which to add the document into</param>
        /// <param name="mId">Document ID</param>
        /// <param name="docId">Document reference ID</param>
        /// <returns>FbCommand</returns>
        private FbCommand PrepareAddDocCommand(int subIndex, int mId, int docId)
        {
            // first use - prepare the command
            if (cmdPool[(int)Commands.AddDoc] == null)
            {
                // Created and given its parameter definitions only once; later calls reuse this
                // instance, so parameter names and types are fixed at first use.
                cmdPool[(int)Commands.AddDoc] = (FbCommand)CreateCommand();
                cmdPool[(int)Commands.AddDoc].CommandType = CommandType.StoredProcedure;
                cmdPool[(int)Commands.AddDoc].Parameters.Add("@MID", FbDbType.Integer);
                cmdPool[(int)Commands.AddDoc].Parameters.Add("@DOCID", FbDbType.Integer);
            }

            // The procedure name is set on every call because one command serves every sub-index:
            // subIndex 3 calls ADDDOC_3, while with ignoreSubIndexes set the unnumbered ADDDOC is
            // called whatever subIndex holds.
            if (ignoreSubIndexes)
            {
                cmdPool[(int)Commands.AddDoc].CommandText = "ADDDOC";
            }
            else
            {
                cmdPool[(int)Commands.AddDoc].CommandText = string.Format("ADDDOC_{0}", subIndex);
            }

            // update the values
            cmdPool[(int)Commands.AddDoc].Parameters["@MID"].Value = mId;
            // The returned object is the pooled instance, so any reference obtained earlier sees
            // these new values and the new CommandText as well.
            cmdPool[(int)Commands.AddDoc].Parameters["@DOCID"].Value = docId;

            return cmdPool[(int)Commands.AddDoc];
        }

        /// <summary>
        /// Prepares command for owner addition
        /// </summary>
        /// <param name="subindex">Sub index to which to add the owner into</param>
        /// <param name="mId">Document ID</param>
        /// <param name="userUniqueId">User Unique Id - ADUG</param>
        /// <param name="primaryOwner">Is it primary owner - 1 primary, 0 non primary</param>
        /// <returns>FbCommand</returns>
        private FbCommand PrepareAddOwnerCommand(int subindex, int mId, string userUniqueId, bool primaryOwner)
        {
            if (cmdPool[(int)Commands.AddOwner] == null)
            {
                // Same lazy, one-time setup as the document command; only the values and procedure
                // name change afterward.
                cmdPool[(int)Commands.AddOwner] = (FbCommand)CreateCommand();
                cmdPool[(int)Commands.AddOwner].CommandType = CommandType.StoredProcedure;
                cmdPool[(int)Commands.AddOwner].Parameters.Add("@MID", FbDbType.Integer);
                // Owner ids are bound as VarChar up to 255 characters.
                cmdPool[(int)Commands.AddOwner].Parameters.Add("@GUID", FbDbType.VarChar, 255);
                cmdPool[(int)Commands.AddOwner].Parameters.Add("@PRIMARY_OWNER", FbDbType.SmallInt);
            }

            // Same routing as AddDoc: subIndex 2 gives ADDOWNER_2, and ignoreSubIndexes always
            // gives ADDOWNER.
            if (ignoreSubIndexes)
            {
                cmdPool[(int)Commands.AddOwner].CommandText = "ADDOWNER";
            }
            else
            {
                cmdPool[(int)Commands.AddOwner].CommandText = string.Format("ADDOWNER_{0}", subindex);
            }

            cmdPool[(int)Commands.AddOwner].Parameters["@MID"].Value = mId;
            cmdPool[(int)Commands.AddOwner].Parameters["@GUID"].Value = userUniqueId;

            // The boolean becomes SmallInt 1 or 0 to match the parameter type.
            if (primaryOwner) cmdPool[(int)Commands.AddOwner].Parameters["@PRIMARY_OWNER"].Value = 1;
            else cmdPool[(int)Commands.AddOwner].Parameters["@PRIMARY_OWNER"].Value = 0;

            return cmdPool[(int)Commands.AddOwner];
        }

        /// <summary>
        /// Updates command for tag updates, will create new Command if not there
        /// </summary>
        /// <param name="subIndex">Which subindex to use</param>
        /// <param name="mId">Which message ID</param>
        /// <param name="userUniqueId">User's unique id</param>
        /// <param name="tag">Tag information</param>
        /// <param name="folderId">Folder the tag belongs to</param>
        /// <returns>FbCommand</returns>
        private FbCommand PrepareAddTagCommand(int subIndex, int mId, string userUniqueId, Tag tag, string folderId)
        {
            if (cmdPool[(int)Commands.AddTag] == null)
            {
                cmdPool[(int)Commands.AddTag] = (FbCommand)CreateCommand();
                cmdPool[(int)Commands.AddTag].CommandType = CommandType.StoredProcedure;
                cmdPool[(int)Commands.AddTag].Parameters.Add("@MID", FbDbType.Integer);
                cmdPool[(int)Commands.AddTag].Parameters.Add("@GUID", FbDbType.VarChar, 255);
                cmdPool[(int)Commands.AddTag].Parameters.Add("@TAGTYPE", FbDbType.SmallInt);
                cmdPool[(int)Commands.AddTag].Parameters.Add("@TAGNAME", FbDbType.VarChar, 50);
                cmdPool[(int)Commands.AddTag].Parameters.Add("@TAGVALUE", FbDbType.VarChar, 500);
                // Only the tag value gets the UnicodeFss charset, so non-ASCII tag text reaches
                // the procedure as Unicode; the tag name keeps the default charset.
                cmdPool[(int)Commands.AddTag].Parameters["@TAGVALUE"].Charset = FbCharset.UnicodeFss;
                // Folder ids are bound as fixed-width Char(44).
                cmdPool[(int)Commands.AddTag].Parameters.Add("@FOLDERID", FbDbType.Char, 44);
            }

            // Unlike AddDoc and AddOwner, a numbered ADDTAG_n is used only when subIndex is above
            // zero: subIndex 2 gives ADDTAG_2, while 0, -1 or ignoreSubIndexes all give the plain
            // ADDTAG.
            if (!ignoreSubIndexes && subIndex > 0)
            {
                cmdPool[(int)Commands.AddTag].CommandText = String.Format("ADDTAG_{0}", subIndex);
            }
            else
            {
                cmdPool[(int)Commands.AddTag].CommandText = String.Format("ADDTAG");
            }

            cmdPool[(int)Commands.AddTag].Parameters["@MID"].Value = mId;
            cmdPool[(int)Commands.AddTag].Parameters["@GUID"].Value = userUniqueId;
            // The tag type is narrowed to Int16 to fit the SmallInt parameter.
            cmdPool[(int)Commands.AddTag].Parameters["@TAGTYPE"].Value = (Int16)tag.Type;
            cmdPool[(int)Commands.AddTag].Parameters["@TAGNAME"].Value = tag.Name;
            cmdPool[(int)Commands.AddTag].Parameters["@TAGVALUE"].Value = tag.Value;

            // A null or empty folder id is stored as SQL NULL, so tags without a folder never
            // carry an empty string.
            if (string.IsNullOrEmpty(folderId))
            {
                cmdPool[(int)Commands.AddTag].Parameters["@FOLDERID"].Value = DBNull.Value;
            }
            else
            {
                cmdPool[(int)Commands.AddTag].Parameters["@FOLDERID"].Value = folderId;
            }

            return cmdPool[(int)Commands.AddTag];
        }

        /// <summary>
        /// Prepares insert command for index (tag removal)
        /// </summary>
        /// <returns>FbCommand</returns>
        private FbCommand PrepareRemoveTagCommand(int mId)
        {
            // The procedure name is fixed, since REMOVETAGS takes no sub-index suffix; FOUND_IN is
            // declared as output, and ChangeTag reads the sub-index from the scalar result of this
            // call.
            if (cmdPool[(int)Commands.RemoveTags] == null)
            {
                cmdPool[(int)Commands.RemoveTags] = (FbCommand)CreateCommand();
                cmdPool[(int)Commands.RemoveTags].CommandType = CommandType.StoredProcedure;
                cmdPool[(int)Commands.RemoveTags].CommandText = "REMOVETAGS";
                cmdPool[(int)Commands.RemoveTags].Parameters.Add("@MID", FbDbType.Integer);
                cmdPool[(int)Commands.RemoveTags].Parameters.Add("@FOUND_IN", FbDbType.Integer);
                cmdPool[(int)Commands.RemoveTags].Parameters["@FOUND_IN"].Direction = ParameterDirection.Output;
            }
            cmdPool[(int)Commands.RemoveTags].Parameters["@MID"].Value = mId;
            return  cmdPool[(int)Commands.RemoveTags];       
        }

        /// <summary>
        /// Prepares insert command for index (document removal)
        /// </summary>
        /// <returns>FbCommand</returns>
        private FbCommand PrepareRemoveDocCommand(int mId)
        {
            // REMOVEDOC serves every sub-index; only the message id changes between calls.
            if (cmdPool[(int)Commands.RemoveDoc] == null)
            {
                cmdPool[(int)Commands.RemoveDoc] = (FbCommand)CreateCommand();
                cmdPool[(int)Commands.RemoveDoc].CommandType = CommandType.StoredProcedure;
                cmdPool[(int)Commands.RemoveDoc].CommandText = "REMOVEDOC";
                cmdPool[(int)Commands.RemoveDoc].Parameters.Add("@MID", FbDbType.Integer);
            }

            cmdPool[(int)Commands.RemoveDoc].Parameters["@MID"].Value = mId;

            return cmdPool[(int)Commands.RemoveDoc];
        }

        /// <summary>
        /// Prepares command for merge state check
        /// </summary>
        /// <returns></returns>
        private FbCommand PrepareCheckMergeStateCommand()
        {
            // Only the command object is pooled here; CheckMergeState sets its text each time it
            // runs, and the same instance also executes the DROP and schema statements there.
            if (cmdPool[(int)Commands.CheckMergeState] == null)
            {
                cmdPool[(int)Commands.CheckMergeState] = (FbCommand)CreateCommand();
                cmdPool[(int)Commands.CheckMergeState].CommandType = CommandType.Text;
            }
            return cmdPool[(int)Commands.CheckMergeState];
        }
        #endregion


        /// <summary>
        /// Tag data for message id
        /// </summary>
        /// <param name="subIndex">Sup-index where the message ID is</param>
        /// <param name="transaction">Transaction context for tag change</param>
        /// <param name="message">Message details (owners and tags)</param>
        private void ChangeTag(int subIndex, FbTransaction transaction, TagUpdate message)
        {
            // Any failure is traced, logged and rethrown unchanged with throw;, so the caller's
            // own handling sees the original exception and decides on rollback.
            try
            {
                // remove the values
                FbCommand cmd = PrepareRemoveTagCommand(message.MessageId);
                // The removal command joins the caller's transaction, so removed tags come back if
                // the caller rolls back.
                cmd.Transaction = transaction;

                // Only the -1 case executes REMOVETAGS, which clears the message's existing tags
                // and yields the sub-index the message was found in. When a sub-index is passed
                // in, as AddMessages does for new messages, no removal runs and tags are only
                // added.
                if (subIndex == -1)
                {
                    //
                    // existing message, get subindex
                    // 
                    Trace.WriteLine("Looking for tag in current meta", CATEGORY_WRITE);
                    // The scalar result is cast straight to int; the check below treats -1 as not
                    // found.
                    subIndex = (int)cmd.ExecuteScalar();
                    Trace.WriteLine("Tag will be updated in subindex " + subIndex, CATEGORY_WRITE);
                }

                // A message absent from the meta database is skipped with a warning rather than an
                // exception, so one unknown id doesn't abort the rest of a ChangeTags batch.
                if (subIndex == -1)
                {
                    Trace.WriteLine(String.Format("warning: Cannot add tag(s) for message [{0}] as the message is not found in meta database.", message.MessageId), CATEGORY_WRITE);
                    Trace.WriteLine(String.Format("warning: Cannot add tag(s) for message [{0}] as the message is not found in meta database.", message.MessageId), CATEGORY_ERROR);
                }
                else
                {
                    // Null Tags means nothing to add; after a removal above, the message is left
                    // with no tags.
                    if (message.Tags != null)
                    {
                        Trace.WriteLine(String.Format("Adding tags for message: {0}, sub index: {1}", message.MessageId, subIndex), CATEGORY_WRITE);

                        // Placeholder values only make sure the pooled AddTag command exists so
                        // its transaction can be set before the loop; each iteration re-prepares
                        // it with real values and the real sub-index.
                        cmd = PrepareAddTagCommand(1, 0, String.Empty, new Tag(), string.Empty);
                        cmd.Transaction = transaction;
                        for (int i = 0; i < message.Tags.Length; i++)
                        {
                            // Owner GUIDs are upper-cased, as AddMessages does for owner names and
                            // the search methods do for user lists.
                            cmd = PrepareAddTagCommand(subIndex, message.MessageId, (message.Tags[i].OwnerGuid).ToUpper(), message.Tags[i].TagDetails, message.Tags[i].FolderId);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine("error: ChangeTag() failed - " + exp.Message, CATEGORY_WRITE);
                Utilities.LogError("error: ChangeTag() failed.", exp, CATEGORY_ERROR);
                throw;
            }
        }

        /// <summary>
        /// Checks and upgrades the index schema
        /// </summary>
        private void CheckDbSchema()
        {
            // Every failure ends as a MetaException: a MetaException raised below passes through,
            // and anything else, such as a missing IDX_VERSION table, is wrapped as DbInitFailed.
            try
            {
                FbConnectionStringBuilder fbConnectionStringBuilder = BuildConnectionString();

                // A dedicated connection, disposed at the end, so the check and upgrades don't
                // depend on the state of DatabaseConnection.
                using (FbConnection fbConnection = new FbConnection(fbConnectionStringBuilder.ToString()))
                {
                    fbConnection.Open();

                    using (FbCommand fbCommand = fbConnection.CreateCommand())
                    {
                        // The version is read from the row with this fixed id, the same id
                        // CreateDatabase inserts and each upgrade step updates.
                        fbCommand.CommandText = "SELECT \"VERSION\" FROM IDX_VERSION WHERE ID = '59564D6D-EF44-4e6b-9A3E-6B5875A32DE2';";
                        fbCommand.CommandType = CommandType.Text;

                        object result = fbCommand.ExecuteScalar();

                        int schemaVersion = 0;
                        // No row or a NULL version is treated as an unusable database and handled
                        // in the else branch by throwing InvalidMeta.
                        if (result != DBNull.Value && result != null)
                        {
                            schemaVersion = (int)result;

                            // upgrade if need be
                            if (schemaVersion < VERSION)
                            {
                                // Reused by each step, and every step opens its own transaction,
                                // so a failure in a later step keeps the earlier steps committed
                                // along with their version numbers.
                                FbTransaction fbTransaction = null;
                                FbScript fbscript = null;
                                Trace.WriteLine(String.Format("Meta schema [version {0}] will be upgraded [version {1}].", schemaVersion, VERSION), CATEGORY_WRITE);

                                #region upgrade to version 9
                                // The steps chain: a version 5 database runs the V9 script and is
                                // set to 9, then the == 9 block takes it to 10 and the == 10 block
                                // to 11 within this same call; a database already at 10 runs only
                                // the last block.
                                if (schemaVersion < 9)
                                {
                                    Trace.WriteLine(" Upgrading to version 9", CATEGORY_WRITE);

                                    fbTransaction = fbConnection.BeginTransaction();
                                    fbCommand.Transaction = fbTransaction;

                                    // A script file in the working directory takes precedence over
                                    // the copy embedded in the assembly.
                                    if (File.Exists("FirebirdSchemaV9.sql"))
                                    {
                                        Trace.WriteLine("Reading schema from local file", CATEGORY_WRITE);
                                        fbscript = new FbScript(File.ReadAllText("FirebirdSchemaV9.sql"));
                                    }
                                    else
                                    {
                                        // The resource name is resolved relative to this type's
                                        // namespace.
                                        Stream schemaStream = GetType().Assembly.GetManifestResourceStream(GetType(), "FirebirdSchemaV9.sql");
                                        fbscript = new FbScript(new StreamReader(schemaStream).ReadToEnd());
                                    }

                                    // Parse splits the script into separate statements, each then
                                    // executed through the same command and transaction.
                                    fbscript.Parse();

                                    foreach (FbStatement cmd in fbscript.Results)
                                    {
                                        fbCommand.CommandText = cmd.Text;
                                        fbCommand.ExecuteNonQuery();
                                    }

                                    // The version row changes in the same transaction as the
                                    // script, so the schema changes and the new number commit
                                    // together or not at all.
                                    fbCommand.CommandText = "UPDATE IDX_VERSION SET \"VERSION\" = 9 WHERE ID = '59564D6D-EF44-4e6b-9A3E-6B5875A32DE2';";
                                    fbCommand.ExecuteNonQuery();

                                    fbTransaction.Commit();

                                    Trace.WriteLine(" Schema is now verison 9", CATEGORY_WRITE);

                                    // Updating the local copy lets the following == 9 block run in
                                    // this same call.
                                    schemaVersion = 9;
                                }
                                #endregion

                                #region upgrade to verison 10
                                // Equality rather than less-than; a database below 9 reaches here
                                // only because the step above set the local version to 9.
                                if (schemaVersion == 9)
                                {
                                    Trace.WriteLine(" Upgrading to version 10", CATEGORY_WRITE);

                                    fbTransaction = fbConnection.BeginTransaction();
                                    fbCommand.Transaction = fbTransaction;

                                    // As with the base schema, the local override is named
                                    // FBSchemaV10.sql while the embedded resource is
                                    // FirebirdSchemaV10.sql.
                                    if (File.Exists("FBSchemaV10.sql"))
                                    {
                                        Trace.WriteLine("Reading schema from local file: FBSchemaV10.sql", CATEGORY_WRITE);
                                        fbscript = new FbScript(File.ReadAllText("FBSchemaV10.sql"));
                                    }
                                    else
                                    {
                                        Stream schemaStream = GetType().Assembly.GetManifestResourceStream(GetType(), "FirebirdSchemaV10.sql");
                                        fbscript = new FbScript(new StreamReader(schemaStream).ReadToEnd());
                                    }

                                    fbscript.Parse();

                                    foreach (FbStatement cmd in fbscript.Results)
                                    {
                                        fbCommand.CommandText = cmd.Text;
                                        fbCommand.ExecuteNonQuery();
                                    }

                                    // Same pairing of script and version row in one transaction as
                                    // the version 9 step.
                                    fbCommand.CommandText = "UPDATE IDX_VERSION SET \"VERSION\" = 10 WHERE ID = '59564D6D-EF44-4e6b-9A3E-6B5875A32DE2';";
                                    fbCommand.ExecuteNonQuery();

                                    fbTransaction.Commit();

                                    Trace.WriteLine(" Schema is now verison 10", CATEGORY_WRITE);

                                    schemaVersion = 10;
                                }
                                #endregion

                                #region upgrade to verison 11
                                // Final step; a database at or above VERSION never enters this
                                // section at all.
                                if (schemaVersion == 10)
                                {
                                    Trace.WriteLine(" Upgrading to version 11", CATEGORY_WRITE);

                                    fbTransaction = fbConnection.BeginTransaction();
                                    fbCommand.Transaction = fbTransaction;

                                    if (File.Exists("FBSchemaV11.sql"))
                                    {
                                        Trace.WriteLine("Reading schema from local file: FBSchemaV11.sql", CATEGORY_WRITE);
                                        fbscript = new FbScript(File.ReadAllText("FBSchemaV11.sql"));
                                    }
                                    else
                                    {
                                        Stream schemaStream = GetType().Assembly.GetManifestResourceStream(GetType(), "FirebirdSchemaV11.sql");
                                        fbscript = new FbScript(new StreamReader(schemaStream).ReadToEnd());
                                    }

                                    fbscript.Parse();

                                    foreach (FbStatement cmd in fbscript.Results)
                                    {
                                        fbCommand.CommandText = cmd.Text;
                                        fbCommand.ExecuteNonQuery();
                                    }

                                    fbCommand.CommandText = "UPDATE IDX_VERSION SET \"VERSION\" = 11 WHERE ID = '59564D6D-EF44-4e6b-9A3E-6B5875A32DE2';";
                                    fbCommand.ExecuteNonQuery();

                                    fbTransaction.Commit();

                                    Trace.WriteLine(" Schema is now verison 11", CATEGORY_WRITE);

                                    schemaVersion = 11;
                                }
                                #endregion
                            }

                            // Reports the version after any upgrades; a database at or above
                            // VERSION is left untouched.
                            Trace.WriteLine("Schema version: " + schemaVersion, CATEGORY_WRITE);
                        }
                        else
                        {
                            // no schema for some reason, database is corrupt?
                            Trace.WriteLine("Invalid meta database scheme", CATEGORY_WRITE);
                            // Thrown inside the try, and the catch rethrows it as it is, so
                            // callers see InvalidMeta rather than DbInitFailed.
                            throw new MetaException(Error.InvalidMeta);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine("error: CheckDbSchema() failed - " + exp.Message, CATEGORY_WRITE);
                Utilities.LogError("error: CheckDbSchema() failed.", exp, CATEGORY_ERROR);

                // Keeps the specific error code of a MetaException raised above.
                if (exp is MetaException) throw;
                else throw new MetaException(Error.DbInitFailed, exp);
            }
        }

        /// <summary>
        /// Checks if database already had merge on it and does what needs to be done
        /// </summary>
        private void CheckMergeState()
        {
            // Finishes a merge recorded by a row in IDX_MERGE. Merge inserts that marker in the
            // same transaction as its data copies, so if the process stops after that commit, the
            // next write call completes the rebuild here.
            try
            {
                OpenConnection();

                // Uses the pooled command; its text is set just below and then replaced by each
                // DROP and script statement in turn.
                FbCommand cmd = PrepareCheckMergeStateCommand();

                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "SELECT FIRST 1 ID FROM IDX_MERGE;";

                // Any row at all means a merge is pending; an empty table gives null and nothing
                // more is done.
                object result = cmd.ExecuteScalar();
                if (result != DBNull.Value && result != null)
                {
                    Trace.WriteLine("Preparing schema after merge", CATEGORY_WRITE);

                    FbTransaction transaction = null;
                    try
                    {
                        // The drops and the re-created schema share one transaction, so a failure
                        // rolls everything back and leaves the marker row and all tables in place.
                        transaction = (FbTransaction)BeginTransaction();

                        // The marker table is dropped with the rest, so the merge script must
                        // create IDX_MERGE again, since Merge inserts into it and this method
                        // queries it.
                        cmd.CommandText = "DROP TABLE IDX_MERGE;";
                        cmd.Transaction = transaction;
                        cmd.ExecuteNonQuery();

                        // have to drop this as it will be recreated below - need dependant object procedures dropped as foundin metadata fields cannot be changed
                        Trace.WriteLine("Dropping dependencies", CATEGORY_WRITE);
                        cmd.CommandText = "DROP PROCEDURE GETSTATS;";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DROP PROCEDURE REMOVEDOC;";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DROP PROCEDURE GETDOCID;";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DROP PROCEDURE GETDOCIDFA;";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DROP PROCEDURE REMOVETAGS;";
                        cmd.ExecuteNonQuery();

                        // have to drop these as well - we add 3 procedures for each index (numbered)
                        int i = 1;
                        // For each sub-index n from 1 to MAX_SUBINDEX, the three numbered
                        // procedures are dropped before their IDX_n, IDX_OWNERS_n and
                        // IDX_TAGS_MSG_n tables, because Firebird will not drop a table a
                        // procedure still depends on; any name that doesn't exist fails the whole
                        // transaction.
                        for (i = 1; i <= MAX_SUBINDEX; i++)
                        {
                            Trace.WriteLine("Dropping merge related procedures " + i.ToString(), CATEGORY_WRITE);
                            cmd.CommandText = "DROP PROCEDURE ADDDOC_" + i.ToString();
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "DROP PROCEDURE ADDOWNER_" + i.ToString();
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "DROP PROCEDURE ADDTAG_" + i.ToString();
                            cmd.ExecuteNonQuery();

                            Trace.WriteLine("Dropping merge related tables " + i.ToString(), CATEGORY_WRITE);
                            cmd.CommandText = "DROP TABLE IDX_" + i.ToString();
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "DROP TABLE IDX_OWNERS_" + i.ToString();
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "DROP TABLE IDX_TAGS_MSG_" + i.ToString();
                            cmd.ExecuteNonQuery();
                        }

                        // we also need to reconstruct the database here - this method is always run after merge
                        FbScript script;

                        // Same local-file-first rule as the other scripts; recreating the dropped
                        // tables is what leaves the sub-index tables empty after a merge.
                        if (File.Exists("FBSchemaMerge.sql"))
                        {
                            Trace.WriteLine("Reading schema from local file", CATEGORY_WRITE);
                            script = new FbScript(File.ReadAllText("FBSchemaMerge.sql"));
                        }
                        else
                        {
                            Stream schemaStream = GetType().Assembly.GetManifestResourceStream(GetType(), "FirebirdSchemaMerge.sql");
                            script = new FbScript(new StreamReader(schemaStream).ReadToEnd());
                        }

                        script.Parse();

                        Trace.WriteLine("Re-creating merge schema", CATEGORY_WRITE);
                        foreach (FbStatement sql in script.Results)
                        {
                            cmd.CommandText = sql.Text;
                            cmd.ExecuteNonQuery();
                        }

                        // The marker's removal and the rebuilt schema become visible together.
                        transaction.Commit();
                    }
                    catch(Exception exp)
                    {
                        // A failure inside the rebuild is rolled back and logged here rather than
                        // rethrown; the marker row survives the rollback, so the next
                        // CheckMergeState call tries again.
                        Trace.WriteLine("error: CheckMergeState() failed during preparation - " + exp.Message, CATEGORY_WRITE);
                        Utilities.LogError("error: CheckMergeState() failed during preparation.", exp, CATEGORY_ERROR);

                        if (transaction != null) transaction.Rollback();
                    }
                    finally
                    {
                        if (transaction != null) transaction.Dispose();
                    }
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine("error: CheckMergeState() failed - " + exp.Message, CATEGORY_WRITE);
                Utilities.LogError("error: CheckMergeState() failed.", exp, CATEGORY_ERROR);
                // Failures outside the rebuild, such as the marker query, become MergeFailed.
                throw new MetaException(Error.MergeFailed, exp);
            }
            finally
            {
                CloseConnection();
            }
        }
        #endregion

        #region Overrides of EngineBase

        /// <summary>
        /// Base cleanup runs first, then every pooled command created so far is disposed; slots
        /// never prepared are still null and are skipped.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (cmdPool != null)
            {
                for (int i = 0; i < cmdPool.Length; i++)
                {
                    if (cmdPool[i] != null) cmdPool[i].Dispose();
                }
            }
        }

        /// <summary>
        /// Actually creates the database structures and all - with initial values
        /// </summary>
        protected override void CreateDatabase()
        {
            // Called from the constructor when the file is missing and from RecreateDatabase after
            // a drop; the file is created, filled from the schema script, then stamped with the
            // version row.
            Trace.WriteLine(String.Format(">>Creating database as [{0}]", this.DatabaseName), CATEGORY_WRITE);
            FbConnectionStringBuilder indexConnectionStringBuilder = BuildConnectionString();

            try
            {
                Trace.WriteLine("Creating database...", CATEGORY_WRITE);

                // Creates the empty file at the location in the connection string; the schema is
                // loaded next over a separate connection.
                FbConnection.CreateDatabase(indexConnectionStringBuilder.ToString());

                Trace.WriteLine("Loading script...", CATEGORY_WRITE);
                FbScript fbscript = null;

                // FBSchema.sql in the working directory, when present, replaces the embedded
                // FirebirdSchema.sql.
                if (File.Exists("FBSchema.sql"))
                {
                    Trace.WriteLine("Reading schema from local file", CATEGORY_WRITE);
                    fbscript = new FbScript(File.ReadAllText("FBSchema.sql"));
                }
                else
                {
                    fbscript = new FbScript(new StreamReader(this.GetType().Assembly.GetManifestResourceStream(this.GetType(), "FirebirdSchema.sql")).ReadToEnd());
                }

                Trace.WriteLine("Parsing script...", CATEGORY_WRITE);
                if (fbscript != null) fbscript.Parse();

                Trace.WriteLine("Executing script...", CATEGORY_WRITE);

                using (FbConnection fbconnection = new FbConnection(indexConnectionStringBuilder.ToString()))
                {
                    fbconnection.Open();

                    using (FbCommand fbcommand = fbconnection.CreateCommand())
                    {
                        if (fbscript != null)
                        {
                            fbcommand.CommandType = CommandType.Text;
                            // All schema statements run in one transaction, committed only after
                            // the last one succeeds.
                            FbTransaction fbTransaction = fbconnection.BeginTransaction();
                            fbcommand.Transaction = fbTransaction;
                            foreach (FbStatement item in fbscript.Results)
                            {
                                fbcommand.CommandText = item.Text;
                                fbcommand.ExecuteNonQuery();
                            }
                            fbTransaction.Commit();

                            // commit new structure version to database
                            Trace.WriteLine("Updating version...", CATEGORY_WRITE);
                            // The version row is written in a second transaction after the schema
                            // has committed, so a file that has a version row has its whole
                            // schema.
                            fbTransaction = fbconnection.BeginTransaction();
                            fbcommand.Transaction = fbTransaction;
                            // A new database is stamped with the current VERSION, so the
                            // CheckDbSchema call that follows finds nothing to upgrade; the index
                            // id goes through a parameter while VERSION is formatted into the
                            // text.
                            fbcommand.CommandText = string.Format("INSERT INTO IDX_VERSION(ID, \"VERSION\", GUID) VALUES('59564D6D-EF44-4e6b-9A3E-6B5875A32DE2', {0}, @GUID);", VERSION);
                            // Dashes are stripped, so an index id such as "aaaa-bbbb" is stored as
                            // "aaaabbbb".
                            fbcommand.Parameters.AddWithValue("@GUID", IndexId.Replace("-", string.Empty));
                            fbcommand.ExecuteNonQuery();
                            fbTransaction.Commit();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine("error: CreateDatabase() - " + exp.Message, CATEGORY_WRITE);
                Utilities.LogError("error: CreateDatabase failed.", exp, CATEGORY_ERROR);
                // Every failure, including file creation, surfaces as DbInitFailed; the
                // constructor does not catch it, so the engine is not constructed.
                throw new MetaException(Error.DbInitFailed, exp);
            }

            Trace.WriteLine("<<Creation complete", CATEGORY_WRITE);
        }

        /// <summary>
        /// Recreates database
        /// </summary>
        public override void RecreateDatabase()
        {
            // Drops the database file and builds a fresh one at the current VERSION, then clears
            // the whole store's cache; any failure becomes DbResetFailed.
            try
            {
                Trace.WriteLine(">>RecreateDatabase(): " + DatabaseName, CATEGORY_WRITE);

                Trace.WriteLine("RecreateDatabase(): Clearing connections from .NET pool.", CATEGORY_WRITE);
                // The connection handed back by CloseConnection(true) is passed to ClearPool so no
                // pooled attachment is left on the file before it is dropped.
                FbConnection c = (FbConnection)CloseConnection(true);
                FbConnection.ClearPool(c);
                Trace.WriteLine("RecreateDatabase(): Connections from .NET pool cleared", CATEGORY_WRITE);

                // Removes the file named by DatabaseName before CreateDatabase makes it again.
                FbConnection.DropDatabase(BuildConnectionString().ConnectionString);

                Trace.WriteLine("RecreateDatabase(): Creating index " + DatabaseName, CATEGORY_WRITE);
                CreateDatabase();

                Trace.WriteLine("<<RecreateDatabase()", CATEGORY_WRITE);

                // Invalidation comes only after the new database exists, and covers the whole
                // store because all cached data came from the dropped file.
                MetaStore.Cache.InvalidateCache(indexDetails.MetaEngineConfiguration.StoreGuid);
            }
            catch (Exception exp)
            {
                Trace.WriteLine("error: RecreateDatabase() failed - " + exp.Message, CATEGORY_WRITE);
                Utilities.LogError("error: RecreateDatabase() failed.", exp, CATEGORY_ERROR);
                throw new MetaException(Error.DbResetFailed, exp);
            }
        }

        /// <summary>
        /// Does the index meta merge from sub indexes to main one
        /// </summary>
        /// <exception cref="MetaException"></exception>
        public override void Merge()
        {
            // Moves rows from every numbered sub-index into the main IDX, IDX_OWNERS and
            // IDX_TAGS_MSG tables, then empties the sub-indexes by rebuilding them.
            Trace.WriteLine(FormatMethodName(">>Merge"), CATEGORY_WRITE);
            FbTransaction transaction = null;
            try
            {
                OpenConnection();

                // Completes any earlier merge first, so rows that merge already copied are cleared
                // from the sub-index tables and are not copied a second time.
                CheckMergeState();

                transaction = (FbTransaction)BeginTransaction();

                using (FbCommand cmd = (FbCommand)CreateCommand())
                {
                    cmd.Transaction = transaction;
                    Trace.WriteLine("Merging data...", CATEGORY_WRITE);
                    // With MAX_SUBINDEX at 3, for example, the loop copies IDX_1 to IDX_3 and
                    // their owner and tag tables, nine INSERT ... SELECT statements in all.
                    for (int i = 1; i <= MAX_SUBINDEX; i++)
                    {
                        Trace.WriteLine(" SubIndex: " + i, CATEGORY_WRITE);

                        cmd.CommandText = String.Format("INSERT INTO IDX(MID, DOCID) SELECT MID, DOCID FROM IDX_{0};", i);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = String.Format("INSERT INTO IDX_OWNERS(MID, USRID, PRIMARY_OWNER) SELECT MID, USRID, PRIMARY_OWNER FROM IDX_OWNERS_{0};", i);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = String.Format("INSERT INTO IDX_TAGS_MSG(MID, TAGID) SELECT MID, TAGID FROM IDX_TAGS_MSG_{0};", i);
                        cmd.ExecuteNonQuery();
                    }

                    // mark merge state on index so the schema will be reconstructed in next search
                    cmd.CommandText = "INSERT INTO IDX_MERGE VALUES(0);";
                    // The marker shares the copy transaction: if any copy fails, no marker is
                    // written and the sub-index tables stay as they were.
                    cmd.ExecuteNonQuery();
                }

                transaction.Commit();

                // dispose it so we can do merge state - cannot be in transaction
                transaction.Dispose();
                // Nulled so the catch and finally blocks don't roll back or dispose a transaction
                // that is already committed and disposed.
                transaction = null;

                // This call finds the marker just written and rebuilds the sub-index schema,
                // emptying the tables whose rows were copied.
                CheckMergeState();
            }
            catch (Exception exp)
            {
                // After the commit the transaction is null, so a failure in the final
                // CheckMergeState has nothing to roll back here, and the committed marker is left
                // for the next call.
                if (transaction != null) transaction.Rollback();
                Trace.WriteLine("error: Merge failed - " + exp.Message, CATEGORY_WRITE);
                Utilities.LogError("error: Merge failed.", exp, CATEGORY_ERROR);
                // A MetaException from CheckMergeState keeps its code; other exceptions become
                // MergeFailed.
                throw (exp is MetaException) ? exp : new MetaException(Error.MergeFailed, exp);
            }
            finally
            {
                if (transaction != null) transaction.Dispose();
                CloseConnection();
            }
            Trace.WriteLine("<<Merge", CATEGORY_WRITE);
        }

        /// <summary>
        /// Adds messages into index subindex
        /// </summary>
        /// <param name="subIndex">SubIndex where to add the messages</param>
        /// <param name="messages">Dictionary of messages keyed by data id</param>
        /// <exception cref="MetaException"></exception>
        public override void AddMessages(int subIndex, Dictionary<int, DetailedMessage> messages)
        {
            // Writes new messages into one sub-index in a single transaction: a document row per
            // dictionary entry, an owner row per owner, and the message's tags.
            Trace.WriteLine(String.Format(">>AddMessages - [{0}] messages to subIndex [{2}-{1}]", messages.Count, subIndex, IndexId), CATEGORY_WRITE);

            // check subindex is in recognized range
            int subIndexRestrictedValue = CheckSubIndexConstraint(subIndex);

            // An empty dictionary does nothing: no connection is opened and no cache is cleared.
            if (messages != null && messages.Count > 0)
            {
                // Distinct upper-cased owner names touched by this batch, used after the commit to
                // clear only those owners' cache entries.
                List<String> ownersChanged = new List<string>();

                FbTransaction transaction = null;
                try
                {
                    OpenConnection();

                    // A pending merge is finished before rows are added, so new rows land in the
                    // rebuilt sub-index tables and cannot be dropped by a rebuild that runs later.
                    CheckMergeState();

                    transaction = (FbTransaction)BeginTransaction();

                    // Placeholder values only create the pooled commands and route them to the
                    // restricted sub-index so the transaction can be attached once; the loop
                    // re-prepares them for each message.
                    FbCommand cmdAddDoc = PrepareAddDocCommand(subIndexRestrictedValue, 0, 0);
                    FbCommand cmdAddOwner = PrepareAddOwnerCommand(subIndexRestrictedValue, 0, String.Empty, false);

                    cmdAddDoc.Transaction = transaction;
                    cmdAddOwner.Transaction = transaction;
                    string userId = string.Empty;
                    int j;

                    // The dictionary key is the document id and MessageId the message id, so an
                    // entry keyed 7 whose MessageId is 1234 calls ADDDOC with MID 1234 and DOCID
                    // 7.
                    foreach (KeyValuePair<int, DetailedMessage> message in messages)
                    {
                        if (globalSwitch.TraceVerbose)
                        {
                            Trace.WriteLine("Adding document id: " + message.Key + ", message id: " + message.Value.MessageId, CATEGORY_WRITE);
                        }

                        // add document
                        cmdAddDoc = PrepareAddDocCommand(subIndexRestrictedValue, message.Value.MessageId, message.Key);
                        cmdAddDoc.ExecuteNonQuery();

                        if (message.Value.OwnerCollection != null)
                        {
                            // Add owners
                            for (j = 0; j < message.Value.OwnerCollection.Length; j++)
                            {
                                // Owner names are upper-cased before storage and before the
                                // duplicate check, so "abc" and "ABC" count as one owner.
                                userId = message.Value.OwnerCollection[j].Name.ToUpper();

                                if (!ownersChanged.Contains(userId))
                                {
                                    ownersChanged.Add(userId);
                                }

                                cmdAddOwner = PrepareAddOwnerCommand(subIndexRestrictedValue, message.Value.MessageId, userId, message.Value.OwnerCollection[j].IsPrimary);
                                cmdAddOwner.ExecuteNonQuery();
                            }
                        }

                        // Add tags for message
                        if (message.Value.TagCollection != null)
                        {
                            // Tags go through ChangeTag with the known sub-index, which skips the
                            // REMOVETAGS lookup and only adds tags, all within this batch's
                            // transaction.
                            ChangeTag(subIndexRestrictedValue, transaction, new TagUpdate(message.Value.MessageId, message.Value.TagCollection, message.Value.TimeStamp));
                        }
                    }
                    Trace.WriteLine("Commiting", CATEGORY_WRITE);
                    // One commit for the whole batch: a failure on any message rolls back every
                    // document, owner and tag added so far.
                    transaction.Commit();

                    // The cache is cleared only after a successful commit and only for owners in
                    // this batch; a batch with no owners leaves the cache alone.
                    if (ownersChanged.Count > 0)
                    {
                        MetaStore.Cache.InvalidateCache(indexDetails.MetaEngineConfiguration.StoreGuid, ownersChanged.ToArray());
                    }
                }
                catch (Exception exp)
                {
                    if (transaction != null) transaction.Rollback();
                    Trace.WriteLine("error: AddMessages() failed - " + exp.Message, CATEGORY_WRITE);
                    // An existing MetaException keeps its code; other failures become
                    // UploadFailed.
                    throw (exp is MetaException) ? exp : new MetaException(Error.UploadFailed, exp);
                }
                finally
                {
                    if (transaction != null) transaction.Dispose();
                    CloseConnection();
                }

                Trace.WriteLine("<<AddMessages.", CATEGORY_WRITE);
            }
        }

        /// <summary>
        /// Removes messages from sub index (logical removal)
        /// </summary>
        /// <param name="messageIds">List of message IDs to remove</param>
        /// <exception cref="MetaException"></exception>
        public override void RemoveMessages(List<int> messageIds)
        {
            // A null or empty list does nothing.
            if (messageIds != null && messageIds.Count > 0)
            {
                Trace.WriteLine(String.Format("{1} - [|{0}|]", messageIds.Count, FormatMethodName("RemoveMessages")), CATEGORY_WRITE);

                try
                {
                    OpenConnection();

                    // As in every write method, a pending merge is completed before any change is
                    // made.
                    CheckMergeState();

                    // Creates the pooled REMOVEDOC command with a placeholder id; the loop sets
                    // each real id.
                    FbCommand cmd = PrepareRemoveDocCommand(0);

                    // No transaction is begun here; each id is removed by its own REMOVEDOC call
                    // in list order, so a failure partway through leaves the earlier calls already
                    // executed.
                    foreach (int messageId in messageIds)
                    {
                        cmd = PrepareRemoveDocCommand(messageId);
                        cmd.ExecuteNonQuery();
                    }

                    // The whole store's cache is invalidated because the owners of the removed
                    // messages aren't known here; this line is reached only if every removal
                    // succeeded.
                    MetaStore.Cache.InvalidateCache(indexDetails.MetaEngineConfiguration.StoreGuid);
                }
                catch (Exception exp)
                {
                    Trace.WriteLine("error: RemoveMessages() failed - " + exp.Message, CATEGORY_WRITE);
                    Utilities.LogError("error: RemoveMessages() failed.", exp, CATEGORY_ERROR);
                    // Every failure, including a MetaException from CheckMergeState, is wrapped as
                    // DataInsertionFailed.
                    throw new MetaException(Error.DataInsertionFailed, exp);
                }
                finally
                {
                    CloseConnection();
                }
            }
        }

        /// <summary>
        /// Changes owner and tags for the message
        /// </summary>
        /// <param name="messages">Tag updates for the messages</param>
        /// <exception cref="MetaException"></exception>
        public override void ChangeTags(List<TagUpdate> messages)
        {
            Trace.WriteLine(FormatMethodName("ChangeTags"), CATEGORY_WRITE);
            FbTransaction transaction = null;
            try
            {
                OpenConnection();

                CheckMergeState();

                // One transaction covers every update in the list, so one failure rolls back all
                // tag changes in the batch; messages that are not found only produce a warning and
                // don't fail it.
                transaction = (FbTransaction)BeginTransaction();

                foreach (TagUpdate message in messages)
                {
                    // -1 makes ChangeTag look up the message's sub-index through REMOVETAGS, which
                    // clears its old tags before the new ones are added.
                    ChangeTag(-1, transaction, message);
                }

                transaction.Commit();
            }
            catch (Exception exp)
            {
                if (transaction != null) transaction.Rollback();
                Trace.WriteLine("error: ChangeTags() failed - " + exp.Message, CATEGORY_WRITE);
                Utilities.LogError("error: ChangeTags() failed.", exp, CATEGORY_ERROR);
                // Every failure becomes DataInsertionFailed; a null list also ends here, wrapped
                // in the same way.
                throw new MetaException(Error.DataInsertionFailed, exp);
            }
            finally
            {
                if (transaction != null) transaction.Dispose();
                CloseConnection();
            }
        }

        /// <summary>
        /// Looks up the document id of a message and selects it in the search filter
        /// </summary>
        /// <param name="messageId">Message ID</param>
        /// <param name="users">Users array</param>
        /// <param name="runFAMode">Run full or limited acccess search</param>
        /// <param name="searchFilterInfo">The doc ids to process for search (will be added into)</param>
        internal override void GetDocId(int messageId, String[] users, bool runFAMode, ref SearchFilterInfo searchFilterInfo)
        {
            // Finds the sub-index and document id of one message and marks that document in the
            // matching filter, using its own connection and leaving the command pool alone.
            Trace.WriteLine(FormatMethodName("GetDocId"), CATEGORY_WRITE);

            try
            {
                FbConnectionStringBuilder indexConnectionStringBuilder = BuildConnectionString();
                using (FbConnection connection = new FbConnection(indexConnectionStringBuilder.ConnectionString))
                {
                    connection.Open();

                    using (FbCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Full-access mode calls GETDOCIDFA with only the message id; otherwise
                        // GETDOCID also receives the user list.
                        if (runFAMode)
                        {
                            cmd.CommandText = "GETDOCIDFA";
                        }
                        else
                        {
                            cmd.CommandText = "GETDOCID";
                        }
                        cmd.Parameters.Add("@MID", FbDbType.Integer);

                        cmd.Parameters["@MID"].Value = messageId;

                        if (!runFAMode)
                        {
                            cmd.Parameters.Add("@USERS", FbDbType.VarChar, 7000);

                            // Users are upper-cased and comma-joined: ["a", "b"] becomes "A,B,"
                            // and the trailing comma is trimmed to "A,B"; an empty array sends an
                            // empty string, and the parameter holds up to 7000 characters.
                            StringBuilder sb = new StringBuilder();

                            for (int i = 0; i < users.Length; i++)
                            {
                                sb.AppendFormat("{0},", users[i].ToUpper());
                            }

                            cmd.Parameters["@USERS"].Value = sb.ToString().TrimEnd(new char[1] { ',' });
                        }

                        using (FbDataReader reader = cmd.ExecuteReader())
                        {
                            // Only the first row is used; no row leaves the filter unchanged.
                            if (reader.Read())
                            {
                                int subIndex = reader.GetInt32(reader.GetOrdinal("SUBINDEX"));
                                // Sub-indexes outside the filter array, negative ones included,
                                // are ignored rather than raising an index error.
                                if (subIndex >= 0 && subIndex < searchFilterInfo.Filters.Length)
                                {
                                    searchFilterInfo.Filters[subIndex].SelectDocument(reader.GetInt32(reader.GetOrdinal("DOCID")));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine("error: GetDocId() failed - " + exp.Message, CATEGORY_WRITE);
                Utilities.LogError("error: GetDocId() failed.", exp, CATEGORY_ERROR);
                throw new MetaException(Error.SearchFailed, exp);
            }
        }

        /// <summary>
        /// Performs search in meta subindex and gets a list of unique user ids that satisfy the index search conditions
        /// 
        /// N.B. Assumption is the rest of conditions are all OR - and form the index query
        /// </summary>
        /// <param name="users">users to limit the search on</param>
        /// <param name="searchQuery">Search query built in IDX</param>
        /// <param name="hasFullAccess">Has the user full access</param>
        /// <param name="sfi">Documents to post process for the search</param>
        internal override void GetSearchFilter(string users, SearchQuery searchQuery, bool hasFullAccess, ref SearchFilterInfo sfi)
        {
            // Runs one SQL query built from the search query and marks every returned document in
            // the filter of its sub-index; which of four query shapes is used depends on whether
            // Tags and Folders are empty.
            Trace.WriteLine(FormatMethodName(">>GetSearchFilter"), CATEGORY_READ);

            try
            {
                FbConnectionStringBuilder indexConnectionStringBuilder = BuildConnectionString();

                using (FbConnection connection = new FbConnection(indexConnectionStringBuilder.ConnectionString))
                {
                    connection.Open();

                    using (FbCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandType = CommandType.Text;

                        // normal search - just definition and UC list
                        if (searchQuery == null
                            || ((searchQuery.Tags == null || searchQuery.Tags.Length == 0) && (searchQuery.Folders == null || searchQuery.Folders.Length == 0))
                            )
                        {
                            // These traces only record why the plain search was chosen; they don't
                            // change the query.
                            if (searchQuery == null) Trace.WriteLine("SearchQuery is null", CATEGORY_READ);
                            else
                            {
                                if (searchQuery.Tags == null) Trace.WriteLine("SearchQuery.Tags is null", CATEGORY_READ);
                                else if (searchQuery.Tags.Length == 0) Trace.WriteLine("SearchQuery.Tags.Length is zero", CATEGORY_READ);

                                if (searchQuery.Folders == null) Trace.WriteLine("SearchQuery.Folders is null", CATEGORY_READ);
                                else if (searchQuery.Folders.Length == 0) Trace.WriteLine("SearchQuery.Folders.Length is zero", CATEGORY_READ);
                            }

                            Trace.WriteLine("GetOwnedDocs(): Settings limiting on users", CATEGORY_READ);
                            // With no tags and no folders, the upper-cased users string is
                            // formatted into SimpleSearch, so only that user list limits the
                            // result.
                            cmd.CommandText = String.Format(SearchQuery.SimpleSearch, users.ToUpper());
                        }
                        else if (searchQuery.Tags != null && searchQuery.Tags.Length > 0
                            && (searchQuery.Folders == null || searchQuery.Folders.Length == 0))
                        {
                            Trace.WriteLine("Tags only query", CATEGORY_READ);
                            // ParseTags builds the text, and the loop binds one set of parameters
                            // per tag, named by position: tag 0 gets @TAGNAME0, @TAGTYPE0 and
                            // @TAGVALUE0, tag 1 the same names ending in 1, and so on.
                            cmd.CommandText = searchQuery.ParseTags(hasFullAccess, users.ToUpper());

                            for (int i = 0; i < searchQuery.Tags.Length; i++)
                            {
                                cmd.Parameters.Add("@TAGNAME" + i, FbDbType.VarChar, 50);
                                cmd.Parameters.Add("@TAGTYPE" + i, FbDbType.SmallInt, 0);
                                cmd.Parameters.Add("@TAGVALUE" + i, FbDbType.VarChar, 500);

                                // Tag values are sent with UnicodeFss, as PrepareAddTagCommand
                                // does when tags are written.
                                cmd.Parameters["@TAGVALUE" + i].Charset = FbCharset.UnicodeFss;

                                cmd.Parameters["@TAGNAME" + i].Value = searchQuery.Tags[i].Name;
                                // The tag type is bound as int here, while the write side narrows
                                // it to Int16.
                                cmd.Parameters["@TAGTYPE" + i].Value = (int)searchQuery.Tags[i].Type;
                                cmd.Parameters["@TAGVALUE" + i].Value = searchQuery.Tags[i].Value;
                            }
                        }
                        else if (searchQuery.Folders != null && searchQuery.Folders.Length > 0
                            && (searchQuery.Tags == null || searchQuery.Tags.Length == 0))
                        {
                            Trace.WriteLine("Folders only query", CATEGORY_READ);
                            // Folders only: one Char(44) parameter per folder, @FOLDER0, @FOLDER1
                            // and so on, the same width the write side uses for folder ids.
                            cmd.CommandText = searchQuery.ParseFolders(hasFullAccess, users.ToUpper());

                            for (int i = 0; i < searchQuery.Folders.Length; i++)
                            {
                                cmd.Parameters.Add("@FOLDER" + i, FbDbType.Char, 44);

                                cmd.Parameters["@FOLDER" + i].Value = searchQuery.Folders[i];
                            }
                        }
                        else
                        {
                            // Both tags and folders are present: Parse builds the combined text,
                            // and only tag parameters are bound in this branch.
                            Trace.WriteLine("Tags and folder query", CATEGORY_READ);
                            cmd.CommandText = searchQuery.Parse(hasFullAccess, users.ToUpper());

                            for (int i = 0; i < searchQuery.Tags.Length; i++)
                            {
                                cmd.Parameters.Add("@TAGNAME" + i, FbDbType.VarChar, 50);
                                cmd.Parameters.Add("@TAGTYPE" + i, FbDbType.SmallInt, 0);
                                cmd.Parameters.Add("@TAGVALUE" + i, FbDbType.VarChar, 500);

                                cmd.Parameters["@TAGVALUE" + i].Charset = FbCharset.UnicodeFss;

                                cmd.Parameters["@TAGNAME" + i].Value = searchQuery.Tags[i].Name;
                                cmd.Parameters["@TAGTYPE" + i].Value = (int)searchQuery.Tags[i].Type;
                                cmd.Parameters["@TAGVALUE" + i].Value = searchQuery.Tags[i].Value;
                            }
                        }

                        // count totals every row read, including rows whose sub-index falls
                        // outside the filters and so marks nothing.
                        int count = 0;
                        Stopwatch stopwatch = new Stopwatch();

                        // Timing covers both execution and reading all rows, reported in the trace
                        // below.
                        stopwatch.Start();

                        using (FbDataReader reader = cmd.ExecuteReader())
                        {
                            // Column ordinals are resolved once per result rather than once per
                            // row.
                            if (reader.HasRows)
                            {
                                int docIdOrdinal = reader.GetOrdinal("DOCID");
                                int subIndexOrdinal = reader.GetOrdinal("SUBINDEX");
                                int subIndex = 0;

                                while (reader.Read())
                                {
                                    subIndex = reader.GetInt32(subIndexOrdinal);

                                    // Rows whose sub-index is at or beyond the number of filters
                                    // are skipped.
                                    if (subIndex < sfi.Filters.Length)
                                    {
                                        sfi.Filters[subIndex].SelectDocument(reader.GetInt32(docIdOrdinal));
                                    }

                                    count++;
                                }
                            }
                        }

                        stopwatch.Stop();

                        Trace.WriteLine(String.Format("  Returned {0} rows from [{1}] in {2}ms", count, this.indexDetails.MetaEngineConfiguration.StoreGuid.ToString(), stopwatch.ElapsedMilliseconds), CATEGORY_READ);
                    }
                }

                Trace.WriteLine("<<GetSearchFilter.", CATEGORY_READ);
            }
            catch (Exception exp)
            {
                Trace.WriteLine("error: GetSearchFilter() failed - " + exp.Message, CATEGORY_WRITE);
                Utilities.LogError("error: GetSearchFilter() failed.", exp, CATEGORY_ERROR);
                // Any failure, from opening the connection to reading rows, becomes SearchFailed.
                throw new MetaException(Error.SearchFailed, exp);
            }
        }

        /// <summary>
        /// Retrieves statistics from index
        /// </summary>
        /// <returns></returns>
        public override DBInfo GetStatistics()
        {
            // Calls GETSTATS and packs its first row into a DBInfo; an empty result or a Firebird
            // error returns the default DBInfo created here instead of throwing.
            Trace.WriteLine(FormatMethodName("GetStatistics"), CATEGORY_READ);
            DBInfo stats = new DBInfo();
            try
            {
                FbConnectionStringBuilder indexConnectionStringBuilder = BuildConnectionString();

                using (FbConnection connection = new FbConnection(indexConnectionStringBuilder.ConnectionString))
                {
                    connection.Open();

                    using (FbCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "GETSTATS";

                        using (FbDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // A NULL FIRSTMSG or LASTMSG becomes a null int? rather than an
                                // exception, while VER and TOTALMSGS are read as required ints;
                                // the GUID string goes through new Guid, which throws
                                // FormatException, not an FbException, if it cannot be parsed.
                                stats = new DBInfo(reader.GetInt32(reader.GetOrdinal("VER")),
                                new Guid(reader.GetString(reader.GetOrdinal("GUID"))),
                                (reader.IsDBNull(reader.GetOrdinal("FIRSTMSG"))) ? default(int?) : reader.GetInt32(reader.GetOrdinal("FIRSTMSG")),
                                (reader.IsDBNull(reader.GetOrdinal("LASTMSG"))) ? default(int?) : reader.GetInt32(reader.GetOrdinal("LASTMSG")),
                                reader.GetInt32(reader.GetOrdinal("TOTALMSGS")));
                            }
                        }
                    }
                }
            }
            catch (FbException exp)
            {
                // Only FbException is caught: it is traced and logged, and the default DBInfo is
                // returned; any other exception leaves the method unhandled.
                Trace.WriteLine("error: GetStatistics failed - " + exp.Message, CATEGORY_READ);
                Utilities.LogError("error: GetStatistics() failed.", exp, CATEGORY_ERROR);
            }
            if (globalSwitch.TraceVerbose) Trace.WriteLine(stats.ToString(), CATEGORY_READ);
            return stats;
        }

        #endregion
    }
}

/*
 * Reads and writes audit records in a SQL Server database through stored procedures, and sets up,
 * starts, loads and stops server-side traces for that database. Most public methods open their own
 * connection from the given connection string, bind parameters through the shared
 * MsSqlAuditBuilder, and map SQL NULL to and from Guid.Empty, empty strings, None enum values and
 * unset nullables. Failures are traced under CATEGORY and rethrown as AuditException carrying an
 * AuditError code, and DisposeContext is called on the builder in a finally block on the way out.
 * VerifyAuditId and VerifyAuditSequence return the audit id that the AddAuditTrail overloads take
 * as input. The query methods page rows through startRowIndex and maxRows and return the full
 * match count in totalRows. The trace methods wrap their work in GenerateUserEvent start and end
 * markers, and EnableTrace runs and registers the master-database procedure that CreateAuditTrace
 * builds.
 */
#region Using namespaces

using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Data.Sql;
using System.Xml.XPath;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Transactions;

using BradaTro.CS;
using BradaTro.Exceptions;

using BradaTro.Ada.Services;
using BradaTro.Ada.Security;
using BradaTro.Ada.Elements;

#endregion

namespace Store.Audit
{
    /// <summary>
    /// SQL specific Audit Provider
    /// </summary>
    public class MsSqlAuditProvider : IAuditProvider
    {
        #region Private Constants

        /// <summary>
        /// Category passed with the Trace.WriteLine calls in this class, so its success and error
        /// lines can be filtered as one group in any trace listener. Changing it changes the
        /// category for every logged line at once, including the messages from the private helpers
        /// and the XML parser.
        /// </summary>
        const string CATEGORY = "AuditProviders";
        /// <summary>
        /// File name that UpdateTraceData joins to configDir with Path.Combine and hands to
        /// ParseFilterSettings. If the file is missing or cannot be deserialized into
        /// FilterSettings, the parser returns null and UpdateTraceData fails when it walks the
        /// rules.
        /// </summary>
        const string XMLFILE = "FilterSettings.xml";
        /// <summary>
        /// SQL Server error number checked on a SqlException in GetArchiveData and
        /// GetArchiveFilters. When it matches, those two methods report AuditError.OldAuditSchema
        /// instead of QueryFailed, because the stored procedure they call was not found in the
        /// target database. The other query methods do not make this check and report QueryFailed
        /// for the same error.
        /// </summary>
        const int SPROC_NOT_FOUND = 2812;
        #endregion

        #region Private Members

        /// <summary>
        /// One builder shared by all methods of this instance. It creates the connections and
        /// commands, adds the typed parameters, and has DisposeContext called on it in the finally
        /// block of most public methods, on success and on failure alike.
        /// </summary>
        private MsSqlAuditBuilder sqlBuilder;
        /// <summary>
        /// Only UpdateTraceData reads this value, to locate XMLFILE. It is stored exactly as given,
        /// with no check that the directory exists, so a bad path shows up only when trace data is
        /// updated.
        /// </summary>
        private string configDir;         //To the Audit config directory

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// Constructor for the internal Audit Provider class
        /// </summary>
        public MsSqlAuditProvider(string configDir)
        {
            // The builder is created once here and reused by every call on this provider. Any
            // state it keeps between creating a command and DisposeContext is therefore shared by
            // all the methods below, which always reach it through this field.
            sqlBuilder = new MsSqlAuditBuilder();
            this.configDir = configDir;

            Trace.WriteLine("(MSSql) Initialize MsSqlAuditProvider", CATEGORY);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Verify the currentAuditId in the database.
        /// </summary>
        /// <param name="connectionString">the database connection string</param>
        /// <param name="currentAuditId">the current audit id. Can be null or invalid for a new session</param>
        /// <param name="applicationId">the application id</param>
        /// <param name="ip">the client ip</param>
        /// <param name="userName">the user login name</param>
        /// <param name="userDisplayName">the user display name</param>
        /// <param name="userGuid">the user GUID</param>
        /// <param name="auditDate">the audit session time stamp</param>
        public void VerifyAuditId(string connectionString,
                             ref long? currentAuditId,
                             string applicationId,
                             string ip,
                             string userName,
                             string userDisplayName,
                             Guid userGuid,
                             DateTime auditDate)
        {
            // Holds the display name, or DBNull.Value when it is null or empty. The procedure then
            // receives SQL NULL rather than empty text for a user with no display name.
            object displaName = null;
            try
            {
                Trace.WriteLine(string.Format("(MSSql) VerifyAuditId: current audit id [{0}] >>", currentAuditId), CATEGORY);

                // The connection is opened here and closed when the using block ends. The SET
                // batch and the procedure call below must use this same connection, because the
                // option they rely on is a per-session setting.
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    // SET ARITHABORT ON is sent as a separate text batch on the same connection.
                    // It stays in effect for the rest of the session, so it applies to the
                    // dbo.AddAuditLogin call that follows.
                    string cmdText = "SET ARITHABORT ON";
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, CommandType.Text, cmdText))
                    {
                        sqlCmd.ExecuteNonQuery();
                    }

                    // dbo.AddAuditLogin receives the caller's current id, or NULL, together with
                    // the login details. It returns the id to use from now on in the @auditId
                    // output parameter.
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.AddAuditLogin"))
                    {
                        // A null currentAuditId, as for a new session, is sent as SQL NULL. A
                        // present value is sent as a BigInt, and if converting it throws, DBNull
                        // is sent instead, so the call goes ahead with no current id.
                        if (currentAuditId.HasValue)
                        {
                            try
                            { sqlBuilder.AddParamToSqlCmd(sqlCmd, "@currentAuditId", SqlDbType.BigInt, 0, ParameterDirection.Input, Convert.ToInt64(currentAuditId)); }
                            catch (Exception)
                            { sqlBuilder.AddParamToSqlCmd(sqlCmd, "@currentAuditId", SqlDbType.BigInt, 0, ParameterDirection.Input, DBNull.Value); }
                        }
                        else
                        {
                            sqlBuilder.AddParamToSqlCmd(sqlCmd, "@currentAuditId", SqlDbType.BigInt, 0, ParameterDirection.Input, DBNull.Value);
                        }

                        if (string.IsNullOrEmpty(userDisplayName))
                        {
                            displaName = DBNull.Value;
                        }
                        else
                        {
                            displaName = userDisplayName;
                        }
                        // Output parameter added with no input value. The procedure fills it, and
                        // it is read back once ExecuteNonQuery returns.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@auditId", SqlDbType.BigInt, 0, ParameterDirection.Output, null);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@date", SqlDbType.DateTime, 0, ParameterDirection.Input, auditDate);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userName", SqlDbType.NVarChar, 255, ParameterDirection.Input, userName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userDisplayName", SqlDbType.NVarChar, 255, ParameterDirection.Input, displaName);
                        // The user Guid is sent as its 36-character string form, for example
                        // "3f2504e0-4f89-11d3-9a0c-0305e82c3301", in an NVarChar(255) parameter.
                        // It is not checked for Guid.Empty here.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userGuid", SqlDbType.NVarChar, 255, ParameterDirection.Input, userGuid.ToString());
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@appId", SqlDbType.NVarChar, 50, ParameterDirection.Input, applicationId);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@ip", SqlDbType.NVarChar, 15, ParameterDirection.Input, ip);

                        sqlCmd.ExecuteNonQuery();
                        // The id the procedure returned replaces the caller's value through the
                        // ref parameter. If the procedure leaves @auditId NULL, the cast from
                        // DBNull to long throws, and the call ends as AuditError.QueryFailed.
                        currentAuditId = (long)sqlCmd.Parameters["@auditId"].Value;
                    }
                }
                // Logs the id now held in currentAuditId, which is the id the procedure returned,
                // not the one the caller passed in.
                Trace.WriteLine(string.Format("(MSSql) VerifyAuditId: audit id [{0}] >> Successful", currentAuditId), CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) VerifyAuditId. Error execute: {0}", sqlex.Message), CATEGORY);
                // SQL errors, data-layer errors and any other exception are each traced with their
                // message and rethrown as AuditException with QueryFailed. The original exception
                // is kept as the inner exception for diagnosis.
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) VerifyAuditId. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) VerifyAuditId. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                // Runs on success and on failure, so the shared builder is told to release its
                // context on every path out of this method.
                sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Verify the callerSequenceId and generates a new one in the database.
        /// </summary>
        /// <param name="currentCallerSeq">the current caller sequence id</param>
        /// <param name="applicationId">the application id</param>
        /// <param name="ip">the client ip</param>
        /// <param name="connectionString">the database connection string</param>
        /// <param name="userName">the user login name</param>
        /// <param name="userDisplayName">the user display name</param>
        /// <param name="userGuid">the user GUID</param>
        /// <param name="auditDate">the audit session time stamp</param>
        /// <param name="auditId">the corresponding audit id</param>
        /// <returns>the new callerSequenceId</returns>
        public Guid? VerifyAuditSequence(string connectionString,
                             Guid currentCallerSeq,
                             string applicationId,
                             string ip,
                             string userName,
                             string userDisplayName,
                             Guid userGuid,
                             DateTime auditDate,
                             out long auditId)
        {
            // Stays null unless the procedure returns non-empty sequence text. A null result tells
            // the caller that no sequence was issued.
            Guid? callerSeq = null;
            // Holds the display name or DBNull.Value, the same mapping as in VerifyAuditId.
            object displayName = null;
            try
            {
                Trace.WriteLine(string.Format("(MSSql) VerifyAuditSequence: current audit sequence [{0}] >>", currentCallerSeq), CATEGORY);

                // A null or empty display name becomes SQL NULL. Unlike VerifyAuditId, the mapping
                // is done before the connection opens.
                if (string.IsNullOrEmpty(userDisplayName))
                {
                    displayName = DBNull.Value;
                }
                else
                {
                    displayName = userDisplayName;
                }

                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    // The same session setting as in VerifyAuditId, sent as its own batch on this
                    // connection before the procedure runs.
                    string cmdText = "SET ARITHABORT ON";
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, CommandType.Text, cmdText))
                    {
                        sqlCmd.ExecuteNonQuery();
                    }

                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.VerifyAuditSequence"))
                    {
                        // Guid.ToString() always gives exactly 36 characters, which fills the
                        // Char(36) parameter with no padding. The output @callerSequence is
                        // declared with the same size so a Guid string fits it exactly.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@currentCallerSeq", SqlDbType.Char, 36, ParameterDirection.Input, currentCallerSeq.ToString());
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@callerSequence", SqlDbType.Char, 36, ParameterDirection.Output, null);
                        // Both outputs are read after ExecuteNonQuery. @auditId comes back as a
                        // long through the out parameter, and @callerSequence comes back as text
                        // that is parsed back into a Guid.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@auditId", SqlDbType.BigInt, 0, ParameterDirection.Output, null);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@date", SqlDbType.DateTime, 0, ParameterDirection.Input, auditDate);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userName", SqlDbType.NVarChar, 255, ParameterDirection.Input, userName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userDisplayName", SqlDbType.NVarChar, 255, ParameterDirection.Input, displayName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userGuid", SqlDbType.NVarChar, 255, ParameterDirection.Input, userGuid.ToString());
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@appId", SqlDbType.NVarChar, 255, ParameterDirection.Input, applicationId);
                        // The IP is limited to 15 characters, as in VerifyAuditId.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@ip", SqlDbType.NVarChar, 15, ParameterDirection.Input, ip);

                        sqlCmd.ExecuteNonQuery();
                        // If the procedure returns NULL for @auditId, the cast to long throws and
                        // the method ends as QueryFailed, so the caller never sees an unset id.
                        auditId = (long)sqlCmd.Parameters["@auditId"].Value;
                        // A NULL output arrives as DBNull, whose ToString() is empty, so it yields
                        // null. Non-empty text must parse as a Guid; otherwise the Guid
                        // constructor throws and the call fails with QueryFailed.
                        callerSeq = string.IsNullOrEmpty(sqlCmd.Parameters["@callerSequence"].Value.ToString()) ? (Guid?)null : new Guid(sqlCmd.Parameters["@callerSequence"].Value.ToString());
                    }
                }
                Trace.WriteLine(string.Format("(MSSql) VerifyAuditSequence: audit id [{0}], sequence [{1}] >> Successful", auditId, callerSeq), CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) VerifyAuditSequence. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) VerifyAuditSequence. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) VerifyAuditSequence. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            // Returned after the finally block, so DisposeContext has already run by this point. A
            // null value means the procedure gave no sequence.
            return callerSeq;
        }

        /// <summary>
        /// Saves audit trail information
        /// </summary>
        /// <param name="connectionString">the database connection string</param>
        /// <param name="auditId">the audit id</param>
        /// <param name="callerSequenceNo">the caller sequence number</param>
        /// <param name="parentSequenceNo">the parent caller sequence number</param>
        /// <param name="auditAction">the action to be audited</param>	
        /// <param name="status">the status flag</param>
        /// <param name="auditDate">the auditing time</param>
        /// <param name="metaData">the metadata</param>
        /// <param name="dbGuid">the database guid</param>
        /// <param name="dbName">the database name</param>
        /// <param name="inetMsgId">the Internet message id</param>
        /// <param name="emailAddress">the email address</param>
        /// <param name="searchQuery">the search query</param>
        /// <exception cref="AuditException">Thrown when unable to write during the auditing process</exception>
        public void AddAuditTrail(string connectionString,
                                   long auditId,
                                   Guid callerSequenceNo,
                                   Guid parentSequenceNo,
                                   AuditAction auditAction,
                                   bool status,
                                   DateTime auditDate,
                                   string metaData,
                                   Guid dbGuid,
                                   string dbName,
                                   string inetMsgId,
                                   string emailAddress,
                                   string searchQuery)
        {
            // Each of these holds either the caller's value or DBNull.Value, so absent values
            // reach the procedure as SQL NULL rather than as empty text or an empty Guid string.
            object parentSeq = null;
            object udbGuid = null;
            object udbName = null;
            object interMsgId = null;
            object email = null;

            try
            {
                // The trace names this overload AddUserAuditTrail. It writes one row through
                // dbo.AddUserActions, and it is the only write overload that takes a search query.
                Trace.WriteLine(string.Format("(MSSql) AddUserAuditTrail: audit id [{0}], action [{1}] >>", auditId, auditAction.ToString()), CATEGORY);

                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    // Guid.Empty means there is no parent call, and it is sent as NULL. Any other
                    // Guid is sent as its 36-character string.
                    if (parentSequenceNo == Guid.Empty)
                    {
                        parentSeq = DBNull.Value;
                    }
                    else
                    {
                        parentSeq = parentSequenceNo.ToString();
                    }

                    // An empty database Guid is also sent as NULL, so a user action that has no
                    // database is stored without one.
                    if (dbGuid == Guid.Empty)
                    {
                        udbGuid = DBNull.Value;
                    }
                    else
                    {
                        udbGuid = dbGuid.ToString();
                    }

                    // Null or empty strings for the database name, the Internet message id and the
                    // email address all become SQL NULL rather than empty text.
                    if (string.IsNullOrEmpty(dbName))
                    {
                        udbName = DBNull.Value;
                    }
                    else
                    {
                        udbName = dbName;
                    }

                    if (string.IsNullOrEmpty(inetMsgId))
                    {
                        interMsgId = DBNull.Value;
                    }
                    else
                    {
                        interMsgId = inetMsgId;
                    }

                    if (string.IsNullOrEmpty(emailAddress))
                    {
                        email = DBNull.Value;
                    }
                    else
                    {
                        email = emailAddress;
                    }

                    // No SET ARITHABORT batch is sent before this procedure, unlike in the verify
                    // methods and AddAuditBackEnd.
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.AddUserActions"))
                    {
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@auditId", SqlDbType.BigInt, 0, ParameterDirection.Input, auditId);
                        // The caller sequence is not checked for Guid.Empty the way the parent
                        // sequence is, so it is always sent as its 36-character text.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@callerSequence", SqlDbType.Char, 36, ParameterDirection.Input, callerSequenceNo.ToString());
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@parentSequence", SqlDbType.Char, 36, ParameterDirection.Input, parentSeq);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@action", SqlDbType.NVarChar, 50, ParameterDirection.Input, auditAction.ToString());
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbGuid", SqlDbType.Char, 36, ParameterDirection.Input, udbGuid);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbName", SqlDbType.NVarChar, 255, ParameterDirection.Input, udbName);
                        // The Internet message id uses VarChar, not NVarChar, so it is sent as
                        // non-Unicode text, while the database name and email use NVarChar.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@inetMsgId", SqlDbType.VarChar, 255, ParameterDirection.Input, interMsgId);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@email", SqlDbType.NVarChar, 255, ParameterDirection.Input, email);
                        // An empty search query is replaced by DBNull.Value.ToString(), which is
                        // an empty string. This parameter therefore receives empty text rather
                        // than SQL NULL.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@searchQuery", SqlDbType.NText, 0, ParameterDirection.Input, string.IsNullOrEmpty(searchQuery) ? DBNull.Value.ToString() : searchQuery);
                        // Metadata is passed as given, with no NULL mapping, into a parameter
                        // declared with 4000 characters.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@metaData", SqlDbType.NVarChar, 4000, ParameterDirection.Input, metaData);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@status", SqlDbType.Bit, 0, ParameterDirection.Input, status);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@date", SqlDbType.DateTime, 0, ParameterDirection.Input, auditDate);

                        // This runs with no explicit transaction, so the single procedure call is
                        // the whole write.
                        sqlCmd.ExecuteNonQuery();
                    }
                }
                Trace.WriteLine("(MSSql) AddUserAuditTrail >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddUserAuditTrail. Error execute: {0}", sqlex.Message), CATEGORY);
                // Error 547 is SQL Server's constraint-conflict error, such as a foreign key
                // violation. It is reported as ForeignKeyFailed so callers can tell it apart from
                // other query failures; every other SQL error becomes QueryFailed.
                if (sqlex.Number == 547)
                    throw new AuditException(AuditError.ForeignKeyFailed, sqlex);
                else
                    throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddUserAuditTrail. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddUserAuditTrail. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Saves audit trail information
        /// </summary>
        /// <param name="connectionString">the database connection string</param>
        /// <param name="auditId">the audit id</param>
        /// <param name="callerSequenceNo">the caller sequence number</param>
        /// <param name="parentSequenceNo">the parent caller sequence number</param>
        /// <param name="auditAction">the action to be audited</param>	
        /// <param name="status">the status flag</param>
        /// <param name="auditDate">the auditing time</param>
        /// <param name="metaData">the metadata</param>
        /// <param name="dbGuid">the database guid</param>
        /// <param name="dbName">the database name</param>
        /// <param name="inetMsgId">the Internet message id</param>
        /// <param name="emailAddress">the email address</param>
        /// <exception cref="AuditException">Thrown when unable to write during the auditing process</exception>
        public void AddAuditTrail(string connectionString,
                                   long auditId,
                                   Guid callerSequenceNo,
                                   Guid parentSequenceNo,
                                   AuditAction auditAction,
                                   bool status,
                                   DateTime auditDate,
                                   string metaData,
                                   Guid dbGuid,
                                   string dbName,
                                   string inetMsgId,
                                   string emailAddress)
        {
            // The same NULL mapping as the overload above, used here for dbo.AddDLPActions. This
            // overload has no search query.
            object parentSeq = null;
            object udbGuid = null;
            object udbName = null;
            object interMsgId = null;
            object email = null;

            try
            {
                // The trace names this overload AddDLPAuditTrail.
                Trace.WriteLine(string.Format("(MSSql) AddDLPAuditTrail: audit id [{0}], action [{1}] >>", auditId, auditAction.ToString()), CATEGORY);

                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    // Guid.Empty parent and database Guids become NULL, and any other value is
                    // sent as a 36-character string.
                    if (parentSequenceNo == Guid.Empty)
                    {
                        parentSeq = DBNull.Value;
                    }
                    else
                    {
                        parentSeq = parentSequenceNo.ToString();
                    }

                    if (dbGuid == Guid.Empty)
                    {
                        udbGuid = DBNull.Value;
                    }
                    else
                    {
                        udbGuid = dbGuid.ToString();
                    }

                    // Null or empty database names, message ids and email addresses become SQL
                    // NULL, as in the user-action overload.
                    if (string.IsNullOrEmpty(dbName))
                    {
                        udbName = DBNull.Value;
                    }
                    else
                    {
                        udbName = dbName;
                    }

                    if (string.IsNullOrEmpty(inetMsgId))
                    {
                        interMsgId = DBNull.Value;
                    }
                    else
                    {
                        interMsgId = inetMsgId;
                    }

                    if (string.IsNullOrEmpty(emailAddress))
                    {
                        email = DBNull.Value;
                    }
                    else
                    {
                        email = emailAddress;
                    }

                    // dbo.AddDLPActions receives the same parameters as dbo.AddUserActions except
                    // @searchQuery, in the same order and with the same types.
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.AddDLPActions"))
                    {
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@auditId", SqlDbType.BigInt, 0, ParameterDirection.Input, auditId);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@callerSequence", SqlDbType.Char, 36, ParameterDirection.Input, callerSequenceNo.ToString());
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@parentSequence", SqlDbType.Char, 36, ParameterDirection.Input, parentSeq);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@action", SqlDbType.NVarChar, 50, ParameterDirection.Input, auditAction.ToString());
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbGuid", SqlDbType.Char, 36, ParameterDirection.Input, udbGuid);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbName", SqlDbType.NVarChar, 255, ParameterDirection.Input, udbName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@inetMsgId", SqlDbType.VarChar, 255, ParameterDirection.Input, interMsgId);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@email", SqlDbType.NVarChar, 255, ParameterDirection.Input, email);
                        // Metadata is passed as given into a 4000-character parameter.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@metaData", SqlDbType.NVarChar, 4000, ParameterDirection.Input, metaData);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@status", SqlDbType.Bit, 0, ParameterDirection.Input, status);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@date", SqlDbType.DateTime, 0, ParameterDirection.Input, auditDate);

                        sqlCmd.ExecuteNonQuery();
                    }
                }
                Trace.WriteLine("(MSSql) AddDLPAuditTrail >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddDLPAuditTrail. Error execute: {0}", sqlex.Message), CATEGORY);
                // A constraint conflict (error 547) becomes ForeignKeyFailed, and any other SQL
                // error becomes QueryFailed, the same as for user actions.
                if (sqlex.Number == 547)
                    throw new AuditException(AuditError.ForeignKeyFailed, sqlex);
                else
                    throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddDLPAuditTrail. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddDLPAuditTrail. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Add Business Engine Communication Entries
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="applicationId">the application id</param>
        /// <param name="auditId">the audit id</param>
        /// <param name="callerSequenceNo">the caller sequence number</param>
        /// <param name="userName">the login user</param>
        /// <param name="userDisplayName">the login user display name</param>
        /// <param name="userGuid">the login user GUID</param>
        /// <param name="methodName">the name of the method call</param>
        /// <param name="status">the status flag</param>
        /// <param name="auditDate">the audit time</param>
        /// <param name="inputData">the input data</param>
        /// <param name="metaData">the metadata</param>
        public void AddAuditTrail(string connectionString,
                                  string applicationId,
                                  long auditId,
                                  Guid callerSequenceNo,
                                  string userName,
                                  string userDisplayName,
                                  Guid userGuid,
                                  string methodName,
                                  bool status,
                                  DateTime auditDate,
                                  string inputData,
                                  string metaData)
        {
            // The trace names this overload AddBEAuditTrail. It records one method call with its
            // inputs through dbo.AddAuditBackEnd.
            try
            {
                Trace.WriteLine(string.Format("(MSSql) AddBEAuditTrail: applicationId [{0}], audit id [{1}], method [{2}] >>", applicationId, auditId, methodName), CATEGORY);

                // Declared inside the try block, so only the command below uses it. An empty
                // display name becomes SQL NULL.
                object userDispName;

                if (string.IsNullOrEmpty(userDisplayName))
                {
                    userDispName = DBNull.Value;
                }
                else
                {
                    userDispName = userDisplayName;
                }

                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    // The session option is set before dbo.AddAuditBackEnd, on the same
                    // connection, as in the verify methods.
                    string cmdText = "SET ARITHABORT ON";
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, CommandType.Text, cmdText))
                    {
                        sqlCmd.ExecuteNonQuery();
                    }

                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.AddAuditBackEnd"))
                    {
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@appId", SqlDbType.NVarChar, 50, ParameterDirection.Input, applicationId);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@auditId", SqlDbType.BigInt, 0, ParameterDirection.Input, auditId);
                        // This procedure names the caller sequence @callerSequenceNo, not
                        // @callerSequence as the action procedures do. The parameter name must
                        // match the procedure's own name for it.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@callerSequenceNo", SqlDbType.Char, 36, ParameterDirection.Input, callerSequenceNo.ToString());
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userName", SqlDbType.NVarChar, 255, ParameterDirection.Input, userName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userDisplayName", SqlDbType.NVarChar, 255, ParameterDirection.Input, userDispName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userGuid", SqlDbType.NVarChar, 255, ParameterDirection.Input, userGuid.ToString());
                        // The method name is limited to 50 characters.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@methodName", SqlDbType.NVarChar, 50, ParameterDirection.Input, methodName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@status", SqlDbType.Bit, 0, ParameterDirection.Input, status);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@date", SqlDbType.DateTime, 0, ParameterDirection.Input, auditDate);
                        // Input data and metadata are passed as given into 4000-character
                        // parameters, with no NULL mapping.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@inputData", SqlDbType.NVarChar, 4000, ParameterDirection.Input, inputData);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@metaData", SqlDbType.NVarChar, 4000, ParameterDirection.Input, metaData);

                        sqlCmd.ExecuteNonQuery();
                    }
                }
                Trace.WriteLine("(MSSql) AddBEAuditTrail >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddBEAuditTrail. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddBEAuditTrail. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddBEAuditTrail. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Add Import or Archive Audit trail
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="applicationId">the applicatio id</param>
        /// <param name="dbGuid">the PST guid</param>
        /// <param name="dbName">the PST name</param>
        /// <param name="totalMsgs">the total messages imported or archived</param>
        /// <param name="date">the audit date</param>
        /// <param name="auditSource">the source of the audit</param>
        public void AddAuditTrail(string connectionString,
                                        string applicationId,
                                        Guid dbGuid,
                                        string dbName,
                                        int totalMsgs,
                                        DateTime date,
                                        AuditSource auditSource)
        {
            try
            {
                // The trace names this overload AddImportAuditTrail, although it handles both
                // import and archive records.
                Trace.WriteLine(string.Format("(MSSql) AddImportAuditTrail: dbGuid [{0}], total messages [{1}] >>", dbGuid, totalMsgs), CATEGORY);
                // TransactionScopeOption.Suppress detaches this block from any ambient
                // System.Transactions transaction. The connection opened inside does not enlist,
                // so this record is written even if the caller's transaction later rolls back.
                using (new TransactionScope(TransactionScopeOption.Suppress))
                {
                    using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                    {
                        sqlConnection.Open();
                        // Only Import and Archive are handled. Any other AuditSource opens the
                        // connection and returns without writing, and no error is raised.
                        if (auditSource == AuditSource.Import)
                        {
                            using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.AddImportData"))
                            {
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@appId", SqlDbType.NVarChar, 50, ParameterDirection.Input, applicationId);
                                // The database Guid is sent as text even when it is empty; unlike
                                // the user-action writes, there is no NULL mapping in this
                                // overload.
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbGuid", SqlDbType.Char, 36, ParameterDirection.Input, dbGuid.ToString());
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbName", SqlDbType.NVarChar, 255, ParameterDirection.Input, dbName);
                                // The message count is passed as an Int with no range check, so
                                // zero or negative counts are stored as given.
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalMsgs", SqlDbType.Int, 0, ParameterDirection.Input, totalMsgs);
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@date", SqlDbType.DateTime, 0, ParameterDirection.Input, date);

                                sqlCmd.ExecuteNonQuery();
                            }
                        }
                        else if (auditSource == AuditSource.Archive)
                        {
                            // The archive branch mirrors the import branch, with the same
                            // parameters, but calls dbo.AddArchiveData.
                            using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.AddArchiveData"))
                            {
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@appId", SqlDbType.NVarChar, 50, ParameterDirection.Input, applicationId);
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbGuid", SqlDbType.Char, 36, ParameterDirection.Input, dbGuid.ToString());
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbName", SqlDbType.NVarChar, 255, ParameterDirection.Input, dbName);
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalMsgs", SqlDbType.Int, 0, ParameterDirection.Input, totalMsgs);
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@date", SqlDbType.DateTime, 0, ParameterDirection.Input, date);

                                sqlCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                Trace.WriteLine("(MSSql) AddImportAuditTrail >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddImportAuditTrail. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddImpotAuditTrail. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddImpotAuditTrail. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Add Retention Audit trail
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="applicationId">the applicatio id</param>
        /// <param name="dbGuid">the PST guid</param>
        /// <param name="dbName">the PST name</param>
        /// <param name="ruleGuid">the retention rule guid</param>
        /// <param name="ruleName">the retention rule name</param>
        /// <param name="rule">the retention rule</param>
        /// <param name="totalMsgs">the total messages imported or archived</param>
        /// <param name="date">the audit date</param>
        public void AddAuditTrail(string connectionString,
                                        string applicationId,
                                        Guid dbGuid,
                                        string dbName,
                                        Guid ruleGuid,
                                        string ruleName,
                                        string rule,                                        
                                        int totalMsgs,
                                        DateTime date)
        {
            try
            {
                // The trace names this overload AddRetentionAuditTrail. It records a rule, the
                // database it ran against and the message count.
                Trace.WriteLine(string.Format("(MSSql) AddRetentionAuditTrail: dbGuid [{0}], ruleGuid [{1}], total messages [{2}] >>", dbGuid, ruleGuid, totalMsgs), CATEGORY);
                // This overload does not suppress the ambient transaction, so with default
                // connection settings the connection enlists in one if the caller has one open.
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.AddRetentionData"))
                    {
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@appId", SqlDbType.NVarChar, 50, ParameterDirection.Input, applicationId);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@ruleGuid", SqlDbType.Char, 36, ParameterDirection.Input, ruleGuid.ToString());
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@ruleName", SqlDbType.NVarChar, 255, ParameterDirection.Input, ruleName);
                        // The full rule text goes into an NText parameter, which has no declared
                        // length limit here.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@ruleData", SqlDbType.NText, 0, ParameterDirection.Input, rule);
                        // The database and rule Guids are sent as text with no NULL mapping.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbGuid", SqlDbType.Char, 36, ParameterDirection.Input, dbGuid.ToString());
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbName", SqlDbType.NVarChar, 255, ParameterDirection.Input, dbName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalMsgs", SqlDbType.Int, 0, ParameterDirection.Input, totalMsgs);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@date", SqlDbType.DateTime, 0, ParameterDirection.Input, date);

                        sqlCmd.ExecuteNonQuery();
                    }
                }
                Trace.WriteLine("(MSSql) AddRetentionAuditTrail >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddRetentionAuditTrail. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddRetentionAuditTrail. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddRetentionAuditTrail. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Add Configuration Audit trail
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="auditId">the audit id</param>
        /// <param name="callerSequenceNo">the caller sequence number</param>
        /// <param name="newConfig">the new config</param>
        /// <param name="prevConfig">the prev config</param>
        /// <param name="sectionChanged">the type of configuration section</param>
        /// <param name="date">the audit date</param>
        public void AddAuditTrail(string connectionString,
                                     long auditId,
                                     Guid callerSequenceNo,
                                     string newConfig,
                                     string prevConfig,
                                     CSType sectionChanged,
                                     DateTime date)
        {
            // This try block has only a finally. Exceptions raised while creating or opening the
            // connection or beginning the transaction are not mapped to AuditException here and
            // reach the caller as thrown.
            try
            {
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    // All writes below run in one local transaction. The configuration row and
                    // every access-control row commit together, and if anything throws before
                    // Commit, disposing the transaction rolls its work back.
                    using (SqlTransaction tran = sqlConnection.BeginTransaction())
                    {
                        try
                        {
                            // The section is logged by its enum name, the same text stored in
                            // @section.
                            Trace.WriteLine(string.Format("(MSSql) AddConfigurationAuditTrail: section [{0}] >>", sectionChanged.ToString()), CATEGORY);
                            // dbo.AddConfiguration stores the new and previous configuration text
                            // and returns the new row's id.
                            using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.AddConfiguration"))
                            {
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@auditId", SqlDbType.BigInt, 0, ParameterDirection.Input, auditId);
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@callerSequenceNo", SqlDbType.Char, 36, ParameterDirection.Input, callerSequenceNo.ToString());
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@section", SqlDbType.NVarChar, 128, ParameterDirection.Input, sectionChanged.ToString());
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@newConfig", SqlDbType.NText, 0, ParameterDirection.Input, newConfig);
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@prevConfig", SqlDbType.NText, 0, ParameterDirection.Input, prevConfig);
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@date", SqlDbType.DateTime, 0, ParameterDirection.Input, date);
                                // Output parameter carrying the id of the new configuration row,
                                // which links the access-control rows written below.
                                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@configId", SqlDbType.BigInt, 0, ParameterDirection.Output, null);

                                // A command on a connection with a pending local transaction must
                                // be given that transaction before it runs, or SqlClient throws
                                // InvalidOperationException.
                                sqlCmd.Transaction = tran;
                                sqlCmd.ExecuteNonQuery();

                                // Only the Security section is diffed into access-control rows;
                                // other sections store just the before and after text.
                                if (sectionChanged == CSType.Security)
                                {
                                    // Read after ExecuteNonQuery. A NULL output cannot be cast to
                                    // long, so the call ends as QueryFailed and the transaction
                                    // rolls back.
                                    long configId = (long)sqlCmd.Parameters["@configId"].Value;
                                    CSSecurity currentConfig = null;
                                    CSSecurity prevFullConfig = null;

                                    Trace.WriteLine("GetAccessData", CATEGORY);
                                    // AuditBase.LoadXml turns both XML strings into CSSecurity
                                    // objects, so the old and new settings can be compared member
                                    // by member.
                                    AuditBase ab = new AuditBase(CATEGORY);
                                    currentConfig = ab.LoadXml(newConfig);
                                    prevFullConfig = ab.LoadXml(prevConfig);

                                    // Groups and accounts are fetched once and passed to
                                    // GetGroupName and GetUserName, which scan these arrays
                                    // linearly for each lookup in the diff.
                                    AdaInformation adaInfo = AdaInformation.CreateInstance();
                                    AdaGroup[] groups = adaInfo.GetGroups();
                                    AdaIdentity[] users = adaInfo.GetAccounts();
                                    // Scratch outputs reused by the lookups below; each lookup
                                    // overwrites them before they are read.
                                    string groupDisplayName = string.Empty;
                                    string managerName = string.Empty;
                                    string groupName = string.Empty;
                                    string userName = string.Empty;
                                    string originalDisplayName = string.Empty;
                                    string name = string.Empty;

                                    Trace.WriteLine("Comparing full access groups", CATEGORY);
                                    // The comparison ignores case, so "ABC" and "abc" count as
                                    // unchanged. When they differ: old empty and new B adds B; old
                                    // A and new B adds B and removes A; old A and new empty
                                    // removes A only.
                                    if (!currentConfig.FullAccessGroup.Equals(prevFullConfig.FullAccessGroup, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // A non-empty new group is recorded as granted with
                                        // AccessType.FullAccess. The setting must be Guid text;
                                        // otherwise the Guid constructor throws and the whole save
                                        // rolls back.
                                        if (!string.IsNullOrEmpty(currentConfig.FullAccessGroup))
                                        {
                                            // Add Account
                                            AddAccessControl(sqlConnection, tran, configId, new Guid(currentConfig.FullAccessGroup), GetGroupName(groups, currentConfig.FullAccessGroup, out groupDisplayName), groupDisplayName, Guid.Empty, null, null, AccessType.FullAccess, true);
                                        }
                                        // The old group is recorded as revoked when the old value
                                        // is set or the new one is empty. In the three cases above
                                        // this adds a removal only where an old group existed.
                                        if (!string.IsNullOrEmpty(prevFullConfig.FullAccessGroup) || string.IsNullOrEmpty(currentConfig.FullAccessGroup))
                                        {
                                            // Remove Account
                                            AddAccessControl(sqlConnection, tran, configId, new Guid(prevFullConfig.FullAccessGroup), GetGroupName(groups, prevFullConfig.FullAccessGroup, out groupDisplayName), groupDisplayName, Guid.Empty, null, null, AccessType.FullAccess, false);
                                        }
                                    }

                                    Trace.WriteLine("Comparing Group Managers", CATEGORY);
                                    // Manager assignments are keyed as "{Group}_{Manager}", so the
                                    // same group with a different manager is a different key.
                                    // Changing a group's manager from M1 to M2 records M1 as
                                    // removed and M2 as added.
                                    Dictionary<string, ManagedGroup> prevGroups = new Dictionary<string, ManagedGroup>();
                                    if (prevFullConfig.AccessGroups != null)
                                    {
                                        foreach (ManagedGroup group in prevFullConfig.AccessGroups)
                                        {
                                            // Dictionary.Add throws on a repeated key, so a
                                            // configuration that lists the same group and manager
                                            // twice fails the save, and the save is rolled back.
                                            prevGroups.Add(string.Format("{0}_{1}", group.Group, group.Manager), group);
                                        }
                                    }

                                    Dictionary<string, ManagedGroup> currGroups = new Dictionary<string, ManagedGroup>();
                                    if (currentConfig.AccessGroups != null)
                                    {
                                        foreach (ManagedGroup group in currentConfig.AccessGroups)
                                        {
                                            currGroups.Add(string.Format("{0}_{1}", group.Group, group.Manager), group);
                                        }
                                    }

                                    // Removals are written first: pairs present before but not now
                                    // are recorded as revoked Manager entries, with the manager as
                                    // the user and the group as the access target.
                                    foreach (KeyValuePair<string, ManagedGroup> pair in prevGroups)
                                    {
                                        if (!currGroups.ContainsKey(pair.Key))
                                        {
                                            // Remove group and manager
                                            AddAccessControl(sqlConnection, tran, configId, new Guid(pair.Value.Manager), GetUserName(users, pair.Value.Manager, out managerName), managerName, new Guid(pair.Value.Group), GetGroupName(groups, pair.Value.Group, out groupName), groupName, AccessType.Manager, false);
                                        }
                                    }
                                    // Then pairs present now but not before are recorded as
                                    // granted, with the same user and target roles.
                                    foreach (KeyValuePair<string, ManagedGroup> pair in currGroups)
                                    {
                                        if (!prevGroups.ContainsKey(pair.Key))
                                        {
                                            // Add group and manager
                                            AddAccessControl(sqlConnection, tran, configId, new Guid(pair.Value.Manager), GetUserName(users, pair.Value.Manager, out managerName), managerName, new Guid(pair.Value.Group), GetGroupName(groups, pair.Value.Group, out groupName), groupName, AccessType.Manager, true);
                                        }
                                    }

                                    Trace.WriteLine("Comparing User Access Control", CATEGORY);
                                    // Despite its name, this dictionary is filled from
                                    // currentConfig, the new settings, while currUsers below is
                                    // filled from prevFullConfig, the old ones. The two loops
                                    // after them use the names in line with that.
                                    Dictionary<string, UsersMapper> prevUsers = new Dictionary<string, UsersMapper>();
                                    if (currentConfig.UsersMap != null)
                                    {
                                        foreach (UserMapper user in currentConfig.UsersMap)
                                        {
                                            foreach (string u in user.NewUsers)
                                            {
                                                // The key is the original user's Guid followed
                                                // directly by the new user's string, with no
                                                // separator. Each pair of original user and added
                                                // user becomes one entry.
                                                prevUsers.Add(string.Format("{0}{1}", user.OriginalUser.UserGuid, u), new UsersMapper(user.OriginalUser.UserGuid, u, user.OriginalUser.UserName));
                                            }
                                        }
                                    }

                                    Dictionary<string, UsersMapper> currUsers = new Dictionary<string, UsersMapper>();
                                    if (prevFullConfig.UsersMap != null)
                                    {
                                        foreach (UserMapper user in prevFullConfig.UsersMap)
                                        {
                                            foreach (string u in user.NewUsers)
                                            {
                                                currUsers.Add(string.Format("{0}{1}", user.OriginalUser.UserGuid, u), new UsersMapper(user.OriginalUser.UserGuid, u, user.OriginalUser.UserName));
                                            }
                                        }
                                    }

                                    // Pairs found in the old settings (currUsers) but not in the
                                    // new ones (prevUsers) are recorded as revoked.
                                    // GetOriginalUserName splits the stored original name into
                                    // login and display parts.
                                    foreach (KeyValuePair<string, UsersMapper> pair in currUsers)
                                    {
                                        if (!prevUsers.ContainsKey(pair.Key))
                                        {
                                            // Remove user
                                            AddAccessControl(sqlConnection, tran, configId, new Guid(pair.Value.newUser), GetUserName(users, pair.Value.newUser, out userName), userName, new Guid(pair.Value.originalUser), GetOriginalUserName(pair.Value.originalName, out originalDisplayName), originalDisplayName, AccessType.User, false);
                                        }
                                    }
                                    // Pairs found in the new settings but not in the old ones are
                                    // recorded as granted.
                                    foreach (KeyValuePair<string, UsersMapper> pair in prevUsers)
                                    {
                                        if (!currUsers.ContainsKey(pair.Key))
                                        {
                                            // Add user
                                            AddAccessControl(sqlConnection, tran, configId, new Guid(pair.Value.newUser), GetUserName(users, pair.Value.newUser, out userName), userName, new Guid(pair.Value.originalUser), GetOriginalUserName(pair.Value.originalName, out originalDisplayName), originalDisplayName, AccessType.User, true);
                                        }
                                    }

                                    Trace.WriteLine("Comparing Shared Mailboxes", CATEGORY);
                                    // Shared mailbox entries are keyed on the string form of the
                                    // mailbox together with the group, as "{Mailbox}_{Group}".
                                    Dictionary<string, SharedMailbox> prevShare = new Dictionary<string, SharedMailbox>();
                                    if (prevFullConfig.SharedMailboxes != null)
                                    {
                                        foreach (SharedMailbox share in prevFullConfig.SharedMailboxes)
                                        {
                                            prevShare.Add(string.Format("{0}_{1}", share.Mailbox, share.Group), share);
                                        }
                                    }

                                    Dictionary<string, SharedMailbox> currShare = new Dictionary<string, SharedMailbox>();
                                    if (currentConfig.SharedMailboxes != null)
                                    {
                                        foreach (SharedMailbox share in currentConfig.SharedMailboxes)
                                        {
                                            currShare.Add(string.Format("{0}_{1}", share.Mailbox, share.Group), share);
                                        }
                                    }

                                    // Revoked entries record the group as the user and the mailbox
                                    // owner's Guid as the access target. This is the reverse of
                                    // the manager rows above, where the person is the user.
                                    foreach (KeyValuePair<string, SharedMailbox> pair in prevShare)
                                    {
                                        if (!currShare.ContainsKey(pair.Key))
                                        {
                                            // Remove Shared mailbox and group
                                            AddAccessControl(sqlConnection, tran, configId, new Guid(pair.Value.Group), GetGroupName(groups, pair.Value.Group, out groupName), groupName, new Guid(pair.Value.Mailbox.UserGuid), GetUserName(users, pair.Value.Mailbox.UserGuid, out name), name, AccessType.SharedMailbox, false);
                                        }
                                    }
                                    // Then mailbox and group pairs that are new in this
                                    // configuration are recorded as granted.
                                    foreach (KeyValuePair<string, SharedMailbox> pair in currShare)
                                    {
                                        if (!prevShare.ContainsKey(pair.Key))
                                        {
                                            // Add Shared mailbox and group
                                            AddAccessControl(sqlConnection, tran, configId, new Guid(pair.Value.Group), GetGroupName(groups, pair.Value.Group, out groupName), groupName, new Guid(pair.Value.Mailbox.UserGuid), GetUserName(users, pair.Value.Mailbox.UserGuid, out name), name, AccessType.SharedMailbox, true);
                                        }
                                    }
                                }
                            }
                            // Commit is reached only if the configuration insert and every
                            // access-control row succeeded. The success trace follows the commit.
                            tran.Commit();
                            Trace.WriteLine("(MSSql) AddConfigurationAuditTrail >> Successful", CATEGORY);
                        }                        
                        catch (SqlException sqlex)
                        {
                            Trace.WriteLine(string.Format("Error: (MSSql) AddConfigurationAuditTrail. Error execute: {0}", sqlex.Message), CATEGORY);
                            // A constraint conflict (error 547) becomes ForeignKeyFailed, and any
                            // other SQL error becomes QueryFailed. Throwing here leaves the using
                            // block, which rolls the transaction back.
                            if (sqlex.Number == 547)
                                throw new AuditException(AuditError.ForeignKeyFailed, sqlex);
                            else
                                throw new AuditException(AuditError.QueryFailed, sqlex);
                        }
                        catch (DataException de)
                        {
                            Trace.WriteLine(string.Format("Error: (MSSql) AddConfigurationAuditTrail. Error execute: {0}", de.Message), CATEGORY);
                            throw new AuditException(AuditError.QueryFailed, de);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine(string.Format("Error: (MSSql) AddConfigurationAuditTrail. Error execute: {0}", e.Message), CATEGORY);
                            throw new AuditException(AuditError.QueryFailed, e);
                        }
                    }
                }
            }
            finally
            {
                // DisposeContext runs even when the exception came from outside the inner catch
                // blocks.
                sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Add BradaTro Historic Action
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="callerSequenceNo">the caller sequence number</param>
        /// <param name="hostName">the hostName</param>
        /// <param name="spid">the SPID</param>
        /// <param name="action">the trace action</param>
        public void AddBradatroAction(string connectionString, 
                                       Guid callerSequenceNo, 
                                       string hostName, 
                                       Nullable<int> spid, 
                                       TraceAction action)
        {
            try
            {
                // Opens its own connection for the single write. The other overload below reuses a
                // connection the caller already has open.
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    
                    // SetBradatroAction performs the insert. A null spid is passed through and
                    // stored as SQL NULL.
                    SetBradatroAction(sqlConnection, callerSequenceNo, hostName, spid, action);                       
                }
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddTraceActionsAuditTrail. Error execute: {0}", sqlex.Message), CATEGORY);
                // A constraint conflict (error 547) becomes ForeignKeyFailed and any other SQL
                // error becomes QueryFailed.
                if (sqlex.Number == 547)
                    throw new AuditException(AuditError.ForeignKeyFailed, sqlex);
                else
                    throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddTraceActionsAuditTrail. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddTraceActionsAuditTrail. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Add BradaTro Historic Action
        /// </summary>
        /// <param name="sqlConnection">the open connection</param>
        /// <param name="callerSequenceNo">the caller sequence number</param>
        /// <param name="hostName">the hostName</param>
        /// <param name="spid">the SPID</param>
        /// <param name="action">the trace action</param>
        public void AddBradatroAction(SqlConnection sqlConnection, 
                                       Guid callerSequenceNo, 
                                       string hostName, 
                                       Nullable<int> spid, 
                                       TraceAction action)
        {
            // The caller owns this connection: it must already be open, and this overload neither
            // closes it nor calls DisposeContext, unlike the overload above.
            try
            {
                // Errors are mapped the same way as in the connection-string overload.
                SetBradatroAction(sqlConnection, callerSequenceNo, hostName, spid, action);                                
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddTraceActionsAuditTrail. Error execute: {0}", sqlex.Message), CATEGORY);
                if (sqlex.Number == 547)
                    throw new AuditException(AuditError.ForeignKeyFailed, sqlex);
                else
                    throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddTraceActionsAuditTrail. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) AddTraceActionsAuditTrail. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
        }

        /// <summary>
        /// Dummy method for backward compatibility
        /// </summary>
        /// <param name="userName">the user name</param>
        /// <param name="messageID">the message ID</param>
        /// <param name="inetMsgID">the Internet message id</param>
        /// <param name="subject">the message subject</param>
        /// <param name="sender">the sender id</param>
        /// <param name="recipients">the message recipients</param>
        /// <param name="sentDate">the date the message was sent</param>
        /// <param name="auditAction">the action to be audited</param>
        /// <param name="status">the status</param>
        /// <param name="databaseID">the database Guid</param>
        /// <returns>the status</returns>
        public bool AddAuditTrail(string userName, int messageID, string inetMsgID, string subject, string sender, string recipients, string sentDate, AuditAction auditAction, string status, string databaseID)
        {
            // Always throws; nothing is written and no status is returned.
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Get Import Message Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="dbGuid">the PST GUID</param>
        /// <param name="dateFrom">the start date</param>
        /// <param name="dateTo">the end date</param>
        /// <param name="sortColumn">the sort column</param>
        /// <param name="startRowIndex">the start row index (page *n*)</param>
        /// <param name="maxRows">the number of rows per page</param>
        /// <param name="totalRows">out parameter for the total number of rows in the result</param>
        /// <returns>the import data array</returns>
        public ImportData[] GetImportData(string connectionString, 
            Guid dbGuid, 
            Nullable<DateTime> dateFrom, 
            Nullable<DateTime> dateTo, 
            SortColumn sortColumn, 
            int startRowIndex, 
            int maxRows, 
            out int totalRows)
        {
            // Collects one ImportData per row of the requested page. It is returned as an array
            // after DisposeContext has run.
            List<ImportData> al = new List<ImportData>();
            ImportData impData = null; 
            object uDbGuid = null;
            object uDateFrom = null;
            object uDateTo = null;
            try
            {
                Trace.WriteLine(string.Format("(MSSql) GetImportData: order by [{0}], dbGuid [{1}], dateFrom [{2}], dateTo [{3}] >>", sortColumn, dbGuid, dateFrom, dateTo), CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetImportData"))
                    {
                        // An empty Guid and unset dates are sent as SQL NULL; set values go as a
                        // Guid string and as DateTime values.
                        if (dbGuid == Guid.Empty)
                        {
                            uDbGuid = DBNull.Value;
                        }
                        else
                        {
                            uDbGuid = dbGuid.ToString();
                        }
                        if (!dateFrom.HasValue)
                        {
                            uDateFrom = DBNull.Value;
                        }
                        else
                        {
                            uDateFrom = dateFrom;
                        }
                        if (!dateTo.HasValue)
                        {
                            uDateTo = DBNull.Value;
                        }
                        else
                        {
                            uDateTo = dateTo;
                        }

                        // The database Guid goes as text in an NVarChar(50) parameter, which a
                        // 36-character Guid string fits.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbGuid", SqlDbType.NVarChar, 50, ParameterDirection.Input, uDbGuid);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateFrom", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateFrom);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateTo", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateTo);
                        // The SortColumn enum value is sent as its integer. startRowIndex and
                        // maxRows select the page, and @totalRows comes back with the full match
                        // count.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@sortColumn", SqlDbType.Int, 0, ParameterDirection.Input, sortColumn);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@startRowIndex", SqlDbType.Int, 0, ParameterDirection.Input, startRowIndex);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@maximumRows", SqlDbType.Int, 0, ParameterDirection.Input, maxRows);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalRows", SqlDbType.Int, 0, ParameterDirection.Output, null);

                        // SingleResult tells the provider that only the first result set is
                        // needed.
                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                impData = new ImportData();
                                // GetString, GetInt32 and GetDateTime throw on NULL values, so a
                                // NULL in any of these three columns fails the call with
                                // QueryFailed.
                                impData.DbName = dr.GetString(dr.GetOrdinal("DatabaseName"));
                                impData.TotalMessages = dr.GetInt32(dr.GetOrdinal("TotalMessages"));
                                impData.Date = dr.GetDateTime(dr.GetOrdinal("AuditDate"));
                                al.Add(impData);
                            }                            
                        }
                        // SqlClient fills output parameters only once the reader is closed, which
                        // is why this read comes after the reader's using block. A NULL count
                        // cannot be unboxed to int and throws.
                        totalRows = (int)sqlCmd.Parameters["@totalRows"].Value;
                    }
                }
                Trace.WriteLine("(MSSql) GetImportData >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetImportData. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetImportData. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetImportData. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            // Empty when the page has no rows; totalRows is still set from the procedure.
            return al.ToArray();
        }

        /// <summary>
        /// Get Archive Message Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="dbGuid">the PST GUID</param>
        /// <param name="dateFrom">the start date</param>
        /// <param name="dateTo">the end date</param>
        /// <param name="sortColumn">the sort column</param>
        /// <param name="startRowIndex">the start row index (page *n*)</param>
        /// <param name="maxRows">the number of rows per page</param>
        /// <param name="totalRows">out parameter for the total number of rows in the result</param>
        /// <returns>the archive data array</returns>
        public ArchiveData[] GetArchiveData(string connectionString, 
            Guid dbGuid, 
            Nullable<DateTime> dateFrom, 
            Nullable<DateTime> dateTo, 
            SortColumn sortColumn, 
            int startRowIndex, 
            int maxRows, 
            out int totalRows)
        {
            // Collects one ArchiveData per row of the requested page.
            List<ArchiveData> al = new List<ArchiveData>();
            ArchiveData arcData = null;
            object uDbGuid = null;
            object uDateFrom = null;
            object uDateTo = null;
            try
            {
                Trace.WriteLine(string.Format("(MSSql) GetArchiveData: order by [{0}], dbGuid [{1}], dateFrom [{2}], dateTo [{3}] >>", sortColumn, dbGuid, dateFrom, dateTo), CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    // Same filters and paging as GetImportData, but against dbo.GetArchiveData.
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetArchiveData"))
                    {
                        if (dbGuid == Guid.Empty)
                        {
                            uDbGuid = DBNull.Value;
                        }
                        else
                        {
                            uDbGuid = dbGuid.ToString();
                        }
                        if (!dateFrom.HasValue)
                        {
                            uDateFrom = DBNull.Value;
                        }
                        else
                        {
                            uDateFrom = dateFrom;
                        }
                        if (!dateTo.HasValue)
                        {
                            uDateTo = DBNull.Value;
                        }
                        else
                        {
                            uDateTo = dateTo;
                        }

                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbGuid", SqlDbType.NVarChar, 50, ParameterDirection.Input, uDbGuid);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateFrom", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateFrom);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateTo", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateTo);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@sortColumn", SqlDbType.Int, 0, ParameterDirection.Input, sortColumn);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@startRowIndex", SqlDbType.Int, 0, ParameterDirection.Input, startRowIndex);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@maximumRows", SqlDbType.Int, 0, ParameterDirection.Input, maxRows);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalRows", SqlDbType.Int, 0, ParameterDirection.Output, null);

                        // The reader covers only the first result set; the three columns must be
                        // non-NULL, as in GetImportData.
                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                arcData = new ArchiveData();
                                arcData.DbName = dr.GetString(dr.GetOrdinal("DatabaseName"));
                                arcData.TotalMessages = dr.GetInt32(dr.GetOrdinal("TotalMessages"));
                                arcData.Date = dr.GetDateTime(dr.GetOrdinal("AuditDate"));
                                al.Add(arcData);
                            }                            
                        }
                        // Read after the reader is closed so the output parameter has been filled.
                        totalRows = (int)sqlCmd.Parameters["@totalRows"].Value;
                    }
                }
                Trace.WriteLine("(MSSql) GetArchiveData >> Successful", CATEGORY);
            }
            catch (Exception e)
            {
                // A single handler covers all failures. A SqlException whose Number equals
                // SPROC_NOT_FOUND is reported as OldAuditSchema, and anything else as QueryFailed.
                // The check compares the exact type, and the trace line adds the SQL error number
                // when there is one.
                AuditError error = AuditError.QueryFailed;
                if (e.GetType() == typeof(System.Data.SqlClient.SqlException) && ((SqlException)e).Number == SPROC_NOT_FOUND)
                {
                    error = AuditError.OldAuditSchema;
                }
                Trace.WriteLine(string.Format("Error: (MSSql) GetArchiveData. Error execute: {0} Exception number: {1}", e.Message, (e is SqlException ? ((SqlException)e).Number.ToString() : string.Empty)), CATEGORY);
                throw new AuditException(error, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            return al.ToArray();
        }

        /// <summary>
        /// Get Import Filter Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <returns>the import filter details</returns>
        public Dictionary<string, string> GetImportFilters(string connectionString)
        {
            // Maps each database Guid to its names. When the same Guid has several rows the names
            // are joined with ", ", so rows (g1, A), (g1, B), (g2, C) give g1 → "A, B" and g2 →
            // "C".
            Dictionary<string, string> data = new Dictionary<string, string>();
            string key = string.Empty;
            string value = string.Empty;
            try
            {
                Trace.WriteLine("(MSSql) GetImportFilters", CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetImportFilters"))
                    {
                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                key = dr.GetString(dr.GetOrdinal("DatabaseGuid"));
                                // Remove followed by Add rewrites the entry with the next name
                                // appended. Names appear in the order the rows arrive.
                                if (data.TryGetValue(key, out value))
                                {
                                    data.Remove(key);
                                    data.Add(key, string.Format("{0}, {1}", value, dr.GetString(dr.GetOrdinal("DatabaseName"))));
                                }
                                else
                                {
                                    data.Add(key, dr.GetString(dr.GetOrdinal("DatabaseName")));
                                }
                            }
                        }
                    }
                }
                Trace.WriteLine("(MSSql) GetImportFilters >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetImportFilters. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetImportFilters. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetImportFilters. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            // Empty when the procedure returns no rows.
            return data;
        }

        /// <summary>
        /// Get Archive Filter Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <returns>the archive filter details</returns>
        public Dictionary<string, string> GetArchiveFilters(string connectionString)
        {
            // Same grouping as GetImportFilters, but failures are mapped as in GetArchiveData, so
            // a missing procedure is reported as OldAuditSchema.
            Dictionary<string, string> data = new Dictionary<string, string>();
            string key = string.Empty;
            string value = string.Empty;
            try
            {
                Trace.WriteLine("(MSSql) GetArchiveFilters", CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetArchiveFilters"))
                    {
                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                key = dr.GetString(dr.GetOrdinal("DatabaseGuid"));
                                if (data.TryGetValue(key, out value))
                                {
                                    data.Remove(key);
                                    data.Add(key, string.Format("{0}, {1}", value, dr.GetString(dr.GetOrdinal("DatabaseName"))));
                                }
                                else
                                {
                                    data.Add(key, dr.GetString(dr.GetOrdinal("DatabaseName")));
                                }
                            }
                        }
                    }
                }
                Trace.WriteLine("(MSSql) GetArchiveFilters >> Successful", CATEGORY);
            }
            catch (Exception e)
            {
                AuditError error = AuditError.QueryFailed;
                // Only an exact SqlException with the sproc-not-found number changes the error
                // code.
                if (e.GetType() == typeof(System.Data.SqlClient.SqlException) && ((SqlException)e).Number == SPROC_NOT_FOUND)
                {
                    error = AuditError.OldAuditSchema;
                }
                Trace.WriteLine(string.Format("Error: (MSSql) GetArchiveFilters. Error execute: {0} Exception number: {1}", e.Message, (e is SqlException ? ((SqlException)e).Number.ToString() : string.Empty)), CATEGORY);
                throw new AuditException(error, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            return data;
        }

        /// <summary>
        /// Get Retention Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="dbGuid">the PST GUID</param>
        /// <param name="ruleGuid">the retention rule guid</param>
        /// <param name="dateFrom">the start date</param>
        /// <param name="dateTo">the end date</param>
        /// <param name="sortColumn">the sort column</param>
        /// <param name="startRowIndex">the start row index (page *n*)</param>
        /// <param name="maxRows">the number of rows per page</param>
        /// <param name="totalRows">out parameter for the total number of rows in the result</param>
        /// <returns>the rentetion data array</returns>
        public RetentionData[] GetRetentionData(string connectionString,
            Guid dbGuid,
            Guid ruleGuid,
            Nullable<DateTime> dateFrom,
            Nullable<DateTime> dateTo,
            SortColumn sortColumn,
            int startRowIndex,
            int maxRows,
            out int totalRows)
        {
            // Collects one RetentionData per row of the requested page.
            List<RetentionData> al = new List<RetentionData>();
            RetentionData retData = null;
            object uDbGuid = null;
            object uRuleGuid = null;
            object uDateFrom = null;
            object uDateTo = null;
            try
            {
                Trace.WriteLine(string.Format("(MSSql) GetRetetentionData: order by [{0}], dbGuid [{1}], dateFrom [{2}], dateTo [{3}] >>", sortColumn, dbGuid, dateFrom, dateTo), CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetRetentionData"))
                    {
                        // Empty database or rule Guids and unset dates become SQL NULL.
                        if (dbGuid == Guid.Empty)
                        {
                            uDbGuid = DBNull.Value;
                        }
                        else
                        {
                            uDbGuid = dbGuid.ToString();
                        }
                        if (ruleGuid == Guid.Empty)
                        {
                            uRuleGuid = DBNull.Value;
                        }
                        else
                        {
                            uRuleGuid = ruleGuid.ToString();
                        }
                        if (!dateFrom.HasValue)
                        {
                            uDateFrom = DBNull.Value;
                        }
                        else
                        {
                            uDateFrom = dateFrom;
                        }
                        if (!dateTo.HasValue)
                        {
                            uDateTo = DBNull.Value;
                        }
                        else
                        {
                            uDateTo = dateTo;
                        }

                        // Guids go as Char(36), the exact length of Guid.ToString().
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbGuid", SqlDbType.Char, 36, ParameterDirection.Input, uDbGuid);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@ruleGuid", SqlDbType.Char, 36, ParameterDirection.Input, uRuleGuid);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateFrom", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateFrom);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateTo", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateTo);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@sortColumn", SqlDbType.Int, 0, ParameterDirection.Input, sortColumn);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@startRowIndex", SqlDbType.Int, 0, ParameterDirection.Input, startRowIndex);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@maximumRows", SqlDbType.Int, 0, ParameterDirection.Input, maxRows);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalRows", SqlDbType.Int, 0, ParameterDirection.Output, null);

                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                // All four columns must be non-NULL or the typed getters throw and
                                // the call ends as QueryFailed.
                                retData = new RetentionData();
                                retData.DbName = dr.GetString(dr.GetOrdinal("DatabaseName"));
                                retData.RuleName = dr.GetString(dr.GetOrdinal("RuleName"));
                                retData.TotalMessages = dr.GetInt32(dr.GetOrdinal("TotalMessages"));
                                retData.Date = dr.GetDateTime(dr.GetOrdinal("AuditDate"));
                                al.Add(retData);
                            }                            
                        }
                        totalRows = (int)sqlCmd.Parameters["@totalRows"].Value;
                    }
                }
                Trace.WriteLine("(MSSql) GetRetentionData >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetRetentionData. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetRetentionData. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetRetentionData. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            return al.ToArray();
        }

        /// <summary>
        /// Get Retention Filter Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="dbDetails">the database details</param>
        /// <param name="ruleDetails">the rules details</param>
        public void GetRetentionFilters(string connectionString,
            out Dictionary<string, string> dbDetails,
            out Dictionary<string, string> ruleDetails)
        {
            // Both dictionaries are created first, so both out parameters are assigned on every
            // path, as out parameters must be.
            dbDetails = new Dictionary<string, string>();
            ruleDetails = new Dictionary<string, string>();
            string key = string.Empty;
            string value = string.Empty;
            string key2 = string.Empty;
            string value2 = string.Empty;
            try
            {
                Trace.WriteLine("(MSSql) GetRetentionFilters", CATEGORY);

                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetRetentionFilters"))
                    {
                        // Default behavior is used because the procedure returns two result sets,
                        // databases and then rules; SingleResult would leave only the first.
                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.Default))
                        {
                            while (dr.Read())
                            {
                                // Database names that share a Guid are joined with ", " in row
                                // order.
                                key = dr.GetString(dr.GetOrdinal("DatabaseGuid"));
                                if (dbDetails.TryGetValue(key, out value))
                                {
                                    dbDetails.Remove(key);
                                    dbDetails.Add(key, string.Format("{0}, {1}", value, dr.GetString(dr.GetOrdinal("DatabaseName"))));
                                }
                                else
                                {
                                    dbDetails.Add(key, dr.GetString(dr.GetOrdinal("DatabaseName")));
                                }
                            }
                            // Moves to the second result set, which holds the rules. If there is
                            // none, the loop below reads nothing and ruleDetails stays empty.
                            dr.NextResult();
                            while (dr.Read())
                            {
                                // Rule names that share a rule Guid are joined with ", ", the same
                                // way as database names.
                                key2 = dr.GetString(dr.GetOrdinal("RuleGuid"));
                                if (ruleDetails.TryGetValue(key2, out value2))
                                {
                                    ruleDetails.Remove(key2);
                                    ruleDetails.Add(key2, string.Format("{0}, {1}", value2, dr.GetString(dr.GetOrdinal("RuleName"))));
                                }
                                else
                                {
                                    ruleDetails.Add(key2, dr.GetString(dr.GetOrdinal("RuleName")));
                                }
                            }
                        }
                    }
                }
                Trace.WriteLine("(MSSql) GetRetentionFilters >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetRetentionFilters. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetRetentionFilters. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetRetentionFilters. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Get the Retention Rule from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="dbName">the database name</param>
        /// <param name="ruleName">the retention rule name</param>
        /// <param name="date">the audit date</param>
        /// <returns>the retention rule</returns>
        public string GetRetentionRule(string connectionString, string dbName, string ruleName, DateTime date)
        {
            // Starts empty, but the scalar result below overwrites it.
            string rule = string.Empty;

            try
            {
                Trace.WriteLine("(MSSql) GetRetentionRule", CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetRetentionRule"))
                    {
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbName", SqlDbType.NVarChar, 255, ParameterDirection.Input, dbName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@ruleName", SqlDbType.NVarChar, 255, ParameterDirection.Input, ruleName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@date", SqlDbType.DateTime, 0, ParameterDirection.Input, date);
                        // ExecuteScalar returns the first column of the first row, or null when no
                        // row matches. Null casts to a null string, while a NULL column value
                        // arrives as DBNull and the cast throws, which ends as QueryFailed.
                        rule = (string)sqlCmd.ExecuteScalar();
                    }
                }
                Trace.WriteLine("(MSSql) GetRetentionRule >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetRetentionRule. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetRetentionRule. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetRetentionRule. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            // May be null when no rule matched, because the scalar result replaced the empty start
            // value.
            return rule;
        }

        /// <summary>
        /// Get DLP Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="userGuid">the BradaTro user GUID</param>
        /// <param name="action">the BradaTro action enum</param>
        /// <param name="dateFrom">the start date</param>
        /// <param name="dateTo">the end date</param>
        /// <param name="sortColumn">the sort column</param>
        /// <param name="startRowIndex">the start row index (page *n*)</param>
        /// <param name="maxRows">the number of rows per page</param>
        /// <param name="totalRows">out parameter for the total number of rows in the result</param>
        /// <returns>the DLP data array</returns>
        public DLPData[] GetDLPData(string connectionString,
                                    Guid userGuid, 
                                    AuditAction action, 
                                    Nullable<DateTime> dateFrom, 
                                    Nullable<DateTime> dateTo, 
                                    SortColumn sortColumn, 
                                    int startRowIndex, 
                                    int maxRows, 
                                    out int totalRows)
        {
            // Collects one DLPData per row of the requested page.
            List<DLPData> al = new List<DLPData>();
            DLPData dlpData = null;
            object uUserGuid = null;
            object uAction = null;
            object uDateFrom = null;
            object uDateTo = null;
            string actionStr = string.Empty;
            try
            {
                Trace.WriteLine(string.Format("(MSSql) GetDLPData: order by [{0}], userGuid [{1}], action[{2}], dateFrom [{3}], dateTo [{4}] >>", sortColumn, userGuid, action, dateFrom, dateTo), CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetDLPData"))
                    {
                        // Guid.Empty and AuditAction.None mean the filter is not set and go as
                        // NULL. A set action goes as its enum name, such as "Browse".
                        if (userGuid == Guid.Empty)
                        {
                            uUserGuid = DBNull.Value;
                        }
                        else
                        {
                            uUserGuid = userGuid.ToString();
                        }
                        if (action == AuditAction.None)
                        {
                            uAction = DBNull.Value;
                        }
                        else
                        {
                            uAction = action.ToString();
                        }
                        if (!dateFrom.HasValue)
                        {
                            uDateFrom = DBNull.Value;
                        }
                        else
                        {
                            uDateFrom = dateFrom;
                        }
                        if (!dateTo.HasValue)
                        {
                            uDateTo = DBNull.Value;
                        }
                        else
                        {
                            uDateTo = dateTo;
                        }

                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userGuid", SqlDbType.NVarChar, 255, ParameterDirection.Input, uUserGuid);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@action", SqlDbType.NVarChar, 50, ParameterDirection.Input, uAction);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateFrom", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateFrom);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateTo", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateTo);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@sortColumn", SqlDbType.Int, 0, ParameterDirection.Input, sortColumn);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@startRowIndex", SqlDbType.Int, 0, ParameterDirection.Input, startRowIndex);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@maximumRows", SqlDbType.Int, 0, ParameterDirection.Input, maxRows);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalRows", SqlDbType.Int, 0, ParameterDirection.Output, null);

                        // Only the first result set is read.
                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                dlpData = new DLPData();
                                dlpData.UserName = dr.GetString(dr.GetOrdinal("UserName"));
                                // A NULL Email becomes an empty string. UserName and Action must
                                // be non-NULL or GetString throws.
                                dlpData.EmailAddress = dr.IsDBNull(dr.GetOrdinal("Email")) ? string.Empty : dr.GetString(dr.GetOrdinal("Email"));
                                actionStr = dr.GetString(dr.GetOrdinal("Action"));

                                // Maps the stored action name back to the enum, by exact and
                                // case-sensitive match. A name not listed here leaves
                                // dlpData.Action as it was after construction.
                                switch (actionStr)
                                {
                                    case "Browse":
                                        dlpData.Action = AuditAction.Browse;
                                        break;
                                    case "Search":
                                        dlpData.Action = AuditAction.Search;
                                        break;
                                    case "AccountList":
                                        dlpData.Action = AuditAction.AccountList;
                                        break;
                                    case "Config":
                                        dlpData.Action = AuditAction.Config;
                                        break;
                                    case "Delete":
                                        dlpData.Action = AuditAction.Delete;
                                        break;
                                    case "View":
                                        dlpData.Action = AuditAction.View;
                                        break;
                                    case "ConversationThreads":
                                        dlpData.Action = AuditAction.ConversationThreads;
                                        break;
                                    case "InternetHeaders":
                                        dlpData.Action = AuditAction.InternetHeaders;
                                        break;
                                    case "Forward":
                                        dlpData.Action = AuditAction.Forward;
                                        break;
                                    case "Download":
                                        dlpData.Action = AuditAction.Download;
                                        break;
                                    case "Print":
                                        dlpData.Action = AuditAction.Print;
                                        break;
                                    case "Labels":
                                        dlpData.Action = AuditAction.Labels;
                                        break;
                                    case "AddLabel":
                                        dlpData.Action = AuditAction.AddLabel;
                                        break;
                                    case "RemoveLabel":
                                        dlpData.Action = AuditAction.RemoveLabel;
                                        break;
                                    case "OpenAttachment":
                                        dlpData.Action = AuditAction.OpenAttachment;
                                        break;
                                    case "None":
                                        dlpData.Action = AuditAction.None;
                                        break;
                                    default:
                                        break;
                                }

                                // TotalMessages and AuditDate must be non-NULL.
                                dlpData.TotalMessages = dr.GetInt32(dr.GetOrdinal("TotalMessages"));
                                dlpData.Date = dr.GetDateTime(dr.GetOrdinal("AuditDate"));
                                al.Add(dlpData);
                            }                            
                        }
                        totalRows = (int)sqlCmd.Parameters["@totalRows"].Value;
                    }
                }
                Trace.WriteLine("(MSSql) GetDLPData >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDLPData. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDLPData. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDLPData. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            return al.ToArray();
        }

        /// <summary>
        /// Get DLP Filter Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="userDetails">the user details</param>
        public void GetDLPFilters(string connectionString,
                                  out Dictionary<string, string> userDetails)
        {
            // Created first so the out parameter is assigned even when the query fails.
            userDetails = new Dictionary<string, string>();
            string key = string.Empty;
            string name = string.Empty;
            string displayName = string.Empty;

            try
            {
                Trace.WriteLine("(MSSql) GetDLPFilters", CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetDLPFilters"))
                    {
                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                key = dr.GetString(dr.GetOrdinal("UserGuid"));
                                // A NULL display name becomes null here and "N/A" in the formatted
                                // name below.
                                displayName = dr.IsDBNull(dr.GetOrdinal("UserDisplayName")) ? null : dr.GetString(dr.GetOrdinal("UserDisplayName"));
                                name = dr.GetString(dr.GetOrdinal("UserName"));

                                // Builds "display (login)", e.g. "Sales Admin (sadmin)", or "N/A
                                // (sadmin)" when there is no display name.
                                name = string.Format("{0} ({1})", string.IsNullOrEmpty(displayName) ? "N/A" : displayName, name);

                                // Dictionary.Add throws if the procedure returns the same UserGuid
                                // twice, which fails the whole call.
                                userDetails.Add(key, name);
                            }
                        }
                    }
                }
                Trace.WriteLine("(MSSql) GetDLPFilters >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDLPFilters. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDLPFilters. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDLPFilters. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Get Access COntrol Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="configUserGuid">the BradaTro config user GUID</param>
        /// <param name="affectedUserGuid">the affected BradaTro user GUID</param>
        /// <param name="granted">the option flag</param>
        /// <param name="dateFrom">the start date</param>
        /// <param name="dateTo">the end date</param>
        /// <param name="sortColumn">the sort column</param>
        /// <param name="startRowIndex">the start row index (page *n*)</param>
        /// <param name="maxRows">the number of rows per page</param>
        /// <param name="totalRows">out parameter for the total number of rows in the result</param>
        /// <returns>the access control data array</returns>
        public AccessControlData[] GetAccessControlData(string connectionString,
                                                        Guid configUserGuid,
                                                        Guid affectedUserGuid,
                                                        Nullable<bool> granted,
                                                        Nullable<DateTime> dateFrom,
                                                        Nullable<DateTime> dateTo,
                                                        SortColumn sortColumn,
                                                        int startRowIndex,
                                                        int maxRows,
                                                        out int totalRows)
        {
            // Collects one AccessControlData per row of the requested page.
            List<AccessControlData> al = new List<AccessControlData>();
            AccessControlData acdData = null;
            object cUserGuid = null;
            object aUserGuid = null;
            object accGranted = null;
            object cDateFrom = null;
            object cDateTo = null;
            try
            {
                Trace.WriteLine(string.Format("(MSSql) GetAccessControlData: order by [{0}], configUserGuid [{1}], affectedUserGuid [{2}], granted[{3}], dateFrom [{4}], dateTo [{5}] >>", sortColumn, configUserGuid, affectedUserGuid, granted, dateFrom, dateTo), CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetAccessControlData"))
                    {
                        // Empty user Guids and an unset granted flag go as NULL; a set flag is
                        // sent as a Bit.
                        if (configUserGuid == Guid.Empty)
                        {
                            cUserGuid = DBNull.Value;
                        }
                        else
                        {
                            cUserGuid = configUserGuid.ToString();
                        }
                        if (affectedUserGuid == Guid.Empty)
                        {
                            aUserGuid = DBNull.Value;
                        }
                        else
                        {
                            aUserGuid = affectedUserGuid.ToString();
                        }
                        if (!granted.HasValue)
                        {
                            accGranted = DBNull.Value;
                        }
                        else
                        {
                            accGranted = granted;
                        }
                        if (!dateFrom.HasValue)
                        {
                            cDateFrom = DBNull.Value;
                        }
                        else
                        {
                            cDateFrom = dateFrom;
                        }
                        if (!dateTo.HasValue)
                        {
                            cDateTo = DBNull.Value;
                        }
                        else
                        {
                            cDateTo = dateTo;
                        }

                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userGuid", SqlDbType.NVarChar, 255, ParameterDirection.Input, cUserGuid);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@affectedGuid", SqlDbType.NVarChar, 255, ParameterDirection.Input, aUserGuid);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@granted", SqlDbType.Bit, 0, ParameterDirection.Input, accGranted);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateFrom", SqlDbType.DateTime, 0, ParameterDirection.Input, cDateFrom);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateTo", SqlDbType.DateTime, 0, ParameterDirection.Input, cDateTo);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@sortColumn", SqlDbType.Int, 0, ParameterDirection.Input, sortColumn);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@startRowIndex", SqlDbType.Int, 0, ParameterDirection.Input, startRowIndex);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@maximumRows", SqlDbType.Int, 0, ParameterDirection.Input, maxRows);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalRows", SqlDbType.Int, 0, ParameterDirection.Output, null);

                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                acdData = new AccessControlData();
                                acdData.ConfigUser = dr.GetString(dr.GetOrdinal("ConfigUser"));
                                acdData.AffectedUser = dr.GetString(dr.GetOrdinal("AffectedUser"));
                                acdData.Permission = dr.GetBoolean(dr.GetOrdinal("Permission"));

                                // FullAccess rows get an empty AccessUserName. User, Manager and
                                // SharedMailbox rows show the access target's display name, or its
                                // login name when the display name is NULL. An unknown type leaves
                                // both AccessType and AccessUserName unset.
                                switch (dr.GetString(dr.GetOrdinal("AccessType")))
                                {
                                    case "FullAccess":
                                        acdData.AccessType = AccessType.FullAccess;
                                        acdData.AccessUserName = string.Empty;
                                        break;
                                    case "User":
                                        acdData.AccessType = AccessType.User;
                                        acdData.AccessUserName = dr.IsDBNull(dr.GetOrdinal("AccessUserDisplayName")) ? dr.GetString(dr.GetOrdinal("AccessUserName")) : dr.GetString(dr.GetOrdinal("AccessUserDisplayName"));
                                        break;
                                    case "Manager":
                                        acdData.AccessType = AccessType.Manager;
                                        acdData.AccessUserName = dr.IsDBNull(dr.GetOrdinal("AccessUserDisplayName")) ? dr.GetString(dr.GetOrdinal("AccessUserName")) : dr.GetString(dr.GetOrdinal("AccessUserDisplayName"));
                                        break;
                                    case "SharedMailbox":
                                        acdData.AccessType = AccessType.SharedMailbox;
                                        acdData.AccessUserName = dr.IsDBNull(dr.GetOrdinal("AccessUserDisplayName")) ? dr.GetString(dr.GetOrdinal("AccessUserName")) : dr.GetString(dr.GetOrdinal("AccessUserDisplayName"));
                                        break;
                                    default:
                                        break;
                                }
                                // ConfigUser, AffectedUser, Permission and AuditDate must all be
                                // non-NULL.
                                acdData.Date = dr.GetDateTime(dr.GetOrdinal("AuditDate"));
                                al.Add(acdData);
                            }
                        }
                        totalRows = (int)sqlCmd.Parameters["@totalRows"].Value;
                    }
                }
                Trace.WriteLine("(MSSql) GetAccessControlData >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetAccessControlData. SqlException: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetAccessControlData. DataException: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetAccessControlData. Exception: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            return al.ToArray();
        }

        /// <summary>
        /// Get Access Control Filter Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="configUserDetails">the config user details</param>
        /// <param name="affectedUserDetails">the effected user details</param>
        public void GetAccessControlFilters(string connectionString,
                                             out Dictionary<string, string> configUserDetails,
                                             out Dictionary<string, string> affectedUserDetails)
        {
            // Both outputs are created first so they are assigned on every path.
            configUserDetails = new Dictionary<string, string>();
            affectedUserDetails = new Dictionary<string, string>();
            string key = string.Empty;
            string name = string.Empty;
            string displayName = string.Empty;
            string key2 = string.Empty;
            string name2 = string.Empty;
            string displayName2 = string.Empty;

            try
            {
                Trace.WriteLine("(MSSql) GetAccessControlFilters", CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetAccessControlFilters"))
                    {
                        // There are two result sets, configuring users and then affected users, so
                        // Default behavior is needed to reach the second.
                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.Default))
                        {
                            while (dr.Read())
                            {
                                key = dr.GetString(dr.GetOrdinal("UserGuid"));
                                // A NULL display name becomes "N/A" here.
                                displayName = dr.IsDBNull(dr.GetOrdinal("UserDisplayName")) ? "N/A" : dr.GetString(dr.GetOrdinal("UserDisplayName"));
                                name = dr.GetString(dr.GetOrdinal("UserName"));

                                // The IsNullOrEmpty check also turns an empty stored display name
                                // into "N/A", giving e.g. "N/A (jdoe)".
                                name = string.Format("{0} ({1})", string.IsNullOrEmpty(displayName) ? "N/A" : displayName, name);

                                // A repeated UserGuid in the first result set makes Add throw.
                                configUserDetails.Add(key, name);
                            }
                            // If there is no second result set, the loop below reads nothing and
                            // affectedUserDetails stays empty.
                            dr.NextResult();
                            while (dr.Read())
                            {
                                key2 = dr.GetString(dr.GetOrdinal("AffectedUserGuid"));
                                displayName2 = dr.IsDBNull(dr.GetOrdinal("AffectedUserDisplayName")) ? "N/A" : dr.GetString(dr.GetOrdinal("AffectedUserDisplayName"));
                                name2 = dr.GetString(dr.GetOrdinal("AffectedUserName"));

                                name2 = string.Format("{0} ({1})", string.IsNullOrEmpty(displayName2) ? "N/A" : displayName2, name2);

                                // A repeated AffectedUserGuid in the second result set makes Add
                                // throw.
                                affectedUserDetails.Add(key2, name2);
                            }
                        }
                    }
                }
                Trace.WriteLine("(MSSql) GetAccessControlFilters >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetAccessControlFilters. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetAccessControlFilters. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetAccessControlFilters. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
        }
        
        /// <summary>
        /// Get Configuration Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="userGuid">the BradaTro user GUID</param>
        /// <param name="section">the configuration section</param>
        /// <param name="dateFrom">the start date</param>
        /// <param name="dateTo">the end date</param>
        /// <param name="sortColumn">the sort column</param>
        /// <param name="startRowIndex">the start row index (page *n*)</param>
        /// <param name="maxRows">the number of rows per page</param>
        /// <param name="totalRows">out parameter for the total number of rows in the result</param>
        /// <returns>the configuration data array</returns>
        public ConfigurationData[] GetConfigData(string connectionString,
                                                 Guid userGuid,
                                                 string section,
                                                 Nullable<DateTime> dateFrom,
                                                 Nullable<DateTime> dateTo,
                                                 SortColumn sortColumn,
                                                 int startRowIndex,
                                                 int maxRows,
                                                 out int totalRows)
        {
            // Collects one ConfigurationData per row of the requested page.
            List<ConfigurationData> al = new List<ConfigurationData>();
            ConfigurationData cfData = null;
            object cfgUserGuid = null;
            object cfgSection = null;
            object cfgDateFrom = null;
            object cfgDateTo = null;
            try
            {
                Trace.WriteLine(string.Format("(MSSql) GetConfiguarationData: order by [{0}], userGuid [{1}], section [{2}], dateFrom [{3}], dateTo [{4}] >>", sortColumn, userGuid, section, dateFrom, dateTo), CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetConfigData"))
                    {
                        if (userGuid == Guid.Empty)
                        {
                            cfgUserGuid = DBNull.Value;
                        }
                        else
                        {
                            cfgUserGuid = userGuid.ToString();
                        }
                        // A null or empty section name goes as NULL; otherwise the text is sent as
                        // given, up to 50 characters.
                        if (string.IsNullOrEmpty(section))
                        {
                            cfgSection = DBNull.Value;
                        }
                        else
                        {
                            cfgSection = section;
                        }
                        if (!dateFrom.HasValue)
                        {
                            cfgDateFrom = DBNull.Value;
                        }
                        else
                        {
                            cfgDateFrom = dateFrom;
                        }
                        if (!dateTo.HasValue)
                        {
                            cfgDateTo = DBNull.Value;
                        }
                        else
                        {
                            cfgDateTo = dateTo;
                        }

                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userGuid", SqlDbType.NVarChar, 255, ParameterDirection.Input, cfgUserGuid);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@section", SqlDbType.NVarChar, 50, ParameterDirection.Input, cfgSection);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateFrom", SqlDbType.DateTime, 0, ParameterDirection.Input, cfgDateFrom);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateTo", SqlDbType.DateTime, 0, ParameterDirection.Input, cfgDateTo);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@sortColumn", SqlDbType.Int, 0, ParameterDirection.Input, sortColumn);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@startRowIndex", SqlDbType.Int, 0, ParameterDirection.Input, startRowIndex);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@maximumRows", SqlDbType.Int, 0, ParameterDirection.Input, maxRows);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalRows", SqlDbType.Int, 0, ParameterDirection.Output, null);

                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                cfData = new ConfigurationData();
                                // ConfigId is the key that GetConfigChanges takes to fetch the
                                // before and after text of one change.
                                cfData.ConfigId = dr.GetInt64(dr.GetOrdinal("ConfigId"));
                                cfData.UserName = dr.GetString(dr.GetOrdinal("UserName"));
                                cfData.Section = dr.GetString(dr.GetOrdinal("SectionChanged"));
                                cfData.Date = dr.GetDateTime(dr.GetOrdinal("AuditDate"));
                                al.Add(cfData);
                            }
                        }
                        totalRows = (int)sqlCmd.Parameters["@totalRows"].Value;
                    }
                }
                Trace.WriteLine("(MSSql) GetConfigurationData >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetConfigurationData. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetConfigurationData. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetConfigurationData. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            return al.ToArray();
        }

        /// <summary>
        /// Get Configuration Filter Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="userDetails">the user details</param>
        public void GetConfigFilters(string connectionString,
                                  out Dictionary<string, string> userDetails)
        {
            // Created first so the out parameter is assigned even when the query fails.
            userDetails = new Dictionary<string, string>();
            string key = string.Empty;
            string name = string.Empty;
            string displayName = string.Empty;

            try
            {
                Trace.WriteLine("(MSSql) GetConfigurationFilters", CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetConfigFilters"))
                    {
                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                key = dr.GetString(dr.GetOrdinal("UserGuid"));
                                displayName = dr.IsDBNull(dr.GetOrdinal("UserDisplayName")) ? "N/A" : dr.GetString(dr.GetOrdinal("UserDisplayName"));
                                name = dr.GetString(dr.GetOrdinal("UserName"));

                                // Formats "display (login)", using "N/A" for a NULL or empty
                                // display name.
                                name = string.Format("{0} ({1})", string.IsNullOrEmpty(displayName) ? "N/A" : displayName, name);

                                // A repeated UserGuid makes Add throw and fails the call.
                                userDetails.Add(key, name);
                            }
                        }
                    }
                }
                Trace.WriteLine("(MSSql) GetConfigurationFilters >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetConfigurationFilters. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetConfigurationFilters. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetConfigurationFilters. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Get Configuration Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="configId">the audit configuration id</param>
        /// <param name="prevConfig">out parameter for the configuration previous state</param>
        /// <param name="newConfig">out parameter for the configuration new state</param> 
        public void GetConfigChanges(string connectionString,
                                     long configId,
                                     out string prevConfig,
                                     out string newConfig)
        {
            // Both outputs start empty and stay empty when no row matches configId. If several
            // rows come back, the last one read wins.
            prevConfig = string.Empty;
            newConfig = string.Empty;
            try
            {
                Trace.WriteLine(string.Format("(MSSql) GetConfigChanges: configId [{0}]", configId), CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetConfigChanges"))
                    {
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@configId", SqlDbType.BigInt, 0, ParameterDirection.Input, configId);
                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                // GetString throws on NULL, so a row with a NULL OldConfig or
                                // NewConfig fails the call.
                                prevConfig = dr.GetString(dr.GetOrdinal("OldConfig"));
                                newConfig = dr.GetString(dr.GetOrdinal("NewConfig"));
                            }
                        }
                    }
                }
                Trace.WriteLine("(MSSql) GetConfigChanges >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetConfigChanges. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetConfigChanges. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetConfigChanges. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Get BradaTro User Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="userGuid">the user GUID</param>
        /// <param name="auditAction">the audit action</param>
        /// <param name="dateFrom">the start date</param>
        /// <param name="dateTo">the end date</param>
        /// <param name="sortColumn">the sort column</param>
        /// <param name="startRowIndex">the start row index (page *n*)</param>
        /// <param name="maxRows">the number of rows per page</param>
        /// <param name="totalRows">out parameter for the total number of rows in the result</param>
        /// <returns>the user GUIDs and display names</returns>
        public Dictionary<Guid, string> GetUserData(string connectionString,
                                            Guid userGuid,
                                            AuditAction auditAction,
                                            Nullable<DateTime> dateFrom,
                                            Nullable<DateTime> dateTo,
                                            SortColumn sortColumn,
                                            int startRowIndex,
                                            int maxRows,
                                            out int totalRows)
        {
            // Keyed by the parsed user Guid, so each user appears once on the page.
            Dictionary<Guid, string> data = new Dictionary<Guid, string>();
            object uUserGuid = null;
            object uAuditAction = null;
            object uDateFrom = null;
            object uDateTo = null;
            try
            {
                Trace.WriteLine(string.Format("(MSSql) GetUserData: order by [{0}], userGuid [{1}], action [{2}], dateFrom [{3}], dateTo [{4}] >>", sortColumn, userGuid, auditAction.ToString(), dateFrom, dateTo), CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetUserData"))
                    {
                        if (userGuid == Guid.Empty)
                        {
                            uUserGuid = DBNull.Value;
                        }
                        else
                        {
                            uUserGuid = userGuid.ToString();
                        }
                        // AuditAction.None means no action filter and goes as NULL; other actions
                        // go as their enum name.
                        if (auditAction == AuditAction.None)
                        {
                            uAuditAction = DBNull.Value;
                        }
                        else
                        {
                            uAuditAction = auditAction.ToString();
                        }
                        if (!dateFrom.HasValue)
                        {
                            uDateFrom = DBNull.Value;
                        }
                        else
                        {
                            uDateFrom = dateFrom;
                        }
                        if (!dateTo.HasValue)
                        {
                            uDateTo = DBNull.Value;
                        }
                        else
                        {
                            uDateTo = dateTo;
                        }

                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userGuid", SqlDbType.NVarChar, 255, ParameterDirection.Input, uUserGuid);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@auditAction", SqlDbType.NVarChar, 50, ParameterDirection.Input, uAuditAction);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateFrom", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateFrom);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateTo", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateTo);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@sortColumn", SqlDbType.Int, 0, ParameterDirection.Input, sortColumn);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@startRowIndex", SqlDbType.Int, 0, ParameterDirection.Input, startRowIndex);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@maximumRows", SqlDbType.Int, 0, ParameterDirection.Input, maxRows);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalRows", SqlDbType.Int, 0, ParameterDirection.Output, null);

                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                // Keys are parsed user Guids, so text that is not a Guid, or a
                                // repeated user, fails the call. Values are "display (login)"
                                // strings built by GetUserDisplayName, with "N/A" for a NULL
                                // display name.
                                data.Add(new Guid(dr.GetString(dr.GetOrdinal("UserGuid"))), (GetUserDisplayName(
                                    dr.IsDBNull(dr.GetOrdinal("UserDisplayName")) ? "N/A"
                                    : dr.GetString(dr.GetOrdinal("UserDisplayName")),
                                    dr.GetString(dr.GetOrdinal("UserName")))));
                            }
                        }
                        // Read after the reader closes, as in the other paged queries.
                        totalRows = (int)sqlCmd.Parameters["@totalRows"].Value;
                    }
                }
                Trace.WriteLine("(MSSql) GetUserData >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserData. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserData. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserData. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            return data;
        }

        /// <summary>
        /// Get BradaTro User Action Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="userGuid">the user GUID</param>
        /// <param name="auditAction">the audit action enum</param>
        /// <param name="dateFrom">the start date</param>
        /// <param name="dateTo">the end date</param>
        /// <param name="sortColumn">the sort column</param>
        /// <param name="startRowIndex">the start row index (page *n*)</param>
        /// <param name="maxRows">the number of rows per page</param>
        /// <param name="totalRows">out parameter for the total number of rows in the result</param>
        /// <returns>the user data action</returns>
        public UserActionsDataSet GetUserActions(string connectionString,
                                        Guid userGuid,
                                        AuditAction auditAction,
                                        Nullable<DateTime> dateFrom,
                                        Nullable<DateTime> dateTo,
                                        SortColumn sortColumn,
                                        int startRowIndex,
                                        int maxRows,
                                        out int totalRows)
        {
            // A typed dataset whose UserActions table is filled below. It is returned even when no
            // rows match.
            UserActionsDataSet userActionsDataSet = new UserActionsDataSet();
            object uUserGuid = null;
            object uAuditAction = null;
            object uDateFrom = null;
            object uDateTo = null;

            try
            {
                Trace.WriteLine(string.Format("(MSSql) GetUserActions: order by [{0}], userGuid [{1}], action [{2}], dateFrom [{3}], dateTo [{4}] >>", sortColumn, userGuid, auditAction.ToString(), dateFrom, dateTo), CATEGORY);

                // Parameter values are prepared before the connection opens, with the same mapping
                // as in GetUserData.
                if (userGuid == Guid.Empty)
                {
                    uUserGuid = DBNull.Value;
                }
                else
                {
                    uUserGuid = userGuid.ToString();
                }
                if (auditAction == AuditAction.None)
                {
                    uAuditAction = DBNull.Value;
                }
                else
                {
                    uAuditAction = auditAction.ToString();
                }
                if (!dateFrom.HasValue)
                {
                    uDateFrom = DBNull.Value;
                }
                else
                {
                    uDateFrom = dateFrom;
                }
                if (!dateTo.HasValue)
                {
                    uDateTo = DBNull.Value;
                }
                else
                {
                    uDateTo = dateTo;
                }

                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetUserActions"))
                    {
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userGuid", SqlDbType.NVarChar, 255, ParameterDirection.Input, uUserGuid);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@auditAction", SqlDbType.NVarChar, 50, ParameterDirection.Input, uAuditAction);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateFrom", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateFrom);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateTo", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateTo);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@sortColumn", SqlDbType.Int, 0, ParameterDirection.Input, sortColumn);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@startRowIndex", SqlDbType.Int, 0, ParameterDirection.Input, startRowIndex);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@maximumRows", SqlDbType.Int, 0, ParameterDirection.Input, maxRows);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalRows", SqlDbType.Int, 0, ParameterDirection.Output, null);

                        // The adapter runs the procedure and loads its rows into the UserActions
                        // table of the typed dataset. Because the connection is already open, Fill
                        // leaves it open for the using block to close.
                        SqlDataAdapter da = new SqlDataAdapter(sqlCmd);
                        // Turning constraints off lets Fill load rows that would break the typed
                        // dataset's keys or other constraints, instead of throwing.
                        userActionsDataSet.EnforceConstraints = false;
                        da.Fill(userActionsDataSet.UserActions);
                        // Fill has closed its reader by this point, so the output count is
                        // available.
                        totalRows = (int)sqlCmd.Parameters["@totalRows"].Value;
                    }
                }
                Trace.WriteLine("(MSSql) GetUserActions >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserActions. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserActions. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserActions. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
            return userActionsDataSet;
        }

        /// <summary>
        /// Get BradaTro User Date Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="userGuid">the user GUID</param>
        /// <param name="auditAction">the audit action enum</param>
        /// <param name="dateFrom">the start date</param>
        /// <param name="dateTo">the end date</param>
        /// <param name="sortColumn">the sort column</param>
        /// <param name="startRowIndex">the start row index (page *n*)</param>
        /// <param name="maxRows">the number of rows per page</param>
        /// <param name="totalRows">out parameter for the total number of rows in the result</param>
        /// <returns>the user action dates</returns>
        public List<DateTime> GetUserDateData(string connectionString,
                                              Guid userGuid,
                                              AuditAction auditAction,
                                              Nullable<DateTime> dateFrom,
                                              Nullable<DateTime> dateTo,
                                              SortColumn sortColumn,
                                              int startRowIndex,
                                              int maxRows,
                                              out int totalRows)
        {
            // Collects one audit date per row of the requested page.
            List<DateTime> dateData = new List<DateTime>();
            object uUserGuid = null;
            object uAuditAction = null;
            object uDateFrom = null;
            object uDateTo = null;
            try
            {
                // Only the sort column and the date range appear in the trace line, not the user
                // or the action.
                Trace.WriteLine(string.Format("(MSSql) GetUserDateData: order by [{0}], dateFrom [{1}], dateTo [{2}] >>", sortColumn, dateFrom, dateTo), CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetUserDateData"))
                    {
                        if (userGuid == Guid.Empty)
                        {
                            uUserGuid = DBNull.Value;
                        }
                        else
                        {
                            uUserGuid = userGuid.ToString();
                        }
                        // AuditAction.None goes as NULL, as in the other user queries.
                        if (auditAction == AuditAction.None)
                        {
                            uAuditAction = DBNull.Value;
                        }
                        else
                        {
                            uAuditAction = auditAction.ToString();
                        }
                        if (!dateFrom.HasValue)
                        {
                            uDateFrom = DBNull.Value;
                        }
                        else
                        {
                            uDateFrom = dateFrom;
                        }
                        if (!dateTo.HasValue)
                        {
                            uDateTo = DBNull.Value;
                        }
                        else
                        {
                            uDateTo = dateTo;
                        }

                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userGuid", SqlDbType.NVarChar, 255, ParameterDirection.Input, uUserGuid);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@auditAction", SqlDbType.NVarChar, 50, ParameterDirection.Input, uAuditAction);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateFrom", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateFrom);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateTo", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateTo);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@sortColumn", SqlDbType.Int, 0, ParameterDirection.Input, sortColumn);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@startRowIndex", SqlDbType.Int, 0, ParameterDirection.Input, startRowIndex);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@maximumRows", SqlDbType.Int, 0, ParameterDirection.Input, maxRows);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalRows", SqlDbType.Int, 0, ParameterDirection.Output, null);

                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                // A NULL AuditDate makes GetDateTime throw, whereas GetDIDateData
                                // skips such rows instead.
                                dateData.Add(dr.GetDateTime(dr.GetOrdinal("AuditDate")));
                            }                            
                        }
                        totalRows = (int)sqlCmd.Parameters["@totalRows"].Value;
                    }
                }
                Trace.WriteLine("(MSSql) GetUserDateData >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserDateData. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserDateData. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserDateData. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            return dateData;
        }

        /// <summary>
        /// Get BradaTro User Date Actions Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="userGuid">the user GUID</param>
        /// <param name="auditAction">the audit action enum</param>
        /// <param name="dateFrom">the start date</param>
        /// <param name="dateTo">the end date</param>
        /// <param name="sortColumn">the sort column</param>
        /// <param name="startRowIndex">the start row index (page *n*)</param>
        /// <param name="maxRows">the number of rows per page</param>
        /// <param name="totalRows">out parameter for the total number of rows in the result</param>
        /// <returns>the user date action dataset</returns>
        public UserActionsDataSet GetUserDateActions(string connectionString,
                                                 Guid userGuid,
                                                 AuditAction auditAction,
                                                 Nullable<DateTime> dateFrom,
                                                 Nullable<DateTime> dateTo,
                                                 SortColumn sortColumn,
                                                 int startRowIndex,
                                                 int maxRows,
                                                 out int totalRows)
        {
            // A typed dataset whose UserDateActions table is filled below.
            UserActionsDataSet userActionsDataSet = new UserActionsDataSet();
            object uUserGuid = null;
            object uAuditAction = null;
            object uDateFrom = null;
            object uDateTo = null;

            try
            {
                Trace.WriteLine(string.Format("(MSSql) GetUserDateActions: order by [{0}], userGuid [{1}], action [{2}], dateFrom [{3}], dateTo [{4}] >>", sortColumn, userGuid, auditAction.ToString(), dateFrom, dateTo), CATEGORY);

                // Values are prepared before connecting, with the same mapping as in
                // GetUserActions.
                if (userGuid == Guid.Empty)
                {
                    uUserGuid = DBNull.Value;
                }
                else
                {
                    uUserGuid = userGuid.ToString();
                }
                if (auditAction == AuditAction.None)
                {
                    uAuditAction = DBNull.Value;
                }
                else
                {
                    uAuditAction = auditAction.ToString();
                }
                if (!dateFrom.HasValue)
                {
                    uDateFrom = DBNull.Value;
                }
                else
                {
                    uDateFrom = dateFrom;
                }
                if (!dateTo.HasValue)
                {
                    uDateTo = DBNull.Value;
                }
                else
                {
                    uDateTo = dateTo;
                }

                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetUserDateActions"))
                    {
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userGuid", SqlDbType.NVarChar, 255, ParameterDirection.Input, uUserGuid);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@auditAction", SqlDbType.NVarChar, 50, ParameterDirection.Input, uAuditAction);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateFrom", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateFrom);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateTo", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateTo);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@sortColumn", SqlDbType.Int, 0, ParameterDirection.Input, sortColumn);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@startRowIndex", SqlDbType.Int, 0, ParameterDirection.Input, startRowIndex);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@maximumRows", SqlDbType.Int, 0, ParameterDirection.Input, maxRows);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalRows", SqlDbType.Int, 0, ParameterDirection.Output, null);

                        SqlDataAdapter da = new SqlDataAdapter(sqlCmd);
                        userActionsDataSet.EnforceConstraints = false;
                        // Same as GetUserActions, but fills the UserDateActions table of the typed
                        // dataset, with constraints turned off first.
                        da.Fill(userActionsDataSet.UserDateActions);
                        totalRows = (int)sqlCmd.Parameters["@totalRows"].Value;
                    }
                }
                Trace.WriteLine("(MSSql) GetUserDateActions >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserDateActions. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserDateActions. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserDateActions. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            return userActionsDataSet;
        }

        /// <summary>
        /// Get BradaTro User Action Detail
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="userActionId">the action id</param>
        /// <returns>the user action details</returns>
        public UserActionData GetUserActionData(string connectionString, long userActionId)
        {
            // Null is returned when no row matches userActionId. If several rows come back, the
            // last one read wins.
            UserActionData userActionData = null;
            AuditBase xb = new AuditBase(CATEGORY);
            try
            {
                Trace.WriteLine(string.Format("(MSSql) GetUserActionData: userActionId [{0}] >>", userActionId), CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetUserActionData"))
                    {
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userActionId", SqlDbType.BigInt, 0, ParameterDirection.Input, userActionId);
                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                userActionData = new UserActionData();
                                // NULL columns map to defaults: "N/A" for the database name,
                                // Guid.Empty for the database Guid, and null for the message id,
                                // email, metadata and search query. Only AuditDate must be
                                // present.
                                userActionData.DbName = dr.IsDBNull(dr.GetOrdinal("DatabaseName")) ? "N/A" : dr.GetString(dr.GetOrdinal("DatabaseName"));
                                // A non-NULL database Guid must be Guid text or the constructor
                                // throws.
                                userActionData.DbGuid = dr.IsDBNull(dr.GetOrdinal("DatabaseGuid")) ? Guid.Empty : new Guid(dr.GetString(dr.GetOrdinal("DatabaseGuid")));
                                // GetOrdinal falls back to a case-insensitive match, so
                                // "InetMsgID" and "InetMsgId" resolve to the same column.
                                userActionData.InetMsgId = dr.IsDBNull(dr.GetOrdinal("InetMsgID")) ? null : dr.GetString(dr.GetOrdinal("InetMsgId"));
                                userActionData.Email = dr.IsDBNull(dr.GetOrdinal("EmailAddress")) ? null : dr.GetString(dr.GetOrdinal("EmailAddress"));
                                userActionData.MetaData = dr.IsDBNull(dr.GetOrdinal("MetaData")) ? null : dr.GetString(dr.GetOrdinal("MetaData"));                                
                                userActionData.SearchQuery = dr.IsDBNull(dr.GetOrdinal("SearchQuery")) ? null : dr.GetString(dr.GetOrdinal("SearchQuery"));
                                userActionData.AuditDate = dr.GetDateTime(dr.GetOrdinal("AuditDate"));
                            }
                        }
                    }
                }
                Trace.WriteLine("(MSSql) GetUserActionData >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserActionData. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserActionData. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserActionData. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            return userActionData;
        }

        /// <summary>
        /// Get BradaTro User Filter Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="userDetails">the user details (Guid and Name)</param>
        public void GetUserFilters(string connectionString,
                                  out Dictionary<string, string> userDetails)
        {
            // Created first so the out parameter is assigned on every path.
            userDetails = new Dictionary<string, string>();
            string key = string.Empty;
            string name = string.Empty;

            try
            {
                Trace.WriteLine("(MSSql) GetUserFilters", CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetUserFilters"))
                    {
                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                key = dr.GetString(dr.GetOrdinal("UserGuid"));
                                // Formats "display (login)" through GetUserDisplayName, with "N/A"
                                // for a NULL display name. A repeated UserGuid makes Add throw.
                                name = GetUserDisplayName(
                                    dr.IsDBNull(dr.GetOrdinal("UserDisplayName")) ? "N/A"
                                    : dr.GetString(dr.GetOrdinal("UserDisplayName")),
                                    dr.GetString(dr.GetOrdinal("UserName")));
                                userDetails.Add(key, name);
                            }
                        }
                    }
                }
                Trace.WriteLine("(MSSql) GetUserFilters >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserFilters. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserFilters. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetUserFilters. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Get BradaTro Historic Action Date Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="userName">the user name</param>
        /// <param name="databaseName">the database name</param>
        /// <param name="hostName">the host name</param>
        /// <param name="eventType">the event type</param>
        /// <param name="traceAction">the trace action</param>
        /// <param name="dateFrom">the start date</param>
        /// <param name="dateTo">the end date</param>
        /// <param name="sortColumn">the sort column</param>
        /// <param name="startRowIndex">the start row index (page *n*)</param>
        /// <param name="maxRows">the number of rows per page</param>
        /// <param name="totalRows">out parameter for the total number of rows in the result</param>
        /// <returns>the historic action date data array</returns>
        public List<DateTime> GetDIDateData(string connectionString,
                                              string userName,
                                              string databaseName,
                                              string hostName,
                                              TraceEventType eventType,
                                              TraceAction traceAction,
                                              Nullable<DateTime> dateFrom,
                                              Nullable<DateTime> dateTo,
                                              SortColumn sortColumn,
                                              int startRowIndex,
                                              int maxRows,
                                              out int totalRows)
        {
            // Collects the non-NULL audit dates of the requested page.
            List<DateTime> dateData = new List<DateTime>();
            object uUserName = null;
            object uDatabaseName = null;
            object uHostName = null;
            object uEventType = null;
            object uTraceAction = null;
            object uDateFrom = null;
            object uDateTo = null;
            try
            {
                Trace.WriteLine(string.Format("(MSSql) GetDIDateData: order by [{0}], dateFrom [{1}], dateTo [{2}] >>", sortColumn, dateFrom, dateTo), CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetDIDateData"))
                    {
                        // Empty user, database and host names go as NULL.
                        if (string.IsNullOrEmpty(userName))
                        {
                            uUserName = DBNull.Value;
                        }
                        else
                        {
                            uUserName = userName;
                        }
                        if (string.IsNullOrEmpty(databaseName))
                        {
                            uDatabaseName = DBNull.Value;
                        }
                        else
                        {
                            uDatabaseName = databaseName;
                        }
                        if (string.IsNullOrEmpty(hostName))
                        {
                            uHostName = DBNull.Value;
                        }
                        else
                        {
                            uHostName = hostName;
                        }
                        if (!dateFrom.HasValue)
                        {
                            uDateFrom = DBNull.Value;
                        }
                        else
                        {
                            uDateFrom = dateFrom;
                        }
                        if (!dateTo.HasValue)
                        {
                            uDateTo = DBNull.Value;
                        }
                        else
                        {
                            uDateTo = dateTo;
                        }
                        // TraceEventType.None and TraceAction.None mean no filter and are sent as
                        // NULL. Other values go as their integer enum values.
                        if (eventType == TraceEventType.None)
                        {
                            uEventType = DBNull.Value;
                        }
                        else
                        {
                            uEventType = eventType;
                        }
                        if (traceAction == TraceAction.None)
                        {
                            uTraceAction = DBNull.Value;
                        }
                        else
                        {
                            uTraceAction = traceAction;
                        }

                        // Names use NVarChar(128), the length of a SQL Server sysname.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbUser", SqlDbType.NVarChar, 128, ParameterDirection.Input, uUserName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbName", SqlDbType.NVarChar, 128, ParameterDirection.Input, uDatabaseName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@hostName", SqlDbType.NVarChar, 128, ParameterDirection.Input, uHostName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@eventType", SqlDbType.Int, 0, ParameterDirection.Input, uEventType);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@traceAction", SqlDbType.Int, 0, ParameterDirection.Input, uTraceAction);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateFrom", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateFrom);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateTo", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateTo);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@sortColumn", SqlDbType.Int, 0, ParameterDirection.Input, sortColumn);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@startRowIndex", SqlDbType.Int, 0, ParameterDirection.Input, startRowIndex);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@maximumRows", SqlDbType.Int, 0, ParameterDirection.Input, maxRows);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalRows", SqlDbType.Int, 0, ParameterDirection.Output, null);

                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                // Rows with a NULL AuditDate are skipped, so the list can hold
                                // fewer dates than rows read.
                                if (!dr.IsDBNull(dr.GetOrdinal("AuditDate")))
                                {
                                    dateData.Add(dr.GetDateTime(dr.GetOrdinal("AuditDate")));
                                }
                            }                            
                        }
                        totalRows = (int)sqlCmd.Parameters["@totalRows"].Value;
                    }
                }
                // Logs the count the procedure reported, which can differ from the number of dates
                // collected.
                Trace.WriteLine(string.Format("(MSSql) GetDIDateData. [{0}] rows retrieved>> Successful", totalRows), CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDIDateData. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDIDateData. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDIDateData. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            return dateData;
        }

        /// <summary>
        /// Get BradaTro Historic Action Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="userName">the user name</param>
        /// <param name="databaseName">the database name</param>
        /// <param name="hostName">the host name</param>
        /// <param name="eventType">the event type</param>
        /// <param name="traceAction">the trace action</param>
        /// <param name="dateFrom">the start date</param>
        /// <param name="dateTo">the end date</param>
        /// <param name="sortColumn">the sort column</param>
        /// <param name="startRowIndex">the start row index (page *n*)</param>
        /// <param name="maxRows">the number of rows per page</param>
        /// <param name="totalRows">out parameter for the total number of rows in the result</param>
        /// <returns>the historic action severity action array</returns>
        public TraceData[] GetDISeverityActions(string connectionString,
                                              string userName,
                                              string databaseName,
                                              string hostName,
                                              TraceEventType eventType,
                                              TraceAction traceAction,
                                              Nullable<DateTime> dateFrom,
                                              Nullable<DateTime> dateTo,
                                              SortColumn sortColumn,
                                              int startRowIndex,
                                              int maxRows,
                                              out int totalRows)
        {
            // Collects one TraceData per row of the requested page.
            List<TraceData> al = new List<TraceData>();
            TraceData traceData = null;
            object uUserName = null;
            object uDatabaseName = null;
            object uHostName = null;
            object uEventType = null;
            object uTraceAction = null;
            object uDateFrom = null;
            object uDateTo = null;
            string aTraceAction = string.Empty;
            try
            {
                Trace.WriteLine(string.Format("(MSSql) GetDISeverityActions: order by [{0}], userName [{1}], databaseName [{2}], hostName[{3}], eventType [{4}], traceAction [{5}], dateFrom [{6}], dateTo [{7}] >>", sortColumn, userName, databaseName, hostName, eventType.ToString(), traceAction.ToString(), dateFrom, dateTo), CATEGORY);

                // Values are prepared before connecting, with the same NULL rules as
                // GetDIDateData: empty strings and the None enum values become NULL.
                if (string.IsNullOrEmpty(userName))
                {
                    uUserName = DBNull.Value;
                }
                else
                {
                    uUserName = userName;
                }
                if (string.IsNullOrEmpty(databaseName))
                {
                    uDatabaseName = DBNull.Value;
                }
                else
                {
                    uDatabaseName = databaseName;
                }
                if (string.IsNullOrEmpty(hostName))
                {
                    uHostName = DBNull.Value;
                }
                else
                {
                    uHostName = hostName;
                }
                if (eventType == TraceEventType.None)
                {
                    uEventType = DBNull.Value;
                }
                else
                {
                    uEventType = eventType;
                }
                if (traceAction == TraceAction.None)
                {
                    uTraceAction = DBNull.Value;
                }
                else
                {
                    uTraceAction = traceAction;
                }
                if (!dateFrom.HasValue)
                {
                    uDateFrom = DBNull.Value;
                }
                else
                {
                    uDateFrom = dateFrom;
                }
                if (!dateTo.HasValue)
                {
                    uDateTo = DBNull.Value;
                }
                else
                {
                    uDateTo = dateTo;
                }

                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetDISeverityActions"))
                    {
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbUser", SqlDbType.NVarChar, 128, ParameterDirection.Input, uUserName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbName", SqlDbType.NVarChar, 128, ParameterDirection.Input, uDatabaseName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@hostName", SqlDbType.NVarChar, 128, ParameterDirection.Input, uHostName);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@eventType", SqlDbType.Int, 0, ParameterDirection.Input, uEventType);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@traceAction", SqlDbType.Int, 0, ParameterDirection.Input, uTraceAction);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateFrom", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateFrom);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dateTo", SqlDbType.DateTime, 0, ParameterDirection.Input, uDateTo);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@sortColumn", SqlDbType.Int, 0, ParameterDirection.Input, sortColumn);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@startRowIndex", SqlDbType.Int, 0, ParameterDirection.Input, startRowIndex);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@maximumRows", SqlDbType.Int, 0, ParameterDirection.Input, maxRows);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalRows", SqlDbType.Int, 0, ParameterDirection.Output, null);

                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            while (dr.Read())
                            {
                                traceData = new TraceData();
                                // NULL text columns become empty strings and a NULL TraceId
                                // becomes null. AuditDate must be present.
                                traceData.DbUser = dr.IsDBNull(dr.GetOrdinal("UserName")) ? string.Empty : dr.GetString(dr.GetOrdinal("UserName"));
                                traceData.DbName = dr.IsDBNull(dr.GetOrdinal("DatabaseName")) ? string.Empty : dr.GetString(dr.GetOrdinal("DatabaseName"));
                                traceData.HostName = dr.IsDBNull(dr.GetOrdinal("HostName")) ? string.Empty : dr.GetString(dr.GetOrdinal("HostName"));
                                traceData.Date = dr.GetDateTime(dr.GetOrdinal("AuditDate"));
                                traceData.TraceId = dr.IsDBNull(dr.GetOrdinal("TraceId")) ? null : new Nullable<long>(dr.GetInt64(dr.GetOrdinal("TraceId")));
                                // SeqNo is kept as text, the same form GetDIData(string) sends as
                                // @seqNo.
                                traceData.SeqNo = dr.IsDBNull(dr.GetOrdinal("SeqNo")) ? null : dr.GetString(dr.GetOrdinal("SeqNo"));
                                aTraceAction = dr.IsDBNull(dr.GetOrdinal("Action")) ? string.Empty : dr.GetString(dr.GetOrdinal("Action"));

                                // Stored action names map to TraceAction values, several of them
                                // under shorter enum names, such as "DBCCStatement" to Dbcc and
                                // "ServiceStateChange" to ServiceState. An empty or unknown name
                                // becomes None.
                                switch (aTraceAction)
                                {
                                    case "UpgradeSchema":
                                        traceData.TraceAction = TraceAction.UpgradeSchema;
                                        break;
                                    case "UpdateSchema":
                                        traceData.TraceAction = TraceAction.UpdateSchema;
                                        break;
                                    case "CreateArchiveUser":
                                        traceData.TraceAction = TraceAction.CreateArchiveUser;
                                        break;
                                    case "CreateBrowseUser":
                                        traceData.TraceAction = TraceAction.CreateBrowseUser;
                                        break;
                                    case "ServiceStateChange":
                                        traceData.TraceAction = TraceAction.ServiceState;
                                        break;
                                    case "DBCCStatement":
                                        traceData.TraceAction = TraceAction.Dbcc;
                                        break;
                                    case "SchemaChange":
                                        traceData.TraceAction = TraceAction.Schema;
                                        break;
                                    case "DirectDataAccess":
                                        traceData.TraceAction = TraceAction.DirectAccess;
                                        break;
                                    case "BackupOrRestore":
                                        traceData.TraceAction = TraceAction.BackupRestore;
                                        break;
                                    case "ServerTraceChange":
                                        traceData.TraceAction = TraceAction.TraceChange;
                                        break;
                                    case "":
                                        traceData.TraceAction = TraceAction.None;
                                        break;
                                    default:
                                        traceData.TraceAction = TraceAction.None;
                                        break;
                                }
                                al.Add(traceData);
                            }                            
                        }
                        totalRows = (int)sqlCmd.Parameters["@totalRows"].Value;
                    }
                }
                Trace.WriteLine(string.Format("(MSSql) GetDISeverityActions. [{0}] rows retrieved>> Successful", totalRows), CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDISeveritytActions. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDISeverityActions. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDISeverityActions. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }

            return al.ToArray();
        }

        /// <summary>
        /// Get BradaTro Historic Action Filter Data from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="databaseDetails">filter by databse</param>
        /// <param name="userDetails">filter by user</param>
        /// <param name="hostDetails">filter by hostname</param>
        public void GetDIFilters(string connectionString,
                                  out List<string> databaseDetails,
                                  out List<string> userDetails,
                                  out List<string> hostDetails)
        {
            // All three lists are created first so the outputs are assigned on every path.
            databaseDetails = new List<string>();
            userDetails = new List<string>();
            hostDetails = new List<string>();

            try
            {
                Trace.WriteLine("(MSSql) GetDIFilters", CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetDIFilters"))
                    {
                        // There are three result sets in order, database names, user names and
                        // host names, so Default behavior is needed to move past the first.
                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.Default))
                        {
                            while (dr.Read())
                            {
                                // GetString throws on NULL, so each list expects non-NULL names;
                                // duplicates are kept as returned.
                                databaseDetails.Add(dr.GetString(dr.GetOrdinal("DatabaseName")));
                            }
                            // If a later result set is missing, its loop reads nothing and that
                            // list stays empty.
                            dr.NextResult();
                            while (dr.Read())
                            {
                                userDetails.Add(dr.GetString(dr.GetOrdinal("UserName")));
                            }
                            dr.NextResult();
                            while (dr.Read())
                            {
                                hostDetails.Add(dr.GetString(dr.GetOrdinal("HostName")));
                            }
                        }
                    }
                }
                Trace.WriteLine("(MSSql) GetDIFilters >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDIFilters. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDIFilters. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDIFilters. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
        }

        /// <summary>
        /// Get BradaTro Historic Action Textdata from the provider
        /// </summary>
        /// <param name="connectionString">the connection string</param>
        /// <param name="traceId">the trace id</param>
        /// <returns>the historic action text data</returns>
        public string GetDIData(string connectionString, long traceId)
        {
            // Receives the scalar result, which may be null, DBNull or the text.
            object uText;
            string textStr = string.Empty;

            try
            {
                Trace.WriteLine("(MSSql) GetDIData >> ", CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetDIData"))
                    {
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@traceId", SqlDbType.BigInt, 0, ParameterDirection.Input, traceId);
                        // This overload looks up by trace id; @seqNo is sent as NULL.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@seqNo", SqlDbType.Char, 36, ParameterDirection.Input, DBNull.Value);
                        // ExecuteScalar returns the first column of the first row.
                        uText = sqlCmd.ExecuteScalar();
                    }
                }
                // No row (null) and a NULL value (DBNull) both become "N/A".
                textStr = (uText == null || uText == DBNull.Value) ? "N/A" : uText.ToString();

                //remove any occurrence of loginpassword in the binary text data
                if(textStr.Contains("@loginPass"))
                {
                    // Everything from the first "@loginPass" to the end of the text is replaced
                    // with a fixed masked assignment. For example, "EXEC p @login = N'x',
                    // @loginPass = N'abc'" becomes "EXEC p @login = N'x', @loginPass = N'****'",
                    // and any text after the password is dropped as well.
                    textStr = textStr.Replace(textStr.Substring(textStr.IndexOf("@loginPass")), "@loginPass = N'****'");
                }

                Trace.WriteLine("(MSSql) GetDIData >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDIData. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDIData. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDIData. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
            return textStr;
        }

        /// <summary>
        /// Returns every text row for one sequence number, each with its database name and its
        /// statement text masked the same way as in the trace-id overload.
        /// </summary>
        public TraceTextData[] GetDIData(string connectionString, string sequenceNo)
        {
            object sqno;
            List<TraceTextData> textDataList = new List<TraceTextData>();
            TraceTextData textDataRow = null;

            try
            {
                Trace.WriteLine("(MSSql) GetDIData >> ", CATEGORY);
                // An empty sequence number is sent as NULL.
                if (string.IsNullOrEmpty(sequenceNo))
                {
                    sqno = DBNull.Value;
                }
                else
                {
                    sqno = sequenceNo;
                }

                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetDIData"))
                    {
                        // Here the trace id is 0 and the lookup is by @seqNo.
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@traceId", SqlDbType.BigInt, 0, ParameterDirection.Input, 0);
                        sqlBuilder.AddParamToSqlCmd(sqlCmd, "@seqNo", SqlDbType.Char, 36, ParameterDirection.Input, sqno);
                        // Every row returned becomes one TraceTextData, in the order the rows
                        // arrive.
                        using (IDataReader dr = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.Default))
                        {
                            while (dr.Read())
                            {
                                textDataRow = new TraceTextData();
                                textDataRow.DbName = dr.IsDBNull(dr.GetOrdinal("DatabaseName")) ? "N/A" : dr.GetString(dr.GetOrdinal("DatabaseName"));
                                // A NULL Data value becomes "N/A", which contains no password
                                // marker.
                                textDataRow.TextData = dr.IsDBNull(dr.GetOrdinal("Data")) ? "N/A" : dr.GetString(dr.GetOrdinal("Data"));
                                
                                //remove any occurrence of loginpassword in the binary text data
                                if (textDataRow.TextData.Contains("@loginPass"))
                                {
                                    // Cuts the text at the first "@loginPass" and appends the
                                    // masked assignment, as in the overload above.
                                    textDataRow.TextData = textDataRow.TextData.Replace(textDataRow.TextData.Substring(textDataRow.TextData.IndexOf("@loginPass")), "@loginPass = N'****'");
                                }
                                textDataList.Add(textDataRow);
                            }
                        }
                    }
                }
                Trace.WriteLine("(MSSql) GetDIData >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDIData. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDIData. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetDIData. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
            return textDataList.ToArray();
        }

        /// <summary>
        /// Stores the trace path in one fixed row with a parameterized UPDATE; a null path is
        /// stored as an empty string.
        /// </summary>
        public bool SetTracePath(string connectionString, string tracePath)
        {
            bool result = false;
            try
            {
                Trace.WriteLine(string.Format("(MSSql) SetTracePath: [{0}] >>", tracePath), CATEGORY);
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();

                    string command = "UPDATE dbo.landetro_bradatro_dle_db_version SET trace_path = @tracePath WHERE id =N'LANDETRO.MAR4.MsSql.Audit'";

                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, CommandType.Text, command))
                    {
                        // AddWithValue infers an NVarChar parameter from the string value.
                        sqlCmd.Parameters.AddWithValue("@tracePath", tracePath ?? string.Empty);
                        sqlCmd.ExecuteNonQuery();
                    }                    
                }
                // True is returned even if the UPDATE matched no row, since the affected-row count
                // is not checked.
                result = true;
                Trace.WriteLine("(MSSql) SetTracePath >> Successful", CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) SetTracePath. Error execute: {0}", sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) SetTracePath. Error execute: {0}", de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) SetTracePath. Error execute: {0}", e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
            return result;
        }

        /// <summary>
        /// Replaces the whole set of stored archive entries with archiveStores in one transaction,
        /// with trace markers before and after.
        /// </summary>
        public bool SetBradaTroAuditData(string connectionString, 
            Guid callerSequenceNo, 
            bool traceEnabled, 
            List<ArchiveStore> archiveStores)
        {
            bool result = false;
            string datasource = string.Empty;
            try
            {                
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    // DataSource is read before Open, only for log messages; an empty value is
                    // shown as "(localhost)".
                    datasource = string.IsNullOrEmpty(sqlConnection.DataSource) ? "(localhost)" : sqlConnection.DataSource;

                    sqlConnection.Open();
                    try
                    {
                        // The start marker runs before BeginTransaction. GenerateUserEvent does
                        // not assign a transaction to its commands, and once a local transaction
                        // is pending, commands without it would fail.
                        GenerateUserEvent(sqlConnection, true, callerSequenceNo, traceEnabled, TraceAction.SetData);

                        using (SqlTransaction tran = sqlConnection.BeginTransaction())
                        {
                            Trace.WriteLine(string.Format("(MSSql) SetBradatroAuditData [{0}] >> ", datasource), CATEGORY);

                            // The removal and the inserts share one transaction, so a failure in
                            // any insert rolls back the removal too and the old entries remain.
                            using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.RemoveAuditBradatroData"))
                            {
                                sqlCmd.Transaction = tran;
                                sqlCmd.ExecuteNonQuery();
                            }

                            // A null archiveStores throws here, inside the transaction, so nothing
                            // is changed.
                            foreach(ArchiveStore store in archiveStores)
                            {
                                using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.SetAuditBradatroData"))
                                {
                                    sqlCmd.Transaction = tran;
                                    // LIKE wildcards in names are bracket-escaped: "[" becomes
                                    // "[[]", "_" becomes "[_]" and "%" becomes "[%]", so "db_1" is
                                    // stored as "db[_]1". "[" is replaced first so the brackets
                                    // added for "_" and "%" are not escaped again.
                                    // GetBradaTroAuditData undoes this.
                                    sqlBuilder.AddParamToSqlCmd(sqlCmd, "@dbName", SqlDbType.NVarChar, 128, ParameterDirection.Input, store.DbName.Replace("[", "[[]").Replace("_", "[_]").Replace("%", "[%]"));
                                    // An empty archive or browse user becomes
                                    // DBNull.Value.ToString(), which is empty text rather than SQL
                                    // NULL.
                                    sqlBuilder.AddParamToSqlCmd(sqlCmd, "@arcUser", SqlDbType.NVarChar, 128, ParameterDirection.Input, string.IsNullOrEmpty(store.ArcUser) ? DBNull.Value.ToString() : store.ArcUser.Replace("[", "[[]").Replace("_", "[_]").Replace("%", "[%]"));
                                    sqlBuilder.AddParamToSqlCmd(sqlCmd, "@browseUser", SqlDbType.NVarChar, 128, ParameterDirection.Input, string.IsNullOrEmpty(store.BrowseUser) ? DBNull.Value.ToString() : store.BrowseUser.Replace("[", "[[]").Replace("_", "[_]").Replace("%", "[%]"));
                                    // The per-store audit flag is stored as a Bit.
                                    sqlBuilder.AddParamToSqlCmd(sqlCmd, "@audit", SqlDbType.Bit, 0, ParameterDirection.Input, store.Audit);
                                    sqlCmd.ExecuteNonQuery();
                                }
                            }
                            // Commits the removal and all inserts together; success is set only
                            // after this.
                            tran.Commit();
                        }
                        result = true;
                        Trace.WriteLine(string.Format("(MSSql) SetBradaTroAuditData [{0}] >> [Successful]", datasource), CATEGORY);
                    }
                    finally
                    {
                        // The end marker runs even when the save failed, after the transaction
                        // block has already been left.
                        GenerateUserEvent(sqlConnection, false, callerSequenceNo, traceEnabled, TraceAction.SetData);
                    }
                }
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) SetBradaTroAuditData [{0}]. Error execute: {1}", datasource, sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) SetBradaTroAuditData [{0}]. Error execute: {1}", datasource, de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) SetBradaTroAuditData [{0}]. Error execute: {1}", datasource, e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
            return result;
        }

        /// <summary>
        /// Reads the stored archive entries back into ArchiveStore objects, returning true when the
        /// query succeeds.
        /// </summary>
        public bool GetBradaTroAuditData(string connectionString, out List<ArchiveStore> archiveStores)
        {
            bool result = false;
            archiveStores = new List<ArchiveStore>();
            // Fixed status text given to every store that is read back.
            string storeStatus = "Running";

            string datasource = string.Empty;
            try
            {
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    datasource = string.IsNullOrEmpty(sqlConnection.DataSource) ? "(localhost)" : sqlConnection.DataSource;
                    Trace.WriteLine(string.Format("(MSSql) GetBradatroAuditData [{0}] >>", datasource), CATEGORY);
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetAuditBradatroData"))
                    {
                        // GetValue(...).ToString() turns a NULL user column into an empty string,
                        // while db_name must be non-NULL.
                        using (IDataReader sqlReader = sqlCmd.ExecuteReader(CommandBehavior.Default))
                        {
                            while (sqlReader.Read())
                            {
                                // Reverses the LIKE escaping applied in SetBradaTroAuditData, so
                                // "db[_]1" reads back as "db_1". Every store is reported as
                                // "Running" with auditing false, whatever was saved.
                                archiveStores.Add(new ArchiveStore(string.Empty,
                                                                   sqlReader.GetString(sqlReader.GetOrdinal("db_name")).Replace("[[]", "[").Replace("[_]", "_").Replace("[%]", "%"),
                                                                   storeStatus,
                                                                   sqlReader.GetValue(sqlReader.GetOrdinal("db_user_archive")).ToString(),
                                                                   null,
                                                                   sqlReader.GetValue(sqlReader.GetOrdinal("db_user_browse")).ToString(),
                                                                   null,
                                                                   false));
                            }
                        }
                    }
                }
                // True even when no stores are returned.
                result = true;
                Trace.WriteLine(string.Format("(MSSql) GetBradatroAuditData [{0}] >> [Successful]", datasource), CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetBradatroAuditData [{0}]. Error execute: {1}", datasource, sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetBradatroAuditData [{0}]. Error execute: {1}", datasource, de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetBradatroAuditData [{0}]. Error execute: {1}", datasource, e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
            return result;
        }

        /// <summary>
        /// Creates, in the master database, a procedure named "{database}_BradaTroAuditCreateTrace"
        /// that runs this database's dbo.CreateTrace, dropping any earlier one with that name
        /// first.
        /// </summary>
        public bool CreateAuditTrace(string connectionString, 
            Guid callerSequenceNo, 
            bool traceEnabled)
        {
            bool result = false;          
            string datasource = null;
            try
            {
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    sqlConnection.Open();
                    // Taken from the open connection and used both in the procedure name and as
                    // the database the procedure calls.
                    string dbName = sqlConnection.Database;

                    datasource = string.IsNullOrEmpty(sqlConnection.DataSource) ? "(localhost)" : sqlConnection.DataSource;

                    try
                    {
                        // The start marker runs before BeginTransaction, so its command needs no
                        // transaction.
                        GenerateUserEvent(sqlConnection, true, callerSequenceNo, traceEnabled, TraceAction.CreateTrace);

                        using (SqlTransaction tran = sqlConnection.BeginTransaction())
                        {
                            Trace.WriteLine(string.Format("(MSSql) CreateAuditTrace [{0}] >> ", datasource), CATEGORY);
                            
                            //remove BradaTroAuditTrace procedure on Master database, if it already exists.
                            SqlParameter pp = new SqlParameter("@procName", string.Format("{0}_BradaTroAuditCreateTrace", dbName));
                            // Declared as NVarChar(128), the size of a sysname.
                            pp.SqlDbType = SqlDbType.NVarChar;
                            pp.Size = 128;
                            using (SqlCommand command = sqlConnection.CreateCommand())
                            {
                                // QUOTENAME brackets the name for use as an identifier, and
                                // REPLACE doubles single quotes so the name can sit inside the
                                // N'...' literal of the dynamic batch. For database "Sales" the
                                // procedure is [Sales_BradaTroAuditCreateTrace].
                                command.CommandText = "DECLARE @procedureName sysname SELECT @procedureName = QUOTENAME(@procName) DECLARE @procLiteral nvarchar(256) SELECT @procLiteral = REPLACE(@procName, '''', '''''') EXEC('USE master IF EXISTS (SELECT * FROM sysobjects WHERE name = N'''+@procLiteral+''' AND type = ''P'') DROP PROCEDURE [dbo].'+@procedureName)"; //pass parameter
                                command.CommandType = CommandType.Text;
                                command.Parameters.Add(pp);
                                command.Transaction = tran;
                                command.ExecuteNonQuery();
                                // A SqlParameter can belong to only one command's collection at a
                                // time, so pp is removed here before the next command adds it
                                // again.
                                command.Parameters.Remove(pp);
                            }

                            //create BradaTroAuditTrace procedure on Master database, which in turn calls CreateTrace on the database.
                            SqlParameter cp = new SqlParameter("@dbName", dbName);
                            cp.SqlDbType = SqlDbType.NVarChar;
                            cp.Size = 128;
                            using (SqlCommand command = sqlConnection.CreateCommand())
                            {
                                // USE master sits outside the EXEC here, so it switches the
                                // connection itself to master. CREATE PROCEDURE then runs in
                                // master through EXEC, naming the target as
                                // [database].dbo.CreateTrace.
                                command.CommandText = "DECLARE @databaseName sysname DECLARE @procedureName sysname SELECT @databaseName = QUOTENAME(@dbName) SELECT @procedureName = QUOTENAME(@procName) USE master EXEC('CREATE PROCEDURE [dbo].'+@procedureName+' AS EXEC '+@databaseName+'.dbo.CreateTrace')"; //pass parameter
                                command.CommandType = CommandType.Text;
                                command.Parameters.Add(cp);
                                command.Parameters.Add(pp);
                                command.Transaction = tran;
                                command.ExecuteNonQuery();
                            }
                            // The drop and the create commit together.
                            tran.Commit();
                        }
                        result = true;

                        Trace.WriteLine(string.Format("(MSSql) CreateAuditTrace [{0}] >> [Successful]", datasource), CATEGORY);
                    }
                    finally
                    {
                        // Restores the connection's database after the USE master above. It is
                        // done only when traceEnabled, which is also the only case in which the
                        // end marker below issues a query.
                        if (traceEnabled)
                        {
                            //switch back to the original database
                            sqlConnection.ChangeDatabase(dbName);
                        }
                        GenerateUserEvent(sqlConnection, false, callerSequenceNo, traceEnabled, TraceAction.CreateTrace);
                    }                    
                }
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) CreateAuditTrace [{0}]. Error execute: {1}", datasource, sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) CreateAuditTrace [{0}]. Error execute: {1}", datasource, de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) CreateAuditTrace [{0}]. Error execute: {1}", datasource, e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
            return result;
        }

        public bool EnableTrace(string connectionString, 
            Guid callerSequenceNo, 
            bool enable)
        {
            bool result = false;            
            object returnVal;
            string datasource = string.Empty;

            try
            {
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    datasource = string.IsNullOrEmpty(sqlConnection.DataSource) ? "(localhost)" : sqlConnection.DataSource;

                    sqlConnection.Open();
                    // Read after Open, and used for the procedure name and to restore the database
                    // in the finally block.
                    string dbName = sqlConnection.Database;

                    try
                    {
                        // This name must match the one CreateAuditTrace builds,
                        // "{database}_BradaTroAuditCreateTrace". Otherwise the EXEC and sp_procoption
                        // calls below find no procedure.
                        SqlParameter pp = new SqlParameter("@procName", string.Format("{0}_BradaTroAuditCreateTrace", dbName));
                        pp.SqlDbType = SqlDbType.NVarChar;
                        pp.Size = 128;

                        //create trace if enable is true
                        if (enable)
                        {
                            Trace.WriteLine(string.Format("(MSSql) Creating Server Trace [{0}] database [{1}] >> ", datasource, dbName), CATEGORY);
                            Trace.WriteLine(string.Format("(MSSql) CreateAuditTrace [{0}] >> ", datasource), CATEGORY);
                            using (SqlCommand command = sqlConnection.CreateCommand())
                            {
                                // Here USE master is inside the EXEC, so only the dynamic batch
                                // runs in master and the connection's own database is unchanged.
                                command.CommandText = "DECLARE @procedureName sysname SELECT @procedureName = QUOTENAME(@procName) EXEC('USE master EXEC dbo.'+@procedureName)"; //pass parameter
                                command.CommandType = CommandType.Text;
                                command.Parameters.Add(pp);

                                // The procedure's result is read as a scalar. Null converts to 0
                                // and counts as success, while 12 or 13 count as an invalid trace
                                // path.
                                returnVal = command.ExecuteScalar();
                                int val = Convert.ToInt32(returnVal);

                                if (!(val == 12 || val == 13))
                                {
                                    Trace.WriteLine(string.Format("(MSSql) Create Server Trace [{0}] >> [Successful]", datasource), CATEGORY);
                                    result = true;
                                }
                                else
                                {
                                    result = false;
                                    Trace.WriteLine(string.Format("Error: (MSSql) Create Server Trace [{0}] >> [Failed]. Invalid trace path", datasource), CATEGORY);
                                    // This AuditException is thrown inside the outer try, so the
                                    // catch (Exception) below wraps it in a new AuditException
                                    // with TraceFailed, leaving InvalidTracePath on the inner
                                    // exception. The message text contains HTML tags.
                                    throw new AuditException(AuditError.InvalidTracePath, new Exception("The trace path specified is not valid for the server chosen.<br><b>Server traces are not running.</b>"));
                                }
                                // Frees pp so the startup registration command below can add it.
                                command.Parameters.Remove(pp);
                            }
                        }

                        // The start marker is written after the trace is started and before the
                        // startup registration, and it runs only when enable is true.
                        GenerateUserEvent(sqlConnection, true, callerSequenceNo, enable, TraceAction.EnableTrace);

                        using (SqlCommand command = sqlConnection.CreateCommand())
                        {
                            //register or unregister the BradaTroAuditCreateTrace procedure with SQL Startup process                            
                            command.CommandText = "DECLARE @procedureName sysname SELECT @procedureName = QUOTENAME(@procName) DECLARE @procLiteral nvarchar(256) SELECT @procLiteral = REPLACE(@procName, '''', '''''') DECLARE @procedureLiteral nvarchar(520) SELECT @procedureLiteral = REPLACE(@procedureName, '''', '''''') " + string.Format("EXEC('USE master IF EXISTS (SELECT * FROM sysobjects WHERE name = N'''+@procLiteral+''' AND type = ''P'') exec sp_procoption '''+@procedureLiteral+''', N''startup'', N''{0}'' ')", enable.ToString());
                            command.CommandType = CommandType.Text;
                            command.Parameters.Add(pp);
                            command.ExecuteNonQuery();
                        }

                        // Set whether or not a trace was started, once the registration command
                        // has run.
                        result = true;

                        Trace.WriteLine(string.Format("(MSSql) Trace started on server [{0}] startup >> [{1}].", datasource, (enable? "Enabled" : "Disabled")), CATEGORY);
                    }
                    finally
                    {
                        // Runs on every path, even when the connection's database did not change.
                        sqlConnection.ChangeDatabase(dbName);
                        GenerateUserEvent(sqlConnection, false, callerSequenceNo, enable, TraceAction.EnableTrace);
                    }
                }
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) EnableTrace [{0}]. Error execute: {1}", datasource, sqlex.Message), CATEGORY);
                // Unlike the other methods, failures here are reported as TraceFailed.
                throw new AuditException(AuditError.TraceFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) EnableTrace [{0}]. Error execute: {1}", datasource, de.Message), CATEGORY);
                throw new AuditException(AuditError.TraceFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) EnableTrace [{0}]. Error execute: {1}", datasource, e.Message), CATEGORY);
                throw new AuditException(AuditError.TraceFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
            return result;
        }

        public bool LoadTraceFile(string connectionString, 
            Guid callerSequenceNo, 
            bool deleteOldRows, 
            bool traceEnabled)
        {
            bool result = false;            
            string errorMsg = null;
            // Trace files are read into this list first and loaded afterwards, because a
            // connection without MARS allows only one open reader, and LoadTraceData needs the
            // connection for its own command.
            List<TraceFileDetails> list = new List<TraceFileDetails>();
            // Collects per-trace error messages keyed by AuditTraceId; the method's result does
            // not depend on it.
            Dictionary<long, string> errorList = new Dictionary<long, string>();
            string server = string.Empty;

            try
            {
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    server = string.IsNullOrEmpty(sqlConnection.DataSource) ? "(localhost)" : sqlConnection.DataSource;
                    Trace.WriteLine(string.Format("(MSSql) LoadTraceData [{0}] >> ", server), CATEGORY);
                    sqlConnection.Open();

                    try
                    {
                        GenerateUserEvent(sqlConnection, true, callerSequenceNo, traceEnabled, TraceAction.LoadTrace);

                        using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetTraceDetails"))
                        {
                            using (IDataReader reader = (IDataReader)sqlCmd.ExecuteReader(CommandBehavior.Default))
                            {
                                while (reader.Read())
                                {
                                    // Logs each trace file name as it is read, with the
                                    // deleteOldRows setting.
                                    Trace.WriteLine(string.Format("(MSSql) LoadTraceFile [{0}], server [{1}] >> Delete old rows [{2}]", reader.GetString(reader.GetOrdinal("FileName")).ToString(), server, deleteOldRows), CATEGORY);
                                    list.Add(new TraceFileDetails(
                                        reader.GetInt64(reader.GetOrdinal("AuditTraceId")),
                                        reader.GetString(reader.GetOrdinal("FileName"))));
                                }
                            }
                        }

                        // Each trace is loaded in turn. A failure is recorded and the loop moves
                        // on, so one bad file does not stop the rest.
                        foreach (TraceFileDetails details in list)
                        {
                            if (!LoadTraceData(sqlConnection, deleteOldRows, details.AuditId, out errorMsg))
                            {
                                errorList.Add(details.AuditId, errorMsg);
                            }
                        }

                        // True once the loop finishes, whether or not some loads failed.
                        result = true;
                        Trace.WriteLine(string.Format("(MSSql) LoadTraceFile [{0}] >> [Successful]", server), CATEGORY);
                    }
                    finally
                    {
                        GenerateUserEvent(sqlConnection, false, callerSequenceNo, traceEnabled, TraceAction.LoadTrace);
                    }
                }
            }
            catch (AuditException ae)
            {
                // An AuditException is rethrown as it is, ahead of the general handler, so it is
                // not wrapped again in QueryFailed.
                throw ae;
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) LoadTraceFile [{0}]. Error execute: {1}", server, sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) LoadTraceFile [{0}]. Error execute: {1}", server, de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) LoadTraceFile [{0}]. Error execute: {1}", server, e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
            return result;
        }

        public bool UpdateTraceData(string connectionString, 
            Guid callerSequenceNo, 
            bool traceEnabled)
        {
            bool result = false;
            string server = string.Empty;          
            FilterSettings filters = null;
            int totalRows = 0;
            try
            {
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    server = string.IsNullOrEmpty(sqlConnection.DataSource) ? "(localhost)" : sqlConnection.DataSource;
                    Trace.WriteLine(string.Format("(MSSql) UpdateTraceData [{0}] >> ", server), CATEGORY);
                    sqlConnection.Open();
                    
                    try
                    {
                        // The start marker runs first, on the same connection as the rule updates.
                        GenerateUserEvent(sqlConnection, true, callerSequenceNo, traceEnabled, TraceAction.UpdateTrace);
                        //read from the Audit config file
                        filters = ParseFilterSettings(Path.Combine(configDir, XMLFILE));
                        // If the file is missing or invalid, ParseFilterSettings returns null and
                        // the loop below throws, which the outer handler reports as QueryFailed;
                        // the end marker still runs.
                        string xmlData;
                        
                        //parsing through all the predefined rules as specified in the Audit config file specified by the XMLFILE constant in this class
                        foreach (Rule rule in filters.Rules)
                        {
                            // Disabled rules are skipped, but the trace line after this block is
                            // written for every rule, enabled or not.
                            if (rule.Enabled)
                            {
                                //insert new condition only the the master rule GUID             
                                if(rule.Guid.Equals("E9109427-7F6C-463b-BE72-91C3B7850863", StringComparison.InvariantCultureIgnoreCase))       
                                    rule.AddCondition(new Condition(FieldName.DatabaseName.ToString(), string.Format("{0}_BradaTroAuditCreateTrace", sqlConnection.Database), Operation.NotLike.ToString()));
                                
                                // For the rule with the fixed Guid checked above, a NotLike
                                // condition on the database name
                                // "{database}_BradaTroAuditCreateTrace" is added first. The rules
                                // are read from the file again on each call, so the condition is
                                // not added twice.
                                Trace.WriteLine(string.Format("(MSSql) UpdateTraceData: applying rule [{0}]", rule.Guid), CATEGORY);
                                using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.UpdateTraceData"))
                                {                                    
                                    // Each rule is serialized by SaveXml and sent as
                                    // NVarChar(4000); SaveXml's output is text with an XML
                                    // declaration.
                                    xmlData = SaveXml(rule);
                                    //execute update trace data stored procedure which updates only the DI tables.  
                                    sqlBuilder.AddParamToSqlCmd(sqlCmd, "@filterList", SqlDbType.NVarChar, 4000, ParameterDirection.Input, xmlData);
                                    sqlBuilder.AddParamToSqlCmd(sqlCmd, "@totalRows", SqlDbType.Int, 0, ParameterDirection.Output, null);
                                    sqlCmd.ExecuteNonQuery();
                                    // Rows changed by this rule; the value is overwritten by each
                                    // enabled rule.
                                    totalRows = (int)sqlCmd.Parameters["@totalRows"].Value;
                                }
                            }
                            Trace.WriteLine(string.Format("(MSSql) UpdateTraceData [{0}], rule [{1}], rows updated [{2}] >> [Successful]", server, rule.Guid, totalRows), CATEGORY);
                        }
                        // True once every rule has been processed.
                        result = true;
                    }
                    finally
                    {
                        GenerateUserEvent(sqlConnection, false, callerSequenceNo, traceEnabled, TraceAction.UpdateTrace);
                    }
                }
            }

            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) UpdateTraceData [{0}]. Error execute: {1}", server, sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) UpdateTraceData [{0}]. Error execute: {1}", server, de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) UpdateTraceData [{0}]. Error execute: {1}", server, e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
            return result;
        }        

        /// <summary>
        /// Returns the scalar from dbo.GetNumTraces as an int.
        /// </summary>
        public int GetNumTraces(string connectionString)
        {
            int value = 0;
            object val = null;
            string datasource = string.Empty;
            try
            {
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    datasource = string.IsNullOrEmpty(sqlConnection.DataSource) ? "(localhost)" : sqlConnection.DataSource;
                    Trace.WriteLine(string.Format("(MSSql) GetNumTraces [{0}] >> ", datasource), CATEGORY);
                    sqlConnection.Open();
                    using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.GetNumTraces"))
                    {
                        val = sqlCmd.ExecuteScalar();
                    }
                    // Convert.ToInt32 turns a null scalar (no rows) into 0; a NULL value arrives
                    // as DBNull and throws, which ends as QueryFailed.
                    value = Convert.ToInt32(val);
                }
                Trace.WriteLine(string.Format("(MSSql) GetNumTraces [{0}]>> [Successful]", datasource), CATEGORY);
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetNumTraces [{0}]. Error execute: {1}", datasource, sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetNumTraces [{0}]. Error execute: {1}", datasource, de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) GetNumTraces [{0}]. Error execute: {1}", datasource, e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
            return value;
        }

        public bool StopTraces(string connectionString, 
            Guid callerSequenceNo)
        {
            bool result = false;
            string datasource = string.Empty;
            try
            {
                using (SqlConnection sqlConnection = sqlBuilder.CreateConnection(connectionString))
                {
                    datasource = string.IsNullOrEmpty(sqlConnection.DataSource) ? "(localhost)" : sqlConnection.DataSource;
                    Trace.WriteLine(string.Format("(MSSql) Stopping Existing Server Traces [{0}] >> ", datasource), CATEGORY);
                    sqlConnection.Open();

                    //generate user event to mark the beginning of BradaTro action
                    GenerateUserEvent(sqlConnection, true, callerSequenceNo, true, TraceAction.StopTraces);

                    // Read after Open, so it is the database the connection is actually using.
                    string dbName = sqlConnection.Database;

                    //stop the running traces through the StopTraces procedure of the database
                    SqlParameter cp = new SqlParameter("@dbName", dbName);
                    cp.SqlDbType = SqlDbType.NVarChar;
                    cp.Size = 128;
                    using (SqlCommand command = sqlConnection.CreateCommand())
                    {
                        // The database name is bracketed with QUOTENAME and used to call that
                        // database's dbo.StopTraces. The caller sequence is formatted into the
                        // N'...' literal, and a Guid's text holds only hex digits and dashes.
                        command.CommandText = "DECLARE @databaseName sysname SELECT @databaseName = QUOTENAME(@dbName) " + string.Format("EXEC(@databaseName+'.dbo.StopTraces N''{0}'' ')", callerSequenceNo); //pass parameter
                        command.CommandType = CommandType.Text;
                        command.Parameters.Add(cp);
                        command.ExecuteNonQuery();
                    }
                    // Only the start marker is written in this method, and it always runs because
                    // traceEnabled is passed as true.
                    result = true;
                    Trace.WriteLine(string.Format("(MSSql) Stopping Existing Server Traces [{0}] >> [Successful]", datasource), CATEGORY);
                }
            }
            catch (SqlException sqlex)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) Stopping Existing Server Traces [{0}]. Error execute: {1}", datasource, sqlex.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, sqlex);
            }
            catch (DataException de)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) Stopping Existing Server Traces [{0}]. Error execute: {1}", datasource, de.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, de);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: (MSSql) Stopping Existing Server Traces [{0}]. Error execute: {1}", datasource, e.Message), CATEGORY);
                throw new AuditException(AuditError.QueryFailed, e);
            }
            finally
            {
                sqlBuilder.DisposeContext();
            }
            return result;
        }

        #endregion Public Methods

        #region Private methods

        /// <summary>
        /// Inserts one access-control change for configuration configId inside the caller's
        /// transaction.
        /// </summary>
        private void AddAccessControl(SqlConnection sqlConnection, SqlTransaction tran, long configId, Guid userGuid, string userName, string userDisplayName, Guid accessGuid, string accessName, string accessDisplayName, AccessType accessType, bool granted)
        {
            object accName = null;
            object accGuid = null;
            object accDispName = null;
            object userDispName = null;
            Trace.WriteLine(string.Format("(MSSql) AddAccessControl: user [{0}], access [{1}], granted [{2}] ", userName, accessName, granted), CATEGORY);

            // Empty names, empty display names and an empty access Guid go as NULL, while the user
            // Guid is always sent as text.
            if (string.IsNullOrEmpty(accessName))
            { accName = DBNull.Value; }
            else
            { accName = accessName; }

            if (string.IsNullOrEmpty(accessDisplayName))
            { accDispName = DBNull.Value; }
            else
            { accDispName = accessDisplayName; }

            if (string.IsNullOrEmpty(userDisplayName))
            { userDispName = DBNull.Value; }
            else
            { userDispName = userDisplayName; }

            if (accessGuid == Guid.Empty)
            { accGuid = DBNull.Value; }
            else
            { accGuid = accessGuid.ToString(); }

            // The session option is set in the same transaction before each row.
            string cmdText = "SET ARITHABORT ON";
            using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, CommandType.Text, cmdText))
            {
                // Enlisted in the caller's transaction, as every command on this connection must
                // be while that transaction is pending.
                sqlCmd.Transaction = tran;
                sqlCmd.ExecuteNonQuery();
            }

            using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.AddAccessControl"))
            {
                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@configId", SqlDbType.BigInt, 0, ParameterDirection.Input, configId);
                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userGuid", SqlDbType.NVarChar, 255, ParameterDirection.Input, userGuid.ToString());
                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userName", SqlDbType.NVarChar, 255, ParameterDirection.Input, userName);
                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@userDisplayName", SqlDbType.NVarChar, 255, ParameterDirection.Input, userDispName);
                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@accessGuid", SqlDbType.NVarChar, 255, ParameterDirection.Input, accGuid);
                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@accessName", SqlDbType.NVarChar, 255, ParameterDirection.Input, accName);
                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@accessDisplayName", SqlDbType.NVarChar, 255, ParameterDirection.Input, accDispName);
                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@accessType", SqlDbType.NVarChar, 50, ParameterDirection.Input, accessType);
                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@granted", SqlDbType.Bit, 0, ParameterDirection.Input, granted);

                // Assigned before execution, as required on a connection with a pending local
                // transaction.
                sqlCmd.Transaction = tran;

                sqlCmd.ExecuteNonQuery();
            }
            Trace.WriteLine("(MSSql) AddAccessControl >> Successful", CATEGORY);
        }

        /// <summary>
        /// Loads one trace into the audit tables with dbo.LoadTraceFile. Failure is reported
        /// through the return value and errorMsg instead of by throwing.
        /// </summary>
        private bool LoadTraceData(SqlConnection sqlConnection,
            bool deleteOldRows,
            long auditTraceId,
            out string errorMsg)
        {
            int rowsLoaded = 0;
            bool result = false;
            errorMsg = null;            
            string server = string.Empty;

            // Used only in log lines; an empty DataSource is shown as "(localhost)".
            server = string.IsNullOrEmpty(sqlConnection.DataSource) ? "(localhost)" : sqlConnection.DataSource;
            try
            {
                using (SqlCommand cmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.LoadTraceFile"))
                {
                    sqlBuilder.AddParamToSqlCmd(cmd, "@deleteOldRows", SqlDbType.Bit, 0, ParameterDirection.Input, deleteOldRows);
                    sqlBuilder.AddParamToSqlCmd(cmd, "@auditTraceId", SqlDbType.BigInt, 0, ParameterDirection.Input, auditTraceId);
                    sqlBuilder.AddParamToSqlCmd(cmd, "@rowsLoaded", SqlDbType.Int, 0, ParameterDirection.Output, null);

                    cmd.ExecuteNonQuery();
                    // A NULL count cannot be unboxed and throws, which is caught below and
                    // reported through errorMsg.
                    rowsLoaded = (int)cmd.Parameters["@rowsLoaded"].Value;
                }
                result = true;
                Trace.WriteLine(string.Format("(MSSql) LoadTraceFile [{0}] >> [Successful]. Number of rows loaded [{1}]", server, rowsLoaded), CATEGORY);
            }
            catch (SqlException sqlex)
            {
                // Errors are caught and returned, not rethrown, so LoadTraceFile can go on with
                // the next trace.
                errorMsg = sqlex.Message;
                Trace.WriteLine(string.Format("Error: (MSSql) LoadTraceFile [{0}]. Error execute: {1}", server, sqlex.Message), CATEGORY);
            }
            catch (DataException de)
            {
                errorMsg = de.Message;
                Trace.WriteLine(string.Format("Error: (MSSql) LoadTraceFile [{0}]. Error execute: {1}", server, de.Message), CATEGORY);
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
                Trace.WriteLine(string.Format("Error: (MSSql) LoadTraceFile [{0}]. Error execute: {1}", server, e.Message), CATEGORY);
            }
            return result;
        }

        /// <summary>
        /// Writes start and end markers around an action this program performs against the
        /// database, but only when tracing is enabled. On start it also records the action through
        /// SetBradatroAction, tagged with this machine's name and no SPID.
        /// </summary>
        private void GenerateUserEvent(SqlConnection sqlConnection, bool start, Guid callerSequenceNo, bool traceEnabled, TraceAction action)
        {
            try
            {
                if (traceEnabled)
                {
                    Trace.WriteLine(string.Format("(MsSql) Generate user event: action [{0}], sequenceNo [{1}] ", action.ToString(), callerSequenceNo), CATEGORY);                    
                    // The query selects the sequence Guid as a literal from a table named "a" for
                    // a start marker or "z" for an end marker. The Guid text is placed directly
                    // into the SQL string.
                    string sqlStr = string.Format("Select '{0}' FROM {1}", callerSequenceNo, (start ? "a" : "z"));

                    //create command
                    using (SqlCommand cmd = sqlBuilder.PrepareCommand(sqlConnection, CommandType.Text, sqlStr))
                    {
                        // Any error from this statement is caught below, so the SetBradatroAction
                        // call after it is skipped.
                        cmd.ExecuteNonQuery();
                    }

                    //add BradaTro action
                    if (start)
                    {
                        // Only start markers record an action row, tagged with this machine's
                        // name.
                        SetBradatroAction(sqlConnection, callerSequenceNo, Environment.MachineName, null, action);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from SetBradatroAction, is only traced, so a marker
                // problem never stops the action it surrounds.
                Trace.WriteLine("(MsSql) Error : Generate user event " + ex.Message, CATEGORY);
            }
        }

        /// <summary>
        /// Inserts one action row through dbo.AddBradaTroActions on an already open connection;
        /// callers handle errors and the connection's lifetime.
        /// </summary>
        private void SetBradatroAction(SqlConnection sqlConnection, Guid callerSequenceNo, string hostName, Nullable<int> spid, TraceAction action)
        {
            object uspid = null;
            // A null spid goes as SQL NULL; GenerateUserEvent always passes null.
            if (spid == null)
            {
                uspid = DBNull.Value;
            }
            else
            {
                uspid = spid.Value;
            }
            Trace.WriteLine(string.Format("(MSSql) AddMArActionsAuditTrail: hostName [{0}], action [{1}] >>", hostName, action), CATEGORY);
            using (SqlCommand sqlCmd = sqlBuilder.PrepareCommand(sqlConnection, "dbo.AddBradaTroActions"))
            {
                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@callerSequenceNo", SqlDbType.Char, 36, ParameterDirection.Input, callerSequenceNo.ToString());
                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@hostName", SqlDbType.NVarChar, 128, ParameterDirection.Input, hostName);
                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@spid", SqlDbType.Int, 0, ParameterDirection.Input, uspid);
                // The action is stored by its enum name.
                sqlBuilder.AddParamToSqlCmd(sqlCmd, "@action", SqlDbType.NVarChar, 50, ParameterDirection.Input, action.ToString());

                sqlCmd.ExecuteNonQuery();
            }
            Trace.WriteLine("(MSSql) AddBradaTroActionsAuditTrail >> Successful", CATEGORY);
        }

        /// <summary>
        /// Finds an account by Guid with a case-insensitive linear scan. When none matches it
        /// returns null and an empty displayName, which AddAccessControl then sends as NULL.
        /// </summary>
        private string GetUserName(AdaIdentity[] users, string guid, out string displayName)
        {
            string name = null;
            displayName = string.Empty;
            foreach (AdaIdentity user in users)
            {
                if (user.Guid.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
                {
                    name = user.Name;
                    displayName = user.DisplayName;
                    break;
                }
            }
            return name;
        }

        /// <summary>
        /// Same scan as GetUserName, over groups; no match gives null and an empty displayName.
        /// </summary>
        private string GetGroupName(AdaGroup[] groups, string guid, out string displayName)
        {
            string name = null;
            displayName = string.Empty;
            foreach (AdaGroup group in groups)
            {
                if (group.Guid.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
                {
                    name = group.Name;
                    displayName = group.DisplayName;
                    break;
                }
            }
            return name;
        }

        /// <summary>
        /// Splits a stored name of the form "Display(login)" into its parts, e.g. "Admin(adm1)"
        /// gives displayName "Admin" and returns "adm1". A name wrapped in square brackets, such as
        /// "[adm1]", is returned whole with a null displayName.
        /// </summary>
        private string GetOriginalUserName(string userName, out string displayName)
        {
            string name = string.Empty;
            displayName = null;
            if (!userName.StartsWith("[") || !userName.EndsWith("]"))
            {
                // Splits at every '(' and uses only the first two parts. A name with no '(' has no
                // second part, so indexing it throws IndexOutOfRangeException, and a space before
                // '(' stays at the end of displayName.
                string[] userSplit = userName.Split('(');
                displayName = userSplit[0];
                name = userSplit[1].TrimEnd(')');
            }
            else
            {
                name = userName;
            }
            return name;
        }

        /// <summary>
        /// Formats "display (login)", with "N/A" for an empty display name, e.g. ("", "adm1") gives
        /// "N/A (adm1)".
        /// </summary>
        private string GetUserDisplayName(string userDisplayName, string userName)
        {
            return string.Format("{0} ({1})", string.IsNullOrEmpty(userDisplayName) ? "N/A" : userDisplayName, userName);
        }

        /// <summary>
        /// Deserializes FilterSettings from the XML file at xmlPath. Any failure is traced and null
        /// is returned.
        /// </summary>
        private FilterSettings ParseFilterSettings(string xmlPath)
        {
            FilterSettings filter = null;
            TextReader reader = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(FilterSettings));
                reader = new StreamReader(xmlPath);
                filter = (FilterSettings)serializer.Deserialize(reader);
                // Closes the reader on success; the finally block closes it on the failure paths.
                reader.Close();
            }
            catch (XmlException)
            {
                Trace.WriteLine("ERROR: cannot parse xml file", CATEGORY);
            }
            catch (InvalidOperationException)
            {
                Trace.WriteLine("ERROR: cannot parse xml file", CATEGORY);
            }
            catch (Exception)
            {
                Trace.WriteLine("ERROR: cannot parse xml file", CATEGORY);
            }
            finally
            {
                // A second Close after the one above has no further effect.
                if (reader != null)
                    reader.Close();
            }
            return filter;
        }
        /// <summary>
        /// Serializes the Rule object to XML string data using the XmlSerializer object
        /// </summary>
        /// <param name="source">the Rule object</param>
        public string SaveXml(Rule source)
        {
            // A new serializer is built on each call.
            XmlSerializer serializer = new XmlSerializer(typeof(Rule));
            StringWriter writer = null;
            try
            {
                writer = new StringWriter();
                serializer.Serialize(writer, source);
                // StringWriter reports UTF-16 as its encoding, so the XML declaration written here
                // names utf-16.
                return writer.ToString();
            }
            finally
            {
                // Closes the writer on every path, after its text has been taken.
                if (writer != null)
                    writer.Close();
            }
        }
        #endregion
    }
}

using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using FirebirdSql.Data.FirebirdClient;

namespace HashGenerator.Classes
{
    /// <summary>
    /// Writes the duplicate-detection hash of every message of a Firebird archive store that has
    /// none yet, through the store's ADDEMAILHASH procedure.
    /// </summary>
    public class CGenerateHashFb : CGenerateHashBase
    {
        private const string _cat = "HashGenerator.Fb";

        private const string SQL_COUNT =
            "SELECT COUNT(*) FROM ARC A WHERE NOT EXISTS (SELECT 1 FROM HASHES H WHERE H.MSGID = A.ID)";

        private const string SQL_MESSAGES =
            "SELECT A.ID, A.SUBJECT, A.DT, A.RECEIVEDDATE, A.INETMESSAGEID, " +
            "(SELECT FIRST 1 D.EMAIL FROM ADDRESSES D WHERE D.MSGID = A.ID AND D.TYPE = @FROMTYPE ORDER BY D.EMAIL) " +
            "FROM ARC A WHERE NOT EXISTS (SELECT 1 FROM HASHES H WHERE H.MSGID = A.ID) ORDER BY A.ID";

        private const string SQL_VERSION =
            "SELECT COUNT(*) FROM RDB$PROCEDURES WHERE RDB$PROCEDURE_NAME = @PROC";

        public CGenerateHashFb()
            : base(_cat, "FB", CultureInfo.CurrentCulture)
        {
        }

        /// <summary>
        /// True when the store is recent enough to hold message hashes: it has the ADDEMAILHASH
        /// procedure. A store that can't be opened is reported as false.
        /// </summary>
        public bool CheckVersion(string connectionString)
        {
            CGlobals.Trace("CheckVersion() (FB)", ">>", _cat);
            try
            {
                using (FbConnection connection = new FbConnection(connectionString))
                {
                    connection.Open();
                    using (FbCommand cmd = new FbCommand(SQL_VERSION, connection))
                    {
                        cmd.Parameters.Add("@PROC", FbDbType.VarChar, 63).Value = "ADDEMAILHASH";
                        bool ok = Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                        CGlobals.Trace("CheckVersion() (FB)", ok ? ">> store holds hashes" : ">> store too old", _cat);
                        return ok;
                    }
                }
            }
            catch (Exception ex)
            {
                CGlobals.TraceError("CheckVersion() (FB)", ex.Message, _cat);
                return false;
            }
        }

        protected override DbConnection CreateConnection(string connectionString)
        {
            return new FbConnection(connectionString);
        }

        protected override string CountSql
        {
            get { return SQL_COUNT; }
        }

        protected override DbCommand CreateSelectCommand(DbConnection connection)
        {
            FbCommand select = new FbCommand(SQL_MESSAGES, (FbConnection)connection);
            select.Parameters.Add("@FROMTYPE", FbDbType.SmallInt).Value = ADDRESS_TYPE_FROM;
            return select;
        }

        protected override DbCommand CreateAddCommand(DbConnection connection)
        {
            FbCommand add = new FbCommand("ADDEMAILHASH", (FbConnection)connection);
            add.CommandType = CommandType.StoredProcedure;
            add.Parameters.Add("@MSGID", FbDbType.BigInt);
            add.Parameters.Add("@MSGDATE", FbDbType.TimeStamp);
            add.Parameters.Add("@MSGHASH", FbDbType.Char, 64);
            return add;
        }

        protected override void SetAddParameters(DbCommand add, int id, object messageDate, string messageHash)
        {
            add.Parameters["@MSGID"].Value = id;
            add.Parameters["@MSGDATE"].Value = messageDate;
            add.Parameters["@MSGHASH"].Value = messageHash;
        }
    }
}

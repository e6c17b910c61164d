using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;

namespace HashGenerator.Classes
{
    /// <summary>
    /// Writes the duplicate-detection hash of every message of a Microsoft SQL Server archive
    /// store that has none yet, through the store's dbo.AddEmailHash procedure. The hash is
    /// stored as the UTF-8 bytes of the hash text, as the store's own upload does.
    /// </summary>
    public class CGenerateHash : CGenerateHashBase
    {
        private const string _cat = "HashGenerator.MsSql";

        private const string SQL_COUNT =
            "SELECT COUNT(*) FROM dbo.arc a WHERE NOT EXISTS (SELECT 1 FROM dbo.hashes h WHERE h.msgid = a.id)";

        private const string SQL_MESSAGES =
            "SELECT a.id, a.subject, a.dt, a.receiveddate, a.inetmessageid, " +
            "(SELECT TOP 1 d.email FROM dbo.addresses d WHERE d.msgid = a.id AND d.type = @fromType ORDER BY d.email) " +
            "FROM dbo.arc a WHERE NOT EXISTS (SELECT 1 FROM dbo.hashes h WHERE h.msgid = a.id) ORDER BY a.id";

        /// <summary>
        /// The culture formats the progress texts.
        /// </summary>
        public CGenerateHash(CultureInfo culture)
            : base(_cat, "MSSql", culture ?? CultureInfo.CurrentUICulture)
        {
        }

        /// <summary>
        /// True when a connection can be opened with the connection string.
        /// </summary>
        public bool CheckConnection(string connectionString)
        {
            CGlobals.Trace("CheckConnection() (MSSql)", ">>", _cat);
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                }
                CGlobals.Trace("CheckConnection() (MSSql)", ">> Successful", _cat);
                return true;
            }
            catch (Exception ex)
            {
                CGlobals.TraceError("CheckConnection() (MSSql)", ex.Message, _cat);
                return false;
            }
        }

        protected override DbConnection CreateConnection(string connectionString)
        {
            return new SqlConnection(connectionString);
        }

        protected override string CountSql
        {
            get { return SQL_COUNT; }
        }

        protected override DbCommand CreateSelectCommand(DbConnection connection)
        {
            SqlCommand select = new SqlCommand(SQL_MESSAGES, (SqlConnection)connection);
            select.Parameters.Add("@fromType", SqlDbType.Int).Value = ADDRESS_TYPE_FROM;
            return select;
        }

        protected override DbCommand CreateAddCommand(DbConnection connection)
        {
            SqlCommand add = new SqlCommand("dbo.AddEmailHash", (SqlConnection)connection);
            add.CommandType = CommandType.StoredProcedure;
            add.Parameters.Add("@msgId", SqlDbType.Int);
            add.Parameters.Add("@msgDate", SqlDbType.DateTime);
            add.Parameters.Add("@messageHash", SqlDbType.VarBinary, 100);
            return add;
        }

        protected override void SetAddParameters(DbCommand add, int id, object messageDate, string messageHash)
        {
            add.Parameters["@msgId"].Value = id;
            add.Parameters["@msgDate"].Value = messageDate;
            add.Parameters["@messageHash"].Value = Encoding.UTF8.GetBytes(messageHash);
        }
    }
}

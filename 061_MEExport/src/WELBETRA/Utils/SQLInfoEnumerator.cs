using System;
using System.Collections;
using System.Data;
using System.Data.Sql;

namespace WELBETRA.Utils
{
    /// <summary>
    /// Lists the SQL Server instances visible on the network, as the names a connection string's
    /// Data Source takes ("server" or "server\instance").
    /// </summary>
    public class SQLInfoEnumerator
    {
        /// <summary>
        /// The instances the SQL Server browser service answers for. Throws where the platform
        /// cannot browse (callers trace that and leave the list empty).
        /// </summary>
        public object[] EnumerateSQLServers()
        {
            DataTable sources = SqlDataSourceEnumerator.Instance.GetDataSources();
            ArrayList servers = new ArrayList();
            foreach (DataRow row in sources.Rows)
            {
                string server = row["ServerName"] as string;
                string instance = row["InstanceName"] as string;
                if (string.IsNullOrEmpty(server))
                    continue;
                servers.Add(string.IsNullOrEmpty(instance) ? server : server + "\\" + instance);
            }
            return servers.ToArray();
        }
    }
}

/*
 * Reads two page sizes from the application's appSettings once, when the type is first used,
 * falling back to 100 when a setting is missing, does not parse as an integer, or is zero or
 * negative. Only values that were actually taken from configuration are traced. Truncate is a
 * separate helper that shortens a string and lets null pass through.
 */
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;

using Store.Dal.Elements;

namespace Store.Dal.Gateway
{
    class Globals
    {
        public const string EMAIL_MESSAGE_CATEGORY = "EmailMessageGateway";

        public static readonly int MS_SQL_HASHLIST_PAGE_SIZE;
        public static readonly int FB_HASHLIST_PAGE_SIZE;

        /// <summary>
        /// TryParse leaves the field at 0 on failure, so a single "&lt;= 0" test covers a missing
        /// setting, bad text and non-positive numbers alike.
        /// </summary>
        static Globals()
        {
            int.TryParse(ConfigurationManager.AppSettings["MSSQL_HashList_Size"], out MS_SQL_HASHLIST_PAGE_SIZE);
            if (MS_SQL_HASHLIST_PAGE_SIZE <= 0)
                MS_SQL_HASHLIST_PAGE_SIZE = 100;
            else
                Trace.WriteLine("MS SQL hashlist page size is set to " + MS_SQL_HASHLIST_PAGE_SIZE, EMAIL_MESSAGE_CATEGORY);

            int.TryParse(ConfigurationManager.AppSettings["FB_HashList_Size"], out FB_HASHLIST_PAGE_SIZE);
            if (FB_HASHLIST_PAGE_SIZE <= 0)
                FB_HASHLIST_PAGE_SIZE = 100;
            else
                Trace.WriteLine("Firebird hashlist page size is set to " + FB_HASHLIST_PAGE_SIZE, EMAIL_MESSAGE_CATEGORY);
        }

        /// <summary>
        /// Example: ("abcdef", 3) gives "abc"; ("ab", 3) gives "ab" unchanged. A negative size
        /// reaches Substring, which throws.
        /// </summary>
        public static string Truncate(string text, int size)
        {
            if (text == null)
                return null;
            else if (text.Length <= size)
                return text;
            else
                return text.Substring(0, size);
        }
    }
}

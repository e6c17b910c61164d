/*
 * Returns the text from the last dot onward, trimmed and lower-cased, or "" when there is no dot:
 * "Report.PDF" gives ".pdf" and "a.tar.gz" gives ".gz".
 */
using System;

namespace Search.Indexer
{
    public class FileExtension
    {
        public static string GetExtension(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return "";
            }
            string extension = "";
            int pos = filename.LastIndexOf('.');
            if (pos >= 0)
            {
                extension = filename.Substring(pos).Trim().ToLower();
            }
            return extension;
        }
    }
}

using System;
using System.Text;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Unicode helpers for text taken from mail and stored as XML.
    /// </summary>
    public static class Unicode
    {
        /// <summary>
        /// Returns the text without the characters XML 1.0 can't carry: control characters other
        /// than tab, line feed and carriage return, unpaired surrogates, U+FFFE and U+FFFF. Null
        /// stays null; text with nothing to remove is returned as is.
        /// </summary>
        public static string SanitizeString(string text)
        {
            if (text == null)
                return null;

            StringBuilder sb = null;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                bool keep;
                int width = 1;
                if (char.IsHighSurrogate(c))
                {
                    keep = i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]);
                    if (keep)
                        width = 2;
                }
                else if (char.IsLowSurrogate(c))
                {
                    keep = false;
                }
                else
                {
                    keep = c == '\t' || c == '\n' || c == '\r' || (c >= 0x20 && c != '\uFFFE' && c != '\uFFFF');
                }

                if (!keep)
                {
                    if (sb == null)
                        sb = new StringBuilder(text, 0, i, text.Length);
                }
                else if (sb != null)
                {
                    sb.Append(text, i, width);
                }
                i += width - 1;
            }
            return sb == null ? text : sb.ToString();
        }
    }
}

using System;
using MimeKit.Utils;

namespace BradaTro.Utilities
{
    /// <summary>
    /// Parses the date-time of mail header fields (RFC 2822 section 3.3, with the obsolete and
    /// broken forms met in real mail, such as named zones and missing seconds), handing on to
    /// MimeKit's date parser.
    /// </summary>
    public static class Rfc2822DateTimeParser
    {
        /// <summary>
        /// The date as local time. Throws FormatException when the text holds no date.
        /// </summary>
        public static DateTime Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            DateTimeOffset date;
            if (!DateUtils.TryParse(text.Trim(), out date))
                throw new FormatException(string.Format("Not an RFC 2822 date: {0}", text));

            return date.LocalDateTime;
        }
    }
}

using System;
using System.Globalization;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Date helpers of the mail engines.
    /// </summary>
    internal class ips62c31a0 {
        private static readonly string[] formats = {
            "ddd, d MMM yyyy HH:mm:ss zzz", "d MMM yyyy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm zzz",
            "d-MMM-yyyy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm:ss", "d MMM yyyy HH:mm:ss"
        };

        /// <summary>
        /// A mail date (RFC 822 or IMAP INTERNALDATE, UTC when no zone is given) in local time,
        /// written in the same style.
        /// </summary>
        internal static ips62c31b a(ips62c31b value) {
            string text = (ips62c31b.a(value) ?? "").Trim().Trim('"');
            int paren = text.IndexOf('(');
            if (paren > 0) {
                text = text.Substring(0, paren).Trim();
            }
            text = System.Text.RegularExpressions.Regex.Replace(text, @"([+-]\d\d)(\d\d)$", "$1:$2");
            text = text.Replace(" GMT", " +00:00").Replace(" UT", " +00:00").Replace(" Z", " +00:00");
            DateTimeOffset parsed;
            if (!DateTimeOffset.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out parsed)) {
                throw new ips62c31g(313, ips62c31b.a("Bad date format: " + ips62c31b.a(value)));
            }
            DateTimeOffset local = parsed.ToLocalTime();
            string offset = local.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", "");
            return ips62c31b.a(local.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + offset);
        }
    }
}

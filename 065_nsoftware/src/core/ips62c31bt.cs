using System;
using System.Text;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Splits IMAP response text into tokens: atoms (with any [...] section), quoted strings,
    /// parenthesized lists and {n} literals. b() unquotes quoted strings, a(false) returns a token
    /// as written (lists keep their parentheses), a() returns the rest of the text.
    /// </summary>
    internal class ips62c31bt {
        private string text;
        private int pos;

        internal ips62c31bt(ips62c31b text) : this(text, false) {
        }

        /// <summary>
        /// With list set, the outer parentheses of a list are removed first.
        /// </summary>
        internal ips62c31bt(ips62c31b text, bool list) {
            this.text = ips62c31b.a(text) ?? "";
            if (list) {
                string t = this.text.Trim();
                if (t.Length >= 2 && t[0] == '(' && t[t.Length - 1] == ')') {
                    t = t.Substring(1, t.Length - 2);
                }
                this.text = t;
            }
        }

        /// <summary>True while tokens remain.</summary>
        internal bool c() {
            SkipSpaces();
            return pos < text.Length;
        }

        /// <summary>The next token, quoted strings unquoted; empty at the end.</summary>
        internal ips62c31b b() {
            return a(true);
        }

        /// <summary>The next token; unquote removes the quotes of a quoted string.</summary>
        internal ips62c31b a(bool unquote) {
            SkipSpaces();
            if (pos >= text.Length) {
                return ips62c31b.a("");
            }
            int start = pos;
            char ch = text[pos];
            if (ch == '"') {
                StringBuilder sb = new StringBuilder();
                pos++;
                while (pos < text.Length && text[pos] != '"') {
                    if (text[pos] == '\\' && pos + 1 < text.Length) {
                        pos++;
                    }
                    sb.Append(text[pos]);
                    pos++;
                }
                pos++;
                return ips62c31b.a(unquote ? sb.ToString() : text.Substring(start, Math.Min(pos, text.Length) - start));
            }
            if (ch == '{') {
                int close = text.IndexOf('}', pos);
                int length;
                if (close > 0 && int.TryParse(text.Substring(pos + 1, close - pos - 1), out length)) {
                    int dataStart = close + 1;
                    if (dataStart < text.Length && text[dataStart] == '\r') dataStart++;
                    if (dataStart < text.Length && text[dataStart] == '\n') dataStart++;
                    length = Math.Min(length, text.Length - dataStart);
                    pos = dataStart + length;
                    return ips62c31b.a(text.Substring(dataStart, length));
                }
            }
            if (ch == '(') {
                SkipGroup();
                return ips62c31b.a(text.Substring(start, pos - start));
            }
            int depth = 0;
            while (pos < text.Length) {
                ch = text[pos];
                if (depth == 0 && (ch == ' ' || ch == '(' || ch == ')')) {
                    if (ch == '(' && pos > start && text[pos - 1] == ']') {
                        break;
                    }
                    if (ch != '(' || pos == start) {
                        break;
                    }
                    break;
                }
                if (ch == '[') depth++;
                else if (ch == ']' && depth > 0) depth--;
                pos++;
            }
            if (pos == start) {
                pos++;
            }
            return ips62c31b.a(text.Substring(start, pos - start));
        }

        /// <summary>The rest of the text.</summary>
        internal ips62c31b a() {
            SkipSpaces();
            string rest = text.Substring(Math.Min(pos, text.Length));
            pos = text.Length;
            return ips62c31b.a(rest);
        }

        private void SkipSpaces() {
            while (pos < text.Length && (text[pos] == ' ' || text[pos] == '\r' || text[pos] == '\n')) {
                pos++;
            }
        }

        /// <summary>Moves past a parenthesized list, minding quoted strings and literals.</summary>
        private void SkipGroup() {
            int depth = 0;
            while (pos < text.Length) {
                char ch = text[pos];
                if (ch == '"') {
                    pos++;
                    while (pos < text.Length && text[pos] != '"') {
                        if (text[pos] == '\\') pos++;
                        pos++;
                    }
                }
                else if (ch == '{') {
                    int close = text.IndexOf('}', pos);
                    int length;
                    if (close > 0 && int.TryParse(text.Substring(pos + 1, close - pos - 1), out length)) {
                        pos = close + 1;
                        if (pos < text.Length && text[pos] == '\r') pos++;
                        if (pos < text.Length && text[pos] == '\n') pos++;
                        pos += length - 1;
                    }
                }
                else if (ch == '(') {
                    depth++;
                }
                else if (ch == ')') {
                    depth--;
                    if (depth == 0) {
                        pos++;
                        return;
                    }
                }
                pos++;
            }
        }

        /// <summary>
        /// A mailbox name as a command argument: quoted (with escapes) unless it is a plain atom
        /// or already quoted.
        /// </summary>
        internal static ips62c31b a(ips62c31b name) {
            string value = ips62c31b.a(name) ?? "";
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"') {
                return name;
            }
            bool plain = value.Length > 0;
            foreach (char ch in value) {
                if (ch <= ' ' || ch == '"' || ch == '\\' || ch == '(' || ch == ')' || ch == '{' || ch >= 127) {
                    plain = false;
                }
            }
            return plain ? name : ips62c31b.a("\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
        }

        /// <summary>
        /// Appends the first token of text from start (unquoted) to builder and returns the
        /// position after it.
        /// </summary>
        internal static int a(ips62c31b text, int start, ips62c31k builder) {
            ips62c31bt tokenizer = new ips62c31bt(ips62c31b.a((ips62c31b.a(text) ?? "").Substring(start)));
            builder.a(ips62c31b.a(tokenizer.b()));
            return start + tokenizer.pos;
        }
    }
}

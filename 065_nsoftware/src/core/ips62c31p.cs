using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// One configuration setting: "Name" reads it, "Name=value" sets it.
    /// </summary>
    internal class ips62c31p {
        private string name;
        private string value;

        internal ips62c31p(ips62c31b configurationString) {
            string text = ips62c31b.a(configurationString) ?? "";
            int pos = text.IndexOf('=');
            if (pos < 0) {
                name = text.Trim();
            }
            else {
                name = text.Substring(0, pos).Trim();
                value = text.Substring(pos + 1);
            }
        }

        /// <summary>True when the setting is called settingName (case does not matter).</summary>
        internal bool a(ips62c31b settingName) {
            return string.Compare(name, ips62c31b.a(settingName), StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>True when the setting is read, false when it is set.</summary>
        internal bool a() {
            return value == null;
        }

        /// <summary>The value as a flag ("true", "1", "yes").</summary>
        internal bool d() {
            string v = value.Trim().ToLowerInvariant();
            return v == "true" || v == "1" || v == "yes" || v == "on";
        }

        /// <summary>The value as a number.</summary>
        internal int b() {
            int result;
            if (!int.TryParse(value.Trim(), out result)) {
                throw new ips62c31g(101, ips62c31b.a("Invalid number: " + value));
            }
            return result;
        }

        /// <summary>The value as text, trimmed.</summary>
        internal ips62c31b c() {
            return ips62c31b.a(value.Trim());
        }

        /// <summary>The value as text, as given.</summary>
        internal ips62c31b f() {
            return ips62c31b.a(value);
        }

        /// <summary>The setting name.</summary>
        internal ips62c31b e() {
            return ips62c31b.a(name);
        }
    }
}

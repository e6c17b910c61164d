using System;
using System.Collections.Generic;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	/// <summary>
	/// Steps through the addresses of a comma separated address list ("Name" &lt;a@b&gt;, c@d):
	/// each item is the bare address.
	/// </summary>
	internal class ips62c23b5 : ips62c23m {
		private List<string> addresses = new List<string>();
		private int position;

		internal ips62c23b5(ips62c23f list) {
			string text = ips62c23f.a(list) ?? "";
			bool quoted = false;
			int depth = 0, start = 0;
			for (int i = 0; i <= text.Length; i++) {
				char ch = i < text.Length ? text[i] : ',';
				if (ch == '"') quoted = !quoted;
				else if (!quoted && ch == '<') depth++;
				else if (!quoted && ch == '>' && depth > 0) depth--;
				else if (!quoted && depth == 0 && (ch == ',' || ch == ';')) {
					string item = text.Substring(start, i - start).Trim();
					start = i + 1;
					int lt = item.LastIndexOf('<');
					if (lt >= 0) {
						int gt = item.IndexOf('>', lt);
						item = item.Substring(lt + 1, (gt > lt ? gt : item.Length) - lt - 1).Trim();
					}
					if (item.Length > 0) addresses.Add(item);
				}
			}
		}

		internal override bool bd() {
			return position < addresses.Count;
		}

		internal override string bc() {
			return addresses[position++];
		}
	}
}

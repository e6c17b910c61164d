using System;
using System.Collections.Generic;

namespace dtSearch.Engine
{
	/// <summary>
	/// One name/value pair of a DataSource's DocFields string.
	/// </summary>
	internal sealed class DocField
	{
		internal readonly string Name;
		internal readonly string Value;
		/// <summary>
		/// A "**" field: stored and searchable by name, but not part of the document's text.
		/// </summary>
		internal readonly bool Hidden;

		internal DocField(string name, string value, bool hidden)
		{
			Name = name;
			Value = value;
			Hidden = hidden;
		}

		/// <summary>
		/// Reads "name\tvalue\t" pairs; a name may start with "*" or "**" and may repeat. Names are
		/// kept in lower case, as field names do not depend on case.
		/// </summary>
		internal static List<DocField> Parse(string docFields)
		{
			List<DocField> fields = new List<DocField>();
			if (String.IsNullOrEmpty(docFields))
			{
				return fields;
			}
			string[] parts = docFields.Split('\t');
			for (int i = 0; i + 1 < parts.Length; i += 2)
			{
				string name = parts[i].Trim();
				bool hidden = name.StartsWith("**", StringComparison.Ordinal);
				name = name.TrimStart('*').Trim().ToLowerInvariant();
				if (name.Length == 0)
				{
					continue;
				}
				fields.Add(new DocField(name, parts[i + 1], hidden));
			}
			return fields;
		}
	}
}

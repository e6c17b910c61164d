// Stand-in for mimecom.dll (LANDETRO.MimeCOM), the maker's native MIME library, which can't be had here (no
// binary, Windows-only COM). Its interfaces are implemented for real by handing on to MimeKit.
using System;
using System.Collections.Generic;
using MimeKit;

namespace LANDETRO.MimeCOM
{
	/// <summary>
	/// The fields of one name, in message order.
	/// </summary>
	internal class HeaderCollection : IHeaderCollection
	{
		private readonly List<IHeaderField> fields = new List<IHeaderField>();

		public HeaderCollection(string name, params HeaderList[] lists)
		{
			// The first list holding the name answers (a message's own list before its body's).
			foreach (HeaderList list in lists)
			{
				if (list == null)
				{
					continue;
				}
				foreach (Header header in list)
				{
					if (string.Equals(header.Field, name, StringComparison.OrdinalIgnoreCase))
					{
						fields.Add(new HeaderField(header));
					}
				}
				if (fields.Count > 0)
				{
					break;
				}
			}
		}

		public int Length
		{
			get { return fields.Count; }
		}

		public IHeaderField this[int index]
		{
			get { return index >= 0 && index < fields.Count ? fields[index] : null; }
		}
	}
}

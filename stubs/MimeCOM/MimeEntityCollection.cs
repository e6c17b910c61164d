// Stand-in for mimecom.dll (LANDETRO.MimeCOM), the maker's native MIME library, which can't be had here (no
// binary, Windows-only COM). Its interfaces are implemented for real by handing on to MimeKit.
using System;
using System.Collections.Generic;

namespace LANDETRO.MimeCOM
{
	/// <summary>
	/// An ordered list of entities.
	/// </summary>
	public class MimeEntityCollection : IMimeEntityCollection
	{
		private readonly List<IMimeEntity> entities = new List<IMimeEntity>();

		public void Add(IMimeEntity entity)
		{
			entities.Add(entity);
		}

		public int Length
		{
			get { return entities.Count; }
		}

		public IMimeEntity this[int index]
		{
			get { return index >= 0 && index < entities.Count ? entities[index] : null; }
		}
	}
}

using System;

namespace Search.Common
{
	/// <summary>
	/// A language the word breaker can be set to: its display name and its locale id (LCID).
	/// </summary>
	[Serializable]
	public struct Language
	{
		private string languageName;
		private int locale;

		public string LanguageName
		{
			get { return languageName; }
			set { languageName = value; }
		}

		public int Locale
		{
			get { return locale; }
			set { locale = value; }
		}
	}
}

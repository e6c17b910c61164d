using System;
using System.Runtime.Serialization;
using LANDETRO.Common;

namespace Search.Common
{
	/// <summary>
	/// An error of the search service. The event id is the SearchError value, so callers can tell
	/// errors apart through GetMessageEventLogID().
	/// </summary>
	[Serializable]
	public class SearchException : LocalizedException
	{
		/// <summary>
		/// Localisation IDs take the form ERROR.SEARCH.&lt;name&gt;, for example
		/// ERROR.SEARCH.QueryTooGeneric.
		/// </summary>
		private const string LocalizedPrefix = "ERROR.SEARCH";

		private SearchError error;

		public SearchError ErrorNumber
		{
			get { return error; }
		}

		public SearchException(SearchError error)
			: base(error.ToString())
		{
			this.strLocalizedID = LocalizedPrefix + "." + error.ToString();
			this.iEventID = (int)error;
			this.error = error;
		}

		public SearchException(SearchError error, Exception inner)
			: base(error.ToString(), inner)
		{
			this.strLocalizedID = LocalizedPrefix + "." + error.ToString();
			this.iEventID = (int)error;
			this.error = error;
		}

		/// <summary>
		/// A free-text error: ErrorNumber stays Unknown and the event id 0.
		/// </summary>
		public SearchException(string message)
			: base(message)
		{
			this.strLocalizedID = LocalizedPrefix + "." + SearchError.Unknown.ToString();
			this.iEventID = 0;
		}

		protected SearchException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.error = (SearchError)this.iEventID;
		}
	}
}

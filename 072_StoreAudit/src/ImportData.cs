/*
 * Records a database name, a message count and a date. It has the same three fields as ArchiveData
 * but is a separate type, so the two cannot be passed for each other.
 */
using System;

namespace Store.Audit
{
	/// <summary>
	/// Summary description for ImportData.
	/// </summary>
	[Serializable()]
	public class ImportData
	{
		private string dbName;
		/// <summary>
		/// No range check on the count.
		/// </summary>
		private int totalMessages;
		/// <summary>
		/// Holds DateTime.MinValue until set when the parameterless constructor is used.
		/// </summary>
		private DateTime date;


		//---------------------------------------------------------------
		public ImportData()
		{
			
		}
		
		//---------------------------------------------------------------
		public ImportData(string dbName, int totalMessages, DateTime date)
		{
			this.dbName			= dbName;
			this.totalMessages	= totalMessages;
			this.date			= date;
		}

		//---------------------------------------------------------------
		public string DbName
		{
			get{ return dbName; }
			set{ dbName = value; }
		}

		//---------------------------------------------------------------
		public int TotalMessages
		{
			get{ return totalMessages; }
			set{ totalMessages = value; }
		}

		//---------------------------------------------------------------
		public DateTime Date
		{
			get{ return date; }
			set{ date = value; }
		}
	}
}

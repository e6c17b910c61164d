/*
 * Serializable record of a database name, a message count and a date, filled either through the
 * parameterless constructor and the properties or all at once through the three-argument
 * constructor.
 */
using System;

namespace Store.Audit
{
	/// <summary>
	/// Summary description for ArchiveData.
	/// </summary>
	[Serializable()]
	public class ArchiveData
	{
		private string dbName;
		/// <summary>
		/// Plain int with no range check; a zero or negative count is stored as given.
		/// </summary>
		private int totalMessages;
		private DateTime date;


		//---------------------------------------------------------------
		public ArchiveData()
		{
			
		}
		
		//---------------------------------------------------------------
		public ArchiveData(string dbName, int totalMessages, DateTime date)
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

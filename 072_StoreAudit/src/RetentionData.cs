/*
 * Serializable record of a database name, a rule name, a message count and a date, set through the
 * constructor or the get/set properties with no checks.
 */
using System;

namespace Store.Audit
{
	/// <summary>
	/// Summary description for RetentionData.
	/// </summary>
	[Serializable()]
	public class RetentionData
	{
		private string dbName;
		/// <summary>
		/// The constructor takes dbName before ruleName; both are strings, so swapped arguments
		/// compile and go unnoticed.
		/// </summary>
		private string ruleName;
		/// <summary>
		/// Plain int; a zero, negative or unset count is stored as given.
		/// </summary>
		private int totalMessages;
		private DateTime date;


		//---------------------------------------------------------------
		public RetentionData()
		{
			
		}
		
		//---------------------------------------------------------------
		public RetentionData(string dbName, string ruleName, int totalMessages, DateTime date)
		{
			this.dbName			= dbName;
			this.ruleName		= ruleName;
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
		public string RuleName
		{
			get{ return ruleName; }
			set{ ruleName = value; }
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

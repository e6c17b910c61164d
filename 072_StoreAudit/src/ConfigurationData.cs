/*
 * Serializable record of a numeric config id, a user name, a section name and a date, with plain
 * get/set properties and no validation.
 */
using System;

namespace Store.Audit
{
	/// <summary>
	/// Summary description for ConfigurationData.
	/// </summary>
	[Serializable()]
	public class ConfigurationData
	{
		/// <summary>
		/// A 64-bit id; it stays 0 until assigned when the parameterless constructor is used.
		/// </summary>
		private long configId;
		private string userName;
		private string section;
		/// <summary>
		/// Defaults to DateTime.MinValue if never set, so an unset date can be told apart from a
		/// real one only by that value.
		/// </summary>
		private DateTime date;

		//---------------------------------------------------------------
		public ConfigurationData()
		{
			
		}
		
		//---------------------------------------------------------------
		public ConfigurationData(long configId, string userName,
			string section, DateTime date)
		{
			this.configId		= configId;
			this.userName		= userName;
			this.section		= section;
			this.date			= date;
		}

		//---------------------------------------------------------------
		public long ConfigId
		{
			get{ return configId;}
			set{ configId = value; }
		}

		//---------------------------------------------------------------
		public string UserName
		{
			get{ return userName; }
			set{ userName = value; }
		}

		//---------------------------------------------------------------
		public string Section
		{
			get{ return section; }
			set{ section = value; }
		}

		//---------------------------------------------------------------
		public DateTime Date
		{
			get{ return date; }
			set{ date = value; }
		}
	}
}

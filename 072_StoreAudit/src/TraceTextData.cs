/*
 * Serializable pair of a database name and a block of trace text, both plain strings stored as
 * given, including null or empty.
 */
using System;

namespace Store.Audit
{
	/// <summary>
	/// Summary description for TraceTextData.
	/// </summary>
	[Serializable()]
	public class TraceTextData
	{
		private string dbName;
		/// <summary>
		/// No length limit is applied, so very large text is held and serialized whole.
		/// </summary>
		private string textData;


		//---------------------------------------------------------------
		public TraceTextData()
		{
			
		}
		
		//---------------------------------------------------------------
		public TraceTextData(string dbName, string textData)
		{
			this.dbName			= dbName;
			this.textData		= textData;
		}

		//---------------------------------------------------------------
		public string DbName
		{
			get{ return dbName; }
			set{ dbName = value; }
		}

		//---------------------------------------------------------------
		public string TextData
		{
			get{ return textData; }
			set{ textData = value; }
		}
	}
}

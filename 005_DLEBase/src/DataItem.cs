namespace DLE.Base
{
	using System;

	/// <summary>
	/// DataItems are the core class that is used as a wrapper for the chunk
	/// of data that is being sent to the DLE. 
	/// </summary>
	[Serializable]
	public class DataItem
	{
		#region Fields

		private string		_AppID;
		private string		_Type;
		private DateTime	_TimeStamp;
		private string		_extraInfo;

		#endregion

		#region Constructors

		/// <summary>
		/// Provides an initialized instance of DataItem
		/// </summary>
		public DataItem(string AppID, string type)
		{
			_AppID = AppID;
			// The timestamp is taken once at construction in local time, not UTC; ExtraInfo stays
			// null until set.
			_TimeStamp = DateTime.Now;
			_Type = type;
		}

		#endregion 
 
		#region Properties

		public string ApplicationID
		{
			get { return _AppID; }
			set { _AppID = value; }
		}

		public string Type
		{
			get { return _Type; }
			set { _Type = value; }
		}

		public DateTime TimeStamp
		{
			get { return _TimeStamp; }
			set { _TimeStamp = value; }
		}

		public string ExtraInfo
		{
			get { return _extraInfo; }
			set { _extraInfo = value; }
		}

		#endregion
	}
}

// Stand-in for ADODB.RecordClass over Exchange OLE DB (see ExchangeStore.cs): the record of the
// recordset's current message; its default stream (Fields[-1]) is the .eml file's content.
using System;
using System.IO;

namespace ADODB
{
	public class RecordClass
	{
		private Fields fields;

		public ObjectStateEnum State
		{
			get { return fields != null ? ObjectStateEnum.adStateOpen : ObjectStateEnum.adStateClosed; }
		}

		public Fields Fields
		{
			get
			{
				if (fields == null)
					ExchangeStore.Closed("record");
				return fields;
			}
		}

		public void Open(object Source, object ActiveConnection, ConnectModeEnum Mode, RecordCreateOptionsEnum CreateOptions,
			RecordOpenOptionsEnum Options, string UserName, string Password)
		{
			RecordsetClass recordset = Source as RecordsetClass;
			if (recordset == null)
				throw new ArgumentException("The stand-in opens records from a recordset row only", "Source");
			fields = new Fields(recordset.CurrentFile);
		}

		public void Close()
		{
			if (fields == null)
				ExchangeStore.Closed("record");
			fields = null;
		}
	}

	/// <summary>
	/// The record's fields: only the default stream (index -1, adDefaultStream) is kept.
	/// </summary>
	public class Fields
	{
		private readonly string file;

		internal Fields(string file)
		{
			this.file = file;
		}

		public Field this[object Index]
		{
			get
			{
				if (!(Index is int) || (int)Index != -1)
					throw new ArgumentException("Only the default stream field (-1) is kept", "Index");
				return new Field(file);
			}
		}
	}

	public class Field
	{
		private readonly string file;

		internal Field(string file)
		{
			this.file = file;
		}

		/// <summary>
		/// A new stream, open on the message's content.
		/// </summary>
		public object Value
		{
			get { return new Stream(File.ReadAllBytes(file)); }
		}
	}
}

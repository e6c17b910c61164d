using System;
using System.Data;
using System.Runtime.Serialization;

namespace Store.Dal.Elements.Email
{
	/// <summary>
	/// Typed DataSet holding the messages of one conversation (thread), as filled by the
	/// BrowseMessages procedures of the store gateways. The table MessageDataTable carries one row
	/// per message; the relation MessageDataTable_MessageDataTable joins a reply (ParentID) to the
	/// message it answers (ID), so a conversation can be walked as a tree.
	/// </summary>
	[Serializable]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlRoot("MessageDataSet")]
	public partial class MessageDataSet : DataSet
	{
		/// <summary>
		/// Name of the self relation from a message (ID) to its replies (ParentID).
		/// </summary>
		public const string RELATION_NAME = "MessageDataTable_MessageDataTable";

		private MessageDataTableDataTable tableMessageDataTable;
		private DataRelation relationMessageDataTable;

		/// <summary>
		/// Creates an empty data set with its table and relation.
		/// </summary>
		public MessageDataSet()
		{
			this.BeginInit();
			this.InitClass();
			this.EndInit();
		}

		/// <summary>
		/// Serialization constructor (remoting). The schema is rebuilt from this class, then the
		/// serialized rows are read into it.
		/// </summary>
		protected MessageDataSet(SerializationInfo info, StreamingContext context)
			: base(info, context, false)
		{
			this.BeginInit();
			this.InitClass();
			this.EndInit();
			this.GetSerializationData(info, context);
		}

		/// <summary>
		/// The message table.
		/// </summary>
		public MessageDataTableDataTable MessageDataTable
		{
			get { return this.tableMessageDataTable; }
		}

		/// <summary>
		/// A clone keeps the typed table and relation.
		/// </summary>
		public override DataSet Clone()
		{
			MessageDataSet cln = (MessageDataSet)base.Clone();
			cln.InitVars();
			return cln;
		}

		private void InitClass()
		{
			this.DataSetName = "MessageDataSet";
			this.Namespace = "http://tempuri.org/MessageDataSet.xsd";
			this.tableMessageDataTable = new MessageDataTableDataTable();
			base.Tables.Add(this.tableMessageDataTable);
			// No constraint goes with the relation: a reply whose parent is not part of the result
			// stays in the table as a root of the tree.
			this.relationMessageDataTable = new DataRelation(RELATION_NAME,
				new DataColumn[] { this.tableMessageDataTable.IDColumn },
				new DataColumn[] { this.tableMessageDataTable.ParentIDColumn }, false);
			this.Relations.Add(this.relationMessageDataTable);
		}

		private void InitVars()
		{
			this.tableMessageDataTable = (MessageDataTableDataTable)base.Tables["MessageDataTable"];
			if (this.tableMessageDataTable != null)
			{
				this.tableMessageDataTable.InitVars();
			}
			this.relationMessageDataTable = this.Relations[RELATION_NAME];
		}

		/// <summary>
		/// The message table: ID (key), ParentID, ThreadID, ThreadIndex, DT, From, FromName,
		/// Recipients, Subject, Size, AttachCount, Flag.
		/// </summary>
		[Serializable]
		public partial class MessageDataTableDataTable : TypedTableBase<MessageDataTableRow>
		{
			private DataColumn columnID;
			private DataColumn columnParentID;
			private DataColumn columnThreadID;
			private DataColumn columnThreadIndex;
			private DataColumn columnDT;
			private DataColumn columnFrom;
			private DataColumn columnFromName;
			private DataColumn columnRecipients;
			private DataColumn columnSubject;
			private DataColumn columnSize;
			private DataColumn columnAttachCount;
			private DataColumn columnFlag;

			public MessageDataTableDataTable()
			{
				this.TableName = "MessageDataTable";
				this.BeginInit();
				this.InitClass();
				this.EndInit();
			}

			protected MessageDataTableDataTable(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				this.InitVars();
			}

			public DataColumn IDColumn { get { return this.columnID; } }
			public DataColumn ParentIDColumn { get { return this.columnParentID; } }
			public DataColumn ThreadIDColumn { get { return this.columnThreadID; } }
			public DataColumn ThreadIndexColumn { get { return this.columnThreadIndex; } }
			public DataColumn DTColumn { get { return this.columnDT; } }
			public DataColumn FromColumn { get { return this.columnFrom; } }
			public DataColumn FromNameColumn { get { return this.columnFromName; } }
			public DataColumn RecipientsColumn { get { return this.columnRecipients; } }
			public DataColumn SubjectColumn { get { return this.columnSubject; } }
			public DataColumn SizeColumn { get { return this.columnSize; } }
			public DataColumn AttachCountColumn { get { return this.columnAttachCount; } }
			public DataColumn FlagColumn { get { return this.columnFlag; } }

			/// <summary>
			/// Number of rows.
			/// </summary>
			public int Count
			{
				get { return this.Rows.Count; }
			}

			public MessageDataTableRow this[int index]
			{
				get { return (MessageDataTableRow)this.Rows[index]; }
			}

			public override DataTable Clone()
			{
				MessageDataTableDataTable cln = (MessageDataTableDataTable)base.Clone();
				cln.InitVars();
				return cln;
			}

			protected override DataTable CreateInstance()
			{
				return new MessageDataTableDataTable();
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new MessageDataTableRow(builder);
			}

			protected override Type GetRowType()
			{
				return typeof(MessageDataTableRow);
			}

			internal void InitVars()
			{
				this.columnID = this.Columns["ID"];
				this.columnParentID = this.Columns["ParentID"];
				this.columnThreadID = this.Columns["ThreadID"];
				this.columnThreadIndex = this.Columns["ThreadIndex"];
				this.columnDT = this.Columns["DT"];
				this.columnFrom = this.Columns["From"];
				this.columnFromName = this.Columns["FromName"];
				this.columnRecipients = this.Columns["Recipients"];
				this.columnSubject = this.Columns["Subject"];
				this.columnSize = this.Columns["Size"];
				this.columnAttachCount = this.Columns["AttachCount"];
				this.columnFlag = this.Columns["Flag"];
			}

			private void InitClass()
			{
				this.columnID = new DataColumn("ID", typeof(int), null, MappingType.Element);
				this.Columns.Add(this.columnID);
				this.columnParentID = new DataColumn("ParentID", typeof(int), null, MappingType.Element);
				this.Columns.Add(this.columnParentID);
				this.columnThreadID = new DataColumn("ThreadID", typeof(int), null, MappingType.Element);
				this.Columns.Add(this.columnThreadID);
				this.columnThreadIndex = new DataColumn("ThreadIndex", typeof(string), null, MappingType.Element);
				this.Columns.Add(this.columnThreadIndex);
				this.columnDT = new DataColumn("DT", typeof(DateTime), null, MappingType.Element);
				this.Columns.Add(this.columnDT);
				this.columnFrom = new DataColumn("From", typeof(string), null, MappingType.Element);
				this.Columns.Add(this.columnFrom);
				this.columnFromName = new DataColumn("FromName", typeof(string), null, MappingType.Element);
				this.Columns.Add(this.columnFromName);
				this.columnRecipients = new DataColumn("Recipients", typeof(string), null, MappingType.Element);
				this.Columns.Add(this.columnRecipients);
				this.columnSubject = new DataColumn("Subject", typeof(string), null, MappingType.Element);
				this.Columns.Add(this.columnSubject);
				this.columnSize = new DataColumn("Size", typeof(int), null, MappingType.Element);
				this.Columns.Add(this.columnSize);
				this.columnAttachCount = new DataColumn("AttachCount", typeof(int), null, MappingType.Element);
				this.Columns.Add(this.columnAttachCount);
				this.columnFlag = new DataColumn("Flag", typeof(string), null, MappingType.Element);
				this.Columns.Add(this.columnFlag);

				this.Constraints.Add(new UniqueConstraint("Constraint1", new DataColumn[] { this.columnID }, true));
				this.columnID.AllowDBNull = false;
				this.columnID.Unique = true;
			}
		}

		/// <summary>
		/// One message of the conversation.
		/// </summary>
		public partial class MessageDataTableRow : DataRow
		{
			private MessageDataTableDataTable tableMessageDataTable;

			internal MessageDataTableRow(DataRowBuilder rb) : base(rb)
			{
				this.tableMessageDataTable = (MessageDataTableDataTable)this.Table;
			}

			public int ID
			{
				get { return (int)this[this.tableMessageDataTable.IDColumn]; }
				set { this[this.tableMessageDataTable.IDColumn] = value; }
			}

			public int ParentID
			{
				get { return (int)GetValue(this.tableMessageDataTable.ParentIDColumn); }
				set { this[this.tableMessageDataTable.ParentIDColumn] = value; }
			}

			public int ThreadID
			{
				get { return (int)GetValue(this.tableMessageDataTable.ThreadIDColumn); }
				set { this[this.tableMessageDataTable.ThreadIDColumn] = value; }
			}

			public string ThreadIndex
			{
				get { return (string)GetValue(this.tableMessageDataTable.ThreadIndexColumn); }
				set { this[this.tableMessageDataTable.ThreadIndexColumn] = value; }
			}

			public DateTime DT
			{
				get { return (DateTime)GetValue(this.tableMessageDataTable.DTColumn); }
				set { this[this.tableMessageDataTable.DTColumn] = value; }
			}

			public string From
			{
				get { return (string)GetValue(this.tableMessageDataTable.FromColumn); }
				set { this[this.tableMessageDataTable.FromColumn] = value; }
			}

			public string FromName
			{
				get { return (string)GetValue(this.tableMessageDataTable.FromNameColumn); }
				set { this[this.tableMessageDataTable.FromNameColumn] = value; }
			}

			public string Recipients
			{
				get { return (string)GetValue(this.tableMessageDataTable.RecipientsColumn); }
				set { this[this.tableMessageDataTable.RecipientsColumn] = value; }
			}

			public string Subject
			{
				get { return (string)GetValue(this.tableMessageDataTable.SubjectColumn); }
				set { this[this.tableMessageDataTable.SubjectColumn] = value; }
			}

			public int Size
			{
				get { return (int)GetValue(this.tableMessageDataTable.SizeColumn); }
				set { this[this.tableMessageDataTable.SizeColumn] = value; }
			}

			public int AttachCount
			{
				get { return (int)GetValue(this.tableMessageDataTable.AttachCountColumn); }
				set { this[this.tableMessageDataTable.AttachCountColumn] = value; }
			}

			public string Flag
			{
				get { return (string)GetValue(this.tableMessageDataTable.FlagColumn); }
				set { this[this.tableMessageDataTable.FlagColumn] = value; }
			}

			public bool IsParentIDNull() { return this.IsNull(this.tableMessageDataTable.ParentIDColumn); }
			public bool IsThreadIDNull() { return this.IsNull(this.tableMessageDataTable.ThreadIDColumn); }
			public bool IsThreadIndexNull() { return this.IsNull(this.tableMessageDataTable.ThreadIndexColumn); }
			public bool IsDTNull() { return this.IsNull(this.tableMessageDataTable.DTColumn); }
			public bool IsFromNull() { return this.IsNull(this.tableMessageDataTable.FromColumn); }
			public bool IsFromNameNull() { return this.IsNull(this.tableMessageDataTable.FromNameColumn); }
			public bool IsRecipientsNull() { return this.IsNull(this.tableMessageDataTable.RecipientsColumn); }
			public bool IsSubjectNull() { return this.IsNull(this.tableMessageDataTable.SubjectColumn); }
			public bool IsSizeNull() { return this.IsNull(this.tableMessageDataTable.SizeColumn); }
			public bool IsAttachCountNull() { return this.IsNull(this.tableMessageDataTable.AttachCountColumn); }
			public bool IsFlagNull() { return this.IsNull(this.tableMessageDataTable.FlagColumn); }

			/// <summary>
			/// Reads a nullable column; a DBNull read through a typed accessor is an error, as in
			/// generated typed data sets, and names the column.
			/// </summary>
			private object GetValue(DataColumn column)
			{
				object value = this[column];
				if (value == DBNull.Value)
				{
					throw new StrongTypingException(String.Format("The value for column '{0}' in table 'MessageDataTable' is DBNull.", column.ColumnName), null);
				}
				return value;
			}
		}
	}
}

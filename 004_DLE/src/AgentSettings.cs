using System;
using System.Data;

namespace DLE
{
	/// <summary>
	/// Typed DataSet of AgentSettings.xml: one DalResolver row per application id, naming the
	/// assembly (Path) and class (Object) of the IDalResolver that gets that application's upload
	/// transactions.
	/// </summary>
	[Serializable]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlRoot("AgentSettings")]
	public class AgentSettings : DataSet
	{
		private DalResolverDataTable tableDalResolver;

		public AgentSettings()
		{
			this.BeginInit();
			this.DataSetName = "AgentSettings";
			this.tableDalResolver = new DalResolverDataTable();
			this.Tables.Add(this.tableDalResolver);
			this.EndInit();
		}

		public DalResolverDataTable DalResolver
		{
			get { return this.tableDalResolver; }
		}

		/// <summary>
		/// The resolvers: AppID, Path (assembly file, relative to the working folder unless rooted)
		/// and Object (full class name), all required.
		/// </summary>
		[Serializable]
		public class DalResolverDataTable : TypedTableBase<DalResolverRow>
		{
			private DataColumn columnAppID;
			private DataColumn columnPath;
			private DataColumn columnObject;

			public DalResolverDataTable()
			{
				this.TableName = "DalResolver";
				this.columnAppID = new DataColumn("AppID", typeof(string), null, MappingType.Element);
				this.columnPath = new DataColumn("Path", typeof(string), null, MappingType.Element);
				this.columnObject = new DataColumn("Object", typeof(string), null, MappingType.Element);
				this.columnAppID.AllowDBNull = false;
				this.columnPath.AllowDBNull = false;
				this.columnObject.AllowDBNull = false;
				this.Columns.Add(this.columnAppID);
				this.Columns.Add(this.columnPath);
				this.Columns.Add(this.columnObject);
			}

			protected DalResolverDataTable(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{
				this.columnAppID = this.Columns["AppID"];
				this.columnPath = this.Columns["Path"];
				this.columnObject = this.Columns["Object"];
			}

			public DataColumn AppIDColumn { get { return this.columnAppID; } }
			public DataColumn PathColumn { get { return this.columnPath; } }
			public DataColumn ObjectColumn { get { return this.columnObject; } }

			public DalResolverRow this[int index]
			{
				get { return (DalResolverRow)this.Rows[index]; }
			}

			public DalResolverRow AddDalResolverRow(string appID, string path, string objectName)
			{
				DalResolverRow row = (DalResolverRow)this.NewRow();
				row.AppID = appID;
				row.Path = path;
				row.Object = objectName;
				this.Rows.Add(row);
				return row;
			}

			protected override DataTable CreateInstance()
			{
				return new DalResolverDataTable();
			}

			protected override Type GetRowType()
			{
				return typeof(DalResolverRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new DalResolverRow(builder);
			}
		}

		public class DalResolverRow : DataRow
		{
			private readonly DalResolverDataTable tableDalResolver;

			internal DalResolverRow(DataRowBuilder rb) : base(rb)
			{
				this.tableDalResolver = (DalResolverDataTable)this.Table;
			}

			public string AppID
			{
				get { return (string)this[this.tableDalResolver.AppIDColumn]; }
				set { this[this.tableDalResolver.AppIDColumn] = value; }
			}

			public string Path
			{
				get { return (string)this[this.tableDalResolver.PathColumn]; }
				set { this[this.tableDalResolver.PathColumn] = value; }
			}

			public string Object
			{
				get { return (string)this[this.tableDalResolver.ObjectColumn]; }
				set { this[this.tableDalResolver.ObjectColumn] = value; }
			}
		}
	}
}

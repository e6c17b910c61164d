using System;
using System.Data;

namespace BradaTro.DS
{
	/// <summary>
	/// Typed DataSet of PFSettings.xml: one ProviderBuilder row per location type, naming the
	/// builder's assembly (Path, relative to ProductPath or the current folder) and its
	/// IProviderBuilder class (BuilderObject).
	/// </summary>
	[Serializable]
	public class PFSettings : DataSet
	{
		public PFSettings()
		{
			DataSetName = "PFSettings";
			Tables.Add(new ProviderBuilderDataTable());
		}

		public ProviderBuilderDataTable ProviderBuilder
		{
			get { return (ProviderBuilderDataTable)Tables["ProviderBuilder"]; }
		}

		public class ProviderBuilderDataTable : TypedTableBase<ProviderBuilderRow>
		{
			public ProviderBuilderDataTable()
			{
				TableName = "ProviderBuilder";
				Columns.Add("Type", typeof(string));
				Columns.Add("Path", typeof(string));
				Columns.Add("BuilderObject", typeof(string));
			}

			public ProviderBuilderRow this[int index]
			{
				get { return (ProviderBuilderRow)Rows[index]; }
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new ProviderBuilderRow(builder);
			}

			protected override Type GetRowType()
			{
				return typeof(ProviderBuilderRow);
			}
		}

		public class ProviderBuilderRow : DataRow
		{
			internal ProviderBuilderRow(DataRowBuilder builder) : base(builder)
			{
			}

			/// <summary>
			/// The location type the builder serves, as the configuration names it (LocationType).
			/// </summary>
			public string Type
			{
				get { return (string)this["Type"]; }
				set { this["Type"] = value; }
			}

			/// <summary>
			/// The builder's assembly file.
			/// </summary>
			public string Path
			{
				get { return (string)this["Path"]; }
				set { this["Path"] = value; }
			}

			/// <summary>
			/// Full name of the builder class.
			/// </summary>
			public string BuilderObject
			{
				get { return (string)this["BuilderObject"]; }
				set { this["BuilderObject"] = value; }
			}
		}
	}
}

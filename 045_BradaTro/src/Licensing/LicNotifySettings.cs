using System;
using System.Data;

namespace BradaTro.Licensing
{
	/// <summary>
	/// Typed DataSet of LNSettings.xml: one Settings row with the interval between two licence
	/// checks (minutes) and the product's application level (6 for MAR6), which names the
	/// product's registry keys and templates.
	/// </summary>
	[Serializable]
	public class LicNotifySettings : DataSet
	{
		public LicNotifySettings()
		{
			DataSetName = "LicNotifySettings";
			Tables.Add(new SettingsDataTable());
		}

		public SettingsDataTable Settings
		{
			get { return (SettingsDataTable)Tables["Settings"]; }
		}

		public class SettingsDataTable : TypedTableBase<SettingsRow>
		{
			public SettingsDataTable()
			{
				TableName = "Settings";
				// Attributes of the Settings element, as in the other schedulers' settings files.
				Columns.Add("Interval", typeof(double)).ColumnMapping = MappingType.Attribute;
				Columns.Add("AppLevel", typeof(int)).ColumnMapping = MappingType.Attribute;
			}

			public SettingsRow this[int index]
			{
				get { return (SettingsRow)Rows[index]; }
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new SettingsRow(builder);
			}

			protected override Type GetRowType()
			{
				return typeof(SettingsRow);
			}
		}

		public class SettingsRow : DataRow
		{
			internal SettingsRow(DataRowBuilder builder) : base(builder)
			{
			}

			/// <summary>
			/// Minutes between two licence checks.
			/// </summary>
			public double Interval
			{
				get { return (double)this["Interval"]; }
				set { this["Interval"] = value; }
			}

			/// <summary>
			/// Application level of the product: the n of MAR&lt;n&gt;.
			/// </summary>
			public int AppLevel
			{
				get { return (int)this["AppLevel"]; }
				set { this["AppLevel"] = value; }
			}
		}
	}
}

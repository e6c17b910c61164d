using System;
using System.Data;

namespace BradaTro.Smtp
{
	/// <summary>
	/// Typed DataSet of SMTPSettings.xml: one Settings row with the poll interval (seconds), the
	/// retry interval (minutes) and the number of retries of a mail that could not be sent.
	/// </summary>
	[Serializable]
	public class SMTPSettings : DataSet
	{
		public SMTPSettings()
		{
			DataSetName = "SMTPSettings";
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
				Columns.Add("PollInterval", typeof(int));
				Columns.Add("RetryInterval", typeof(double));
				Columns.Add("RetryAttempts", typeof(int));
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
			/// Seconds between two looks at the pickup folder.
			/// </summary>
			public int PollInterval
			{
				get { return (int)this["PollInterval"]; }
				set { this["PollInterval"] = value; }
			}

			/// <summary>
			/// Minutes between two sends of a mail that failed.
			/// </summary>
			public double RetryInterval
			{
				get { return (double)this["RetryInterval"]; }
				set { this["RetryInterval"] = value; }
			}

			/// <summary>
			/// How many times a mail that failed is sent again before it is dropped.
			/// </summary>
			public int RetryAttempts
			{
				get { return (int)this["RetryAttempts"]; }
				set { this["RetryAttempts"] = value; }
			}
		}
	}
}

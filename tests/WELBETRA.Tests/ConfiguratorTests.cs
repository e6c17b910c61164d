using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BradaTro.CS;
using WELBETRA.Base;
using WELBETRA.Configuration;
using WELBETRA.Configurator;
using Tests.Shared;
using Xunit;

namespace WELBETRA.Tests
{
	public class ConfiguratorTests : IClassFixture<CoreFixture>
	{
		private readonly CoreFixture core;

		public ConfiguratorTests(CoreFixture core)
		{
			this.core = core;
		}

		private static ListViewItem Row(string name, string type)
		{
			ListViewItem item = new ListViewItem(name);
			item.SubItems.Add(type);
			return item;
		}

		[Fact]
		public void StoreListSortsByClickedColumnIgnoringCaseAndFlipsForDescending()
		{
			List<ListViewItem> rows = new List<ListViewItem> { Row("b", "Embedded"), Row("C", "FS"), Row("a", "embedded") };
			ListViewColumnSorter sorter = new ListViewColumnSorter();
			sorter.SortColumn = 0;
			sorter.Order = SortOrder.Ascending;
			rows.Sort(sorter.Compare);
			Assert.Equal(new[] { "a", "b", "C" }, rows.ConvertAll(r => r.Text).ToArray());

			sorter.Order = SortOrder.Descending;
			rows.Sort(sorter.Compare);
			Assert.Equal(new[] { "C", "b", "a" }, rows.ConvertAll(r => r.Text).ToArray());

			// Unsorted (the initial state) keeps every pair equal.
			sorter.Order = SortOrder.None;
			Assert.Equal(0, sorter.Compare(rows[0], rows[2]));
		}

		/// <summary>
		/// Puts the named stores into Core's configuration (the first one is Envelopes.Store) and returns
		/// the WELBETRA configuration of a plug-in domain reading them from Core, as the WELBETRA service
		/// hosts it for the Configurator; assigned: its Configuration.xml assigns Envelopes.Store.
		/// </summary>
		private Config Configuration(PluginDomain pd, bool assigned, params string[] names)
		{
			CSCoordinator cs = (CSCoordinator)Activator.GetObject(typeof(CSCoordinator), core.Url);
			Database[] databases = new Database[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				databases[i] = new Database();
				databases[i].Guid = (i == 0 ? Envelopes.Store : Guid.NewGuid()).ToString();
				databases[i].DatabaseName = names[i];
				databases[i].DatabaseType = DatabaseType.FireBird;
				databases[i].Visible = true;
			}
			CSDatabases store = cs.Store;
			store.Databases = databases;
			cs.Store = store;

			string data = pd.Dir("Data");
			if (assigned)
				Envelopes.WriteConfiguration(data);
			pd.Create<DomainRunner>().UseCore(core.Url);
			Config config = pd.Create<Config>();
			config.Init(data);
			return config;
		}

		/// <summary>
		/// Shows the Add dialog and lets it ask for the stores; a message box it shows meanwhile is closed
		/// and its text returned.
		/// </summary>
		private static string ShowAddDialog(DlgDatabase dialog)
		{
			string message = null;
			using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer())
			{
				closer.Interval = 100;
				closer.Tick += delegate
				{
					foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>()))
					{
						// Mono's message box form keeps its text in msgbox_text.
						FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
						if (text != null)
						{
							message = (string)text.GetValue(form);
							form.Close();
						}
					}
				};
				closer.Start();
				dialog.Show();
				BackgroundWorker worker = (BackgroundWorker)typeof(DlgDatabase).GetField("bwDatabaseList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
				// Mono's worker is busy until its completion handler has run.
				while (worker.IsBusy)
				{
					Application.DoEvents();
					Thread.Sleep(50);
				}
			}
			return message;
		}

		[Fact]
		public void AddDialogSelectsTheFirstStoreWhenNoneIsNamed()
		{
			using (PluginDomain pd = new PluginDomain(new Dictionary<string, string>()))
			{
				Config config = Configuration(pd, false, "Archive 2024", "Archive 2025");
				try
				{
					using (DlgDatabase dialog = new DlgDatabase(false, config, CultureInfo.InvariantCulture))
					{
						Assert.Null(ShowAddDialog(dialog));
						Assert.Equal("Archive 2024", dialog.Database.StoreName);
					}
				}
				finally
				{
					config.UnInit();
				}
			}
		}

		[Fact]
		public void AddDialogWithEveryStoreAssignedSaysSoAndCloses()
		{
			using (PluginDomain pd = new PluginDomain(new Dictionary<string, string>()))
			{
				Config config = Configuration(pd, true, "Archive 2024");
				try
				{
					using (DlgDatabase dialog = new DlgDatabase(false, config, CultureInfo.InvariantCulture))
					{
						Assert.Equal("No more archive stores available for this configurator client.", ShowAddDialog(dialog));
						Assert.False(dialog.Visible);
					}
				}
				finally
				{
					config.UnInit();
				}
			}
		}
	}

	/// <summary>
	/// Core's configuration service (/CS) in its own process, from a Core-like folder in a temporary
	/// directory.
	/// </summary>
	public class CoreFixture : IDisposable
	{
		private const int Port = 8121;
		private readonly string baseDir = Path.Combine(Path.GetTempPath(), "wbt-core-" + Guid.NewGuid().ToString("N"));
		private readonly Process host;

		public string Url
		{
			get { return "tcp://127.0.0.1:" + Port + "/CS"; }
		}

		public CoreFixture()
		{
			CoreRemotingHost.LayOut(baseDir, Port, "", "",
				CoreRemotingHost.Component("BradaTro.ConfigurationServices", "BradaTro.CS.CSCoordinator", "CS"));
			host = CoreRemotingHost.Start(baseDir, Port);
		}

		public void Dispose()
		{
			CoreRemotingHost.Stop(host);
			Directory.Delete(baseDir, true);
		}
	}
}

using System;
using System.IO;
using WELBETRA.Base;
using WELBETRA.Configuration;
using Xunit;

namespace WELBETRA.Tests
{
	public class ConfigTests
	{
		private static DatabaseInfo Store(string name, int year)
		{
			DatabaseInfo di = new DatabaseInfo(Guid.NewGuid(), "Embedded", name, "Database: x.fdb", "", null);
			di.FromDate = new DateTime(year, 1, 1);
			di.ToDate = new DateTime(year, 12, 31);
			return di;
		}

		[Fact]
		public void EditCycleSavesAddedStoreAndRevertDropsUnsavedRemoval()
		{
			using (PluginDomain tmp = new PluginDomain(new System.Collections.Generic.Dictionary<string, string>()))
			{
				string data = tmp.Dir("Data");
				Config config = new Config();
				config.Init(data);
				try
				{
					// A missing settings file is created empty at once.
					Assert.True(File.Exists(Path.Combine(data, "Configuration.xml")));
					Assert.Empty(config.DatabaseList);

					DatabaseInfo store = Store("Archive 2024", 2024);
					config.Add(store);
					Assert.True(config.Updated);
					Assert.Single(config.CacheDatabaseList);
					Assert.Empty(config.DatabaseList);

					bool changed = false;
					config.SettingsChangedEventHandler += delegate { changed = true; };
					config.Save();
					Assert.True(changed);
					Assert.False(config.Updated);
					Assert.Equal(store.StoreGuid, config.DatabaseList[0].StoreGuid);
					Assert.Contains(store.StoreGuid.ToString(), File.ReadAllText(Path.Combine(data, "Configuration.xml")));

					config.Remove(store.StoreGuid);
					Assert.Empty(config.CacheDatabaseList);
					DatabaseInfo[] reverted = config.Revert();
					Assert.Single(reverted);
					Assert.Equal(new DateTime(2024, 12, 31), reverted[0].ToDate);
				}
				finally
				{
					config.UnInit();
				}
			}
		}

		[Fact]
		public void MalformedSettingsFileStopsInit()
		{
			using (PluginDomain tmp = new PluginDomain(new System.Collections.Generic.Dictionary<string, string>()))
			{
				string data = tmp.Dir("Data");
				File.WriteAllText(Path.Combine(data, "Configuration.xml"), "<Databases><Configuration>");
				Config config = new Config();
				// The serializer reports a malformed document as InvalidOperationException (wrapping
				// the XmlException), so Read's XmlException branch is passed by and Init fails with it.
				Assert.Throws<InvalidOperationException>(() => config.Init(data));
			}
		}

		[Fact]
		public void ClearSettingsEmptiesOnlyTheWorkingCopyUntilSaved()
		{
			using (PluginDomain tmp = new PluginDomain(new System.Collections.Generic.Dictionary<string, string>()))
			{
				string data = tmp.Dir("Data");
				Envelopes.WriteConfiguration(data);
				Config config = new Config();
				config.Init(data);
				try
				{
					config.ClearSettings();
					Assert.Empty(config.CacheDatabaseList);
					Assert.Single(config.DatabaseList);
					config.Save();
					Assert.Empty(config.DatabaseList);
				}
				finally
				{
					config.UnInit();
				}
			}
		}
	}
}

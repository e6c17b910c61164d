using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using MarProvider;
using Xunit;

namespace WebLibraries.Tests
{
	public class ProfileProviderTests
	{
		private static SettingsContext Context(string user)
		{
			SettingsContext context = new SettingsContext();
			context["UserName"] = user;
			return context;
		}

		private static SettingsPropertyCollection Properties()
		{
			SettingsPropertyCollection props = new SettingsPropertyCollection();
			props.Add(new SettingsProperty("xmlString") { PropertyType = typeof(string), SerializeAs = SettingsSerializeAs.ProviderSpecific });
			props.Add(new SettingsProperty("Language") { PropertyType = typeof(string), SerializeAs = SettingsSerializeAs.ProviderSpecific });
			props.Add(new SettingsProperty("ResultsPP") { PropertyType = typeof(int), SerializeAs = SettingsSerializeAs.ProviderSpecific });
			return props;
		}

		private static BradaTroProfileProvider Provider(string dir)
		{
			BradaTroProfileProvider provider = new BradaTroProfileProvider();
			provider.Initialize("BradaTroProfileProvider", new NameValueCollection { { "profileStorePath", dir } });
			return provider;
		}

		[Fact]
		public void SavedProfile_IsReadBackPerUser()
		{
			string dir = Path.Combine(Path.GetTempPath(), "profiles-" + Guid.NewGuid().ToString("N"));
			try
			{
				SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
				foreach (SettingsProperty p in Properties())
					values.Add(new SettingsPropertyValue(p));
				values["xmlString"].PropertyValue = "<FEConfiguration><Nodes><Node Name='Configuration'/></Nodes></FEConfiguration>";
				values["Language"].PropertyValue = "de-DE";
				values["ResultsPP"].PropertyValue = 50;
				Provider(dir).SetPropertyValues(Context(@"DOMAIN\Alice"), values);

				SettingsPropertyValueCollection read = Provider(dir).GetPropertyValues(Context(@"domain\alice"), Properties());
				Assert.Equal("de-DE", read["Language"].PropertyValue);
				Assert.Equal(50, read["ResultsPP"].PropertyValue);
				Assert.Contains("Configuration", (string)read["xmlString"].PropertyValue);

				// The stored bag is the first commit's ProfileBag: its tree grants the administrator view.
				Assert.Single(Directory.GetFiles(dir, "*.xml"));
				using (FileStream fs = File.OpenRead(Directory.GetFiles(dir, "*.xml")[0]))
				{
					ProfileBag bag = (ProfileBag)new System.Xml.Serialization.XmlSerializer(typeof(ProfileBag)).Deserialize(fs);
					Assert.True(bag.IsAdministrator);
				}
			}
			finally
			{
				if (Directory.Exists(dir))
					Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void ProfileBag_WithoutConfigurationNode_IsNotAdministrator()
		{
			Assert.False(new ProfileBag("<FEConfiguration><Nodes><Node Name='Search'/></Nodes></FEConfiguration>", new System.Xml.XmlDocument()).IsAdministrator);
			Assert.False(new ProfileBag("not xml", new System.Xml.XmlDocument()).IsAdministrator);
		}
	}
}

using System;
using System.IO;
using System.Threading;
using System.Xml;
using BradaTro.CS;
using Xunit;

namespace Configuration.Tests
{
	[Collection("CS")]
	public class CoordinatorTests
	{
		private readonly ConfigurationFixture cs;

		public CoordinatorTests(ConfigurationFixture cs)
		{
			this.cs = cs;
		}

		[Fact]
		public void InitLoadsEverySectionOfTheShippedSettings()
		{
			CSCoordinator c = cs.Coordinator;

			Assert.True(c.Archiving.ArchiveIncoming);
			Assert.Equal(ExcludeMode.None, c.Archiving.Exclude.Mode);
			Assert.Equal(EncryptionKeyType.Default, c.Security.KeyType);
			Assert.Equal(cs.Key, c.Security.SecurityKey);
			Assert.Empty(c.DataSources.Locations);
			Assert.NotNull(c.Licensing);
			Assert.Equal(25, c.Other.SmtpPort);
			Assert.Empty(c.Store.Databases);
			Assert.Equal(MessageType.Eml, c.Retention.Policies[0].MessageType);
			Assert.Equal(SchedulerConf.SchedulerMethod.Immediate, c.Search.SchedulerConfiguration.Method);
			Assert.Equal("false", c.PoolConnections.Enabled);
			Assert.Empty(c.Category.Rules);
			Assert.True(c.Auditing.Enabled);
			Assert.Equal(DatabaseType.FireBird, Assert.Single(c.Auditing.Databases).DatabaseType);
			Assert.False(c.UMPolling.Enabled);
		}

		[Fact]
		public void ChangedSectionIsSavedWithEncryptedPasswordAndReadBack()
		{
			string dir = ConfigurationFixture.NewDataDir();
			CSCoordinator c = new CSCoordinator();
			c.Init(dir);
			SettingsEventArgs raised = null;
			c.SettingsChanged += (sender, e) => raised = e;
			DateTime before = c.GetTimestamp(CSType.Other);
			Thread.Sleep(20);

			CSOther other = new CSOther(c.Other);
			other.AdminEmail = "archive-admin@example.test";
			other.SmtpPassword = "s3cret-smtp";
			c.Other = other;

			string text = File.ReadAllText(Path.Combine(dir, "BradaTroSettings.xml"));
			Assert.Contains("archive-admin@example.test", text);
			Assert.DoesNotContain("s3cret-smtp", text);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(text);
			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("b", "http://www.landetro.com/bradatro");
			Convert.FromBase64String(doc.SelectSingleNode("/b:MailArchiverSettings/b:Other/b:Password", ns).InnerText);

			Assert.NotNull(raised);
			Assert.Equal(CSType.Other, raised.SectionChanged);
			Assert.True(c.GetTimestamp(CSType.Other) > before);
			Assert.Equal(c.GetTimestamp(CSType.Other), c.GetAllTimestamps()[(int)CSType.Other]);

			CSCoordinator reloaded = new CSCoordinator();
			reloaded.Init(dir);
			Assert.Equal("s3cret-smtp", reloaded.Other.SmtpPassword);
			Assert.Equal("archive-admin@example.test", reloaded.Other.AdminEmail);
		}

		[Fact]
		public void ChangedSectionMovesItsTimestampWithNoSubscriber()
		{
			CSCoordinator c = new CSCoordinator();
			c.Init(ConfigurationFixture.NewDataDir());
			DateTime before = c.GetTimestamp(CSType.Other);
			Thread.Sleep(20);

			c.Other = new CSOther(c.Other);

			Assert.True(c.GetTimestamp(CSType.Other) > before);
		}

		[Fact]
		public void RetentionAndCategoryRulesSurviveSaveAndFullCopy()
		{
			string dir = ConfigurationFixture.NewDataDir();
			CSCoordinator c = new CSCoordinator();
			c.Init(dir);

			CSRetention retention = new CSRetention(c.Retention);
			Rule rule = new Rule();
			rule.Guid = Guid.NewGuid().ToString();
			rule.Priority = 1;
			rule.Enabled = true;
			ComplexCondition senders = new ComplexCondition(OperandType.OR);
			senders.AddCondition(new SimpleCondition(PropertyType.Sender, OperatorType.LIKE, "*@spam.example"));
			senders.AddCondition(new SimpleCondition(PropertyType.Size, OperatorType.GREATER, "1000000"));
			ComplexCondition root = new ComplexCondition(OperandType.AND);
			root.AddCondition(senders);
			rule.Condition = root;
			rule.AddAction(new BradaTro.CS.Action(ActionType.Delete, "", "", 30));
			retention.Policies[0].Enabled = true;
			retention.Policies[0].Rules = new Rule[] { rule };
			retention.OnHold = true;
			c.Retention = retention;

			CategoryRule category = new CategoryRule();
			category.Guid = Guid.NewGuid().ToString();
			category.Condition = new SimpleCondition(PropertyType.Subject, OperatorType.LIKE, "invoice");
			category.AddLabel(new CategorizationLabel("Finance"));
			CSCategory categories = new CSCategory();
			categories.Rules = new CategoryRule[] { category };
			c.Category = categories;

			CSCoordinator reloaded = new CSCoordinator();
			reloaded.Init(dir);
			foreach (CSRoot copy in new CSRoot[] { c.GetFullCopy(), reloaded.GetFullCopy() })
			{
				Rule back = copy.Retention.Policies[0].Rules[0];
				Assert.True(copy.Retention.OnHold.Value);
				Assert.Equal("Complex", back.Condition.Type);
				ComplexCondition inner = (ComplexCondition)((ComplexCondition)back.Condition).Conditions[0];
				Assert.Equal(OperandType.OR, inner.Operand);
				SimpleCondition size = (SimpleCondition)inner.Conditions[1];
				Assert.Equal(PropertyType.Size, size.Property);
				Assert.Equal(OperatorType.GREATER, size.Operator);
				Assert.Equal("1000000", size.Value);
				Assert.Equal(30, back.Actions[0].RetentionPeriod);

				CategoryRule cat = copy.Category.Rules[0];
				Assert.Equal("Simple", cat.Condition.Type);
				Assert.Equal("Finance", cat.Labels[0].Value);
			}
		}

		[Fact]
		public void SecuritySectionKeepsKeyOutOfTheFile()
		{
			string dir = ConfigurationFixture.NewDataDir();
			CSCoordinator c = new CSCoordinator();
			c.Init(dir);

			CSSecurity security = new CSSecurity(c.Security);
			security.FullAccessGroup = "6f0c2b8e-1f6a-4c57-9a43-2f5f43d2a001";
			BradaTro.Ada.Elements.UserMapper map = new BradaTro.Ada.Elements.UserMapper();
			map.OriginalUser = new BradaTro.Ada.Elements.SimpleUser("0b7d1a52-9d1e-4a3c-8f55-3c1bd3a6a002", "olduser");
			map.NewUsers = new string[] { "5ad2c1e3-7b64-4f0e-9d3a-1c2b3d4e5003" };
			security.UsersMap = new BradaTro.Ada.Elements.UserMapper[] { map };
			// As it comes back from an XML copy: without the key.
			security.SecurityKey = null;
			c.Security = security;

			Assert.Equal(cs.Key, c.Security.SecurityKey);
			string text = File.ReadAllText(Path.Combine(dir, "BradaTroSettings.xml"));
			Assert.DoesNotContain(Convert.ToBase64String(cs.Key), text);

			CSCoordinator reloaded = new CSCoordinator();
			reloaded.Init(dir);
			Assert.Equal(cs.Key, reloaded.Security.SecurityKey);
			Assert.Equal("olduser", reloaded.Security.UsersMap[0].OriginalUser.UserName);
			Assert.Equal(security.FullAccessGroup, reloaded.Security.FullAccessGroup);
		}
	}
}

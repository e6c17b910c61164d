using System;
using BradaTro.CS;
using Xunit;

namespace Core.Tests
{
	[Collection("Core")]
	public class ConfigurationServiceTests
	{
		private readonly CSCoordinator cs;

		public ConfigurationServiceTests(CoreServiceFixture core)
		{
			cs = (CSCoordinator)Activator.GetObject(typeof(CSCoordinator), core.Url("CS"));
		}

		[Fact]
		public void CoreServesTheShippedSettingsAndKeepsAChange()
		{
			CSOther other = cs.Other;
			Assert.Equal("administrator@localhost", other.AdminEmail);
			DateTime before = cs.GetTimestamp(CSType.Other);

			other.AdminEmail = "archive-admin@localhost";
			cs.Other = other;

			Assert.Equal("archive-admin@localhost", cs.Other.AdminEmail);
			Assert.True(cs.GetTimestamp(CSType.Other) > before);
		}
	}
}

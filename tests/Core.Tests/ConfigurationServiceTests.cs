using System;
using BradaTro.Ada.Security;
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

			// A change needs the Administrator role.
			other.AdminEmail = "archive-admin@localhost";
			using (new AdaCallContext(new AdaFormsIdentity("admin", "Admin#2026")))
				cs.Other = other;

			Assert.Equal("archive-admin@localhost", cs.Other.AdminEmail);
			Assert.True(cs.GetTimestamp(CSType.Other) > before);
		}
	}
}

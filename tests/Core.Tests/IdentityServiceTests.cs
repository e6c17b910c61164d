using System;
using BradaTro.Ada.Security;
using BradaTro.Ada.Services;
using Xunit;

namespace Core.Tests
{
	[Collection("Core")]
	public class IdentityServiceTests
	{
		private readonly CoreServiceFixture core;

		public IdentityServiceTests(CoreServiceFixture core)
		{
			this.core = core;
		}

		[Fact]
		public void CoreAuthenticatesADirectoryUserAndLooksUpAccounts()
		{
			AdaAuthentication ada = (AdaAuthentication)Activator.GetObject(typeof(AdaAuthentication), core.Url("ADA"));
			AdaInformation information = (AdaInformation)Activator.GetObject(typeof(AdaInformation), core.Url("Information"));

			using (new AdaCallContext(new AdaFormsIdentity("alice", "Alice#2026")))
			{
				Assert.True(ada.Authenticate().IsInRole("User"));
				Assert.Contains(information.GetAccounts("ali"), account => account.Name.EndsWith("alice"));
			}
		}
	}
}

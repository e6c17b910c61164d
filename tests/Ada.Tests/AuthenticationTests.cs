using System;
using System.Linq;
using BradaTro.Ada.DE;
using BradaTro.Ada.Security;
using BradaTro.Exceptions;
using Xunit;

namespace Ada.Tests
{
	[Collection("Ada")]
	public class AuthenticationTests
	{
		private readonly AdaFixture ada;

		public AuthenticationTests(AdaFixture ada)
		{
			this.ada = ada;
		}

		[Fact]
		public void FormsUserGetsRolesAndTheMailboxesConfigurationGrants()
		{
			AdaPrincipal alice = ada.Authentication.Authenticate(new AdaFormsIdentity("alice", "Alice#2026"));

			AdaIdentity identity = (AdaIdentity)alice.Identity;
			Assert.Equal(@"LANDETRO\alice", identity.Name);
			Assert.Equal(AdaFixture.Alice, identity.Guid);
			Assert.True(identity.IsAuthenticated);
			Assert.True(alice.IsInRole("User"));
			Assert.True(alice.IsInRole("FullAccess"));
			Assert.False(alice.IsInRole("Administrator"));
			Assert.False(alice.IsInRole("System"));

			// Alice manages Sales: Bob directly, Carol through the nested Sales Europe group.
			string[] subordinates = alice.GetSubordinates().Select(s => s.Guid).ToArray();
			Assert.Contains(AdaFixture.Bob, subordinates);
			Assert.Contains(AdaFixture.Carol, subordinates);
		}

		[Fact]
		public void AdministratorComesFromTheDirectoryGroup()
		{
			AdaPrincipal admin = ada.Authentication.Authenticate(new AdaFormsIdentity(@"LANDETRO\admin", "Admin#2026"));

			Assert.True(admin.IsInRole("Administrator"));
			Assert.True(admin.IsInRole("User"));
			Assert.False(admin.IsInRole("FullAccess"));
		}

		[Fact]
		public void RemappedMailboxOfAGoneUserIsKeptUnderItsConfiguredName()
		{
			AdaPrincipal bob = ada.Authentication.Authenticate(new AdaFormsIdentity("bob", "Bob#2026"));

			AdaIdentity leaver = bob.GetSubordinates().Single(s => s.Guid == AdaFixture.DeletedUser);
			Assert.Equal("Deleted", leaver.Name);
			Assert.Equal(@"LANDETRO\leaver", leaver.DisplayName);
		}

		[Fact]
		public void WrongPasswordAndUnknownUserAreRefused()
		{
			AdaException wrong = Assert.Throws<AdaException>(
				() => ada.Authentication.Authenticate(new AdaFormsIdentity("alice", "guess")));
			Assert.Equal((int)AdaError.AuthenticationFailed, wrong.EventID);
			Assert.Throws<AdaException>(
				() => ada.Authentication.Authenticate(new AdaFormsIdentity("mallory", "Alice#2026")));
		}

		[Fact]
		public void TokensAreKeyedHashesWithTheConfiguredKey()
		{
			AdaHashProvider provider = new AdaHashProvider(ada.Configuration.Security.SecurityKey);
			Assert.Equal(provider.GenerateToken(AdaFixture.Alice), ada.Authentication.HashString(AdaFixture.Alice));
			Assert.Equal(provider.GenerateToken("FULLACCESS"), ada.Authentication.FullAccessToken);

			AdaPrincipal alice = ada.Authentication.Authenticate(new AdaFormsIdentity("alice", "Alice#2026"));
			Assert.Equal(provider.GenerateToken(AdaFixture.Alice), ((AdaIdentity)alice.Identity).Token);
		}

		[Fact]
		public void DirectoryCacheResolvesUsersGroupsAndMembers()
		{
			AdaDirectoryCache directory = AdaDirectoryCache.CreateInstance();

			Assert.Equal(AdaFixture.Alice, directory.GetUserInfoByName(@"LANDETRO\alice").ID);
			Assert.Equal("alice@example.test", directory.GetUserInfoByID(AdaFixture.Alice).Mail);
			Assert.Equal(AdaFixture.Sales, directory.GetGroupInfoByName("Sales").ID);
			Assert.True(directory.IsUserInGroup(AdaFixture.Carol, AdaFixture.Sales));
			Assert.False(directory.IsUserInGroup(AdaFixture.Alice, AdaFixture.Sales));
			Assert.Equal(2, directory.GetGroupMembers(AdaFixture.Sales).Length);
			AdaException missing = Assert.Throws<AdaException>(() => directory.GetUserInfoByID(AdaFixture.DeletedUser));
			Assert.Equal((int)AdaError.DirectoryFailed, missing.EventID);
		}
	}
}

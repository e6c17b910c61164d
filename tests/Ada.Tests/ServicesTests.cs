using System.Collections;
using System.Linq;
using BradaTro.Ada.Security;
using BradaTro.Ada.Services;
using BradaTro.Exceptions;
using Xunit;

namespace Ada.Tests
{
	[Collection("Ada")]
	public class ServicesTests
	{
		[Fact]
		public void AddressesResolveToTheirUsersInOrder()
		{
			AdaInformation information = AdaInformation.CreateInstance();

			ArrayList[] owners = information.GetUsersByEmails(new string[] {
				"outside@elsewhere.example", "ALICE.ARCHER@example.test", "bob@example.test" });

			Assert.Null(owners[0]);
			Assert.Equal(AdaFixture.Alice, ((AdaIdentity)owners[1][0]).Guid);
			Assert.Equal(@"LANDETRO\bob", ((AdaIdentity)owners[2][0]).Name);
		}

		[Fact]
		public void UsersAndGroupsAreListedAndFoundByGuid()
		{
			AdaInformation information = AdaInformation.CreateInstance();

			Assert.Equal("Alice Archer", information.GetUserByID(AdaFixture.Alice.Replace("-", "")).DisplayName);
			Assert.Equal(new[] { @"LANDETRO\alice", @"LANDETRO\admin" }.OrderBy(n => n),
				information.GetAccounts("a").Select(a => a.Name).OrderBy(n => n));
			Assert.Contains(information.GetGroups(), g => g.Guid == AdaFixture.Sales && g.Name == @"LANDETRO\Sales");
			Assert.Throws<AdaException>(() => information.GetUserByID(AdaFixture.DeletedUser));
		}

		[Fact]
		public void ExchangeLocationsAndStoreUrlsComeFromTheDirectory()
		{
			AdaExchange exchange = AdaExchange.CreateInstance();

			AdaExchangeLocation[] locations = exchange.GetLocations();
			Assert.Equal(3, locations.Length);
			Assert.True(locations.Single(l => l.Email == "alice@example.test").IsLocal);
			Assert.False(locations.Single(l => l.Email == "bob@example.test").IsLocal);
			Assert.Equal(ExLocationType.PublicFolder, locations.Single(l => l.Name == "Public Folders").Type);
			Assert.True(exchange.IsLocalExchange);
			Assert.Equal("http://127.0.0.1/exchange/bob", exchange.GetStoreUrl("bob@example.test", UrlType.HTTP));
			Assert.Throws<AdaException>(() => exchange.GetStoreUrl("carol@example.test", UrlType.FILE));
			Assert.Equal("MSExchange@example.test", exchange.ResolveMSExchangeRecipient());
		}
	}
}

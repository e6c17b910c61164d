using FirebirdSql.Data.FirebirdClient;
using Store.Dal;
using Xunit;

namespace StoreDal.Tests
{
	public class ConfigParserTests
	{
		private const string Head = "<Config xmlns=\"http://www.landetro.com/bradatro\"><SqlDatabase><AuthenticationType>SqlServer</AuthenticationType><File>/data/store.fdb</File>";

		[Fact]
		public void FirebirdStoreWithoutServerOrLoginIsEmbeddedAsSysdba()
		{
			SqlConfiguration parsed;
			FbConnectionStringBuilder cs = new FbConnectionStringBuilder(ConfigParser.ParseFBConfiguration(
				Head + "<Server></Server></SqlDatabase></Config>", out parsed));
			Assert.Equal(FbServerType.Embedded, cs.ServerType);
			Assert.Equal("SYSDBA", cs.UserID);
			Assert.Equal("masterkey", cs.Password);
		}

		[Fact]
		public void ConfigurationThatIsNoConfigIsRejected()
		{
			SqlConfiguration parsed;
			Store.Exceptions.DalException error = Assert.Throws<Store.Exceptions.DalException>(() => ConfigParser.ParseFBConfiguration("<archive/>", out parsed));
			Assert.Equal("ConfigurationParse", error.Message);
		}
	}
}

using LANDETRO.Common.Web.Localization;
using Xunit;

namespace WebLibraries.Tests
{
	public class StringsProviderTests
	{
		[Fact]
		public void GetString_FindsKeyInCallersStringsResource_IgnoringCase()
		{
			StringsProvider provider = new StringsProvider();
			// Without a DefaultResource appSetting the calling assembly's "<name>.strings" is used.
			provider.BeginInit();

			Assert.Equal("Loading users...", provider.GetString("/COMMON_POLICY..loadingusers"));
			Assert.Null(provider.GetString("/common_policy..NoSuchKey"));
		}
	}
}

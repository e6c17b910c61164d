using System.IO;
using LANDETRO.Licensing;
using Xunit;

namespace Licensing.Tests
{
	/// <summary>
	/// The user and running-time counter through LANDETRO.Licensing over the stand-in of the
	/// vendor's DLL: starting, counting and settings count nothing.
	/// </summary>
	public class UserCountTests
	{
		[Fact]
		public void CountingCountsNoUsersAndNoDays()
		{
			using (UserCount uc = new UserCount(60, Path.GetTempPath()))
			{
				uc.StartTimeCounting();
				uc.StartUserCounting(1);
				uc.CountUsers();
				uint param2 = 0;
				uc.SetParams(5, ref param2);
				uc.StopUserCounting();
				uc.StopTimeCounting();

				Assert.Equal(0, uc.LastCountedUsers);
				Assert.Equal(0, uc.LastCountedTime);
			}
		}
	}
}

using System;
using BradaTro.Licensing;
using Xunit;

namespace Core.Tests
{
	[Collection("Core")]
	public class LicensingServiceTests
	{
		/// <summary>
		/// The licence state every service checks: with the refusing licence stand-in, Core reports no
		/// valid key and the Expired mode.
		/// </summary>
		[Fact]
		public void CoreReportsTheSoftwareExpired()
		{
			RCInformation licensing = (RCInformation)Activator.GetObject(typeof(RCInformation), "tcp://127.0.0.1:" + CoreServiceFixture.Port + "/Licensing");

			Assert.False(licensing.IsLicKeyValid);
			Assert.Equal(LicensingMode.Expired, licensing.SoftwareMode);
		}
	}
}

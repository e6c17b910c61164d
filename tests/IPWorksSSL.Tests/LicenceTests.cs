using System;
using System.ComponentModel;
using nsoftware.IPWorksSSL;
using Xunit;

namespace IPWorksSSL.Tests
{
	/// <summary>
	/// The components' licence checks with the stand-in key loader, which finds no key and refuses
	/// every run-time key.
	/// </summary>
	public class LicenceTests
	{
		[Fact]
		public void WithoutAKeyTheProviderGivesAnEmptyLicenceAndTheComponentsAreCreated()
		{
			License imapsLicence = LicenseManager.Validate(typeof(Imaps), new object());
			License smtpsLicence = LicenseManager.Validate(typeof(Smtps), new object());
			Assert.Null(imapsLicence.LicenseKey);
			Assert.Null(smtpsLicence.LicenseKey);
			using (new Imaps())
			using (new Smtps())
			{
			}
		}

		[Fact]
		public void ARuntimeLicenceKeyIsRefused()
		{
			Assert.Throws<LicenseException>(() => new Imaps("ANY-RUNTIME-KEY"));
		}
	}
}

using System;
using System.Diagnostics;
using System.Threading;
using BradaTro.Exceptions;
using BradaTro.Licensing;
using Microsoft.Win32;
using Xunit;

namespace LicensingService.Tests
{
	[Collection("Licensing")]
	public class RCInformationTests
	{
		private readonly LicensingFixture fixture;

		public RCInformationTests(LicensingFixture fixture)
		{
			this.fixture = fixture;
		}

		[Fact]
		public void InitWithoutTheProductIdInTheRegistryFails()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LicensingFixture.ProductKey + @"\Attendant", true))
			{
				key.DeleteValue("Param2");
			}
			try
			{
				RCInformation rc = new RCInformation();
				LicException e = Assert.Throws<LicException>(() => rc.Init(fixture.DataDir));
				Assert.Equal((int)LicError.Unknown, e.EventID);
			}
			finally
			{
				LicensingFixture.SetProductId();
			}
		}

		[Fact]
		public void ChangedKeyInTheConfigurationRebuildsTheCheckWhichStillRefuses()
		{
			fixture.SetKey("MAR6-AAAA");
			RCInformation rc = new RCInformation();
			RebuildListener listener = new RebuildListener();
			Trace.Listeners.Add(listener);
			try
			{
				Assert.True(rc.Init(fixture.DataDir));
				Assert.Equal(LicensingMode.Expired, rc.SoftwareMode);

				fixture.SetKey("evaluation");
				Assert.True(listener.Rebuilt.WaitOne(TimeSpan.FromSeconds(15)), "no rebuild after the key changed");
				Assert.Equal(LicensingMode.Expired, rc.SoftwareMode);
			}
			finally
			{
				Trace.Listeners.Remove(listener);
				rc.UnInit();
			}
		}

		/// <summary>
		/// Sees RCInformation's "Recount users" trace, written once the rebuilt checker has replaced the
		/// old one, which the rebuild releases itself: the instance is not released before that.
		/// </summary>
		private class RebuildListener : TraceListener
		{
			public readonly ManualResetEvent Rebuilt = new ManualResetEvent(false);

			public override void Write(string message)
			{
			}

			public override void WriteLine(string message)
			{
			}

			public override void WriteLine(string message, string category)
			{
				if (category == "RC Info" && message == "Recount users")
					Rebuilt.Set();
			}
		}
	}
}

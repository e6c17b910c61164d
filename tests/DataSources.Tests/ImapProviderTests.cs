using IPWorksSSL.Tests;
using System;
using System.Collections.Generic;
using System.Linq;
using BradaTro.DS;
using BradaTro.Exceptions;
using LANDETRO.Common;
using Xunit;

namespace DataSources.Tests
{
	/// <summary>
	/// The IMAP data source's collection, driven without the scheduler (whose licence gate stops it
	/// here), against dovecot-imapd on 127.0.0.1.
	/// </summary>
	public class ImapProviderTests : IDisposable
	{
		private readonly Dovecot server = new Dovecot();

		public void Dispose()
		{
			server.Dispose();
		}

		[Fact]
		public void CollectsEveryMessageIntoThePickupFolderAndEmptiesTheMailbox()
		{
			byte[] small = Messages.Make("small", 100);
			byte[] large = Messages.Make("large", 120000);
			server.Deliver(small);
			server.Deliver(large);

			PickupFolder pickup = new PickupFolder();
			IProvider provider = new ImapProviderBuilder().CreateProvider(Messages.ImapLocation(server.Port, Dovecot.Password));
			List<LocalizedException> errors = new List<LocalizedException>();
			provider.InternalException += (s, e) => errors.Add(e.Exception);
			provider.Process(pickup);

			Assert.Empty(errors);
			List<byte[]> collected = pickup.Messages().OrderBy(m => m.Length).ToList();
			Assert.Equal(2, collected.Count);
			Assert.Equal(small, collected[0]);
			Assert.Equal(large, collected[1]);
			Assert.Equal(0, pickup.Leftovers());
			Assert.Equal(0, server.Stored());
		}

		[Fact]
		public void LocationTestConnectsAndSelectsTheMailbox()
		{
			// The remoting component behind the web pages' "test location".
			System.IO.Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			DSTests tests = new DSTests();
			Assert.True(tests.Init(AppDomain.CurrentDomain.BaseDirectory));

			tests.CreateTest("Imap", Messages.ImapLocation(server.Port, Dovecot.Password)).Test();
			DSException e = Assert.Throws<DSException>(() => tests.CreateTest("Imap", Messages.ImapLocation(server.Port, "wrong")).Test());
			Assert.Equal((int)DSError.SourceOpenFailed, e.EventID);
		}

		[Fact]
		public void WrongPasswordIsReportedAndNothingIsCollected()
		{
			server.Deliver(Messages.Make("kept", 100));
			PickupFolder pickup = new PickupFolder();
			IProvider provider = new ImapProviderBuilder().CreateProvider(Messages.ImapLocation(server.Port, "wrong"));
			List<LocalizedException> errors = new List<LocalizedException>();
			provider.InternalException += (s, e) => errors.Add(e.Exception);
			provider.Process(pickup);

			Assert.Equal((int)DSError.SourceOpenFailed, Assert.Single(errors).EventID);
			Assert.Empty(pickup.Messages());
			Assert.Equal(1, server.Stored());
		}
	}
}

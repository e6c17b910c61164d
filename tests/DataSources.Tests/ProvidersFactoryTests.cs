using System;
using BradaTro.DS;
using BradaTro.Exceptions;
using Xunit;

namespace DataSources.Tests
{
	public class ProvidersFactoryTests
	{
		[Fact]
		public void BuildersComeFromTheSettingsFileByLocationType()
		{
			// ProductPath "." names the folder the builders are loaded from.
			System.IO.Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			ProvidersFactory factory = new ProvidersFactory(AppDomain.CurrentDomain.BaseDirectory);

			Assert.IsType<ImapProvider>(factory.CreateProvider("Imap", Messages.ImapLocation(143, "x")));
			DSException missing = Assert.Throws<DSException>(() => factory.CreateProvider("EWS", "<EWSLocation />"));
			Assert.Equal((int)DSError.BuilderNotFound, missing.EventID);
			DSException bad = Assert.Throws<DSException>(() => factory.CreateProvider("Imap", "<NotALocation />"));
			Assert.Equal((int)DSError.BuilderFailed, bad.EventID);
		}
	}
}

using System;
using System.IO;
using System.Linq;
using System.Text;
using BradaTro.DS;
using Xunit;

namespace DataSources.Tests
{
	/// <summary>
	/// The Exchange data source's collection over the Exchange stand-in (a mailbox is a folder of
	/// .eml files under ExchangeStoreRoot), driven without the scheduler.
	/// </summary>
	public class ExOleDbProviderTests
	{
		[Fact]
		public void CollectsOldestMessagesUpToTheBatchSizeAndDeletesOnlyThose()
		{
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			string mailbox = "backofficestorage/landetro.test/MBX/" + Guid.NewGuid().ToString("N");
			string folder = Path.Combine("exchange", mailbox);
			Directory.CreateDirectory(folder);
			DateTime time = DateTime.UtcNow.AddHours(-1);
			for (int i = 0; i < 3; i++)
			{
				string file = Path.Combine(folder, "m" + i + ".eml");
				File.WriteAllBytes(file, Messages.Make("message " + i, 20000 * (i + 1)));
				File.SetLastWriteTimeUtc(file, time.AddMinutes(i));
			}
			Directory.CreateDirectory(Path.Combine(folder, "Sub folder"));

			PickupFolder pickup = new PickupFolder();
			using (ExOleDbProvider provider = new ExOleDbProvider("file://./" + mailbox, "", 2))
			{
				provider.Process(pickup);
			}

			string[] subjects = pickup.Messages().Select(m => Encoding.ASCII.GetString(m, 0, 120)).ToArray();
			Assert.Equal(2, subjects.Length);
			Assert.Contains(subjects, s => s.Contains("Subject: message 0"));
			Assert.Contains(subjects, s => s.Contains("Subject: message 1"));
			Assert.Equal(new[] { "m2.eml" }, Directory.GetFiles(folder).Select(Path.GetFileName).ToArray());
			Assert.Equal(0, pickup.Leftovers());
		}
	}
}

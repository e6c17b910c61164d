using System;
using System.IO;
using BradaTro.UMPolling.ComputeHash;
using Xunit;

namespace Utilities.Tests
{
    public class ComputeHashTests
    {
        [Fact]
        public void InitWritesDefaultsAndHashIsStableAndCaseless()
        {
            using (var t = new TempTree())
            {
                var ch = new ComputeHash();
                Assert.True(ch.Init(t.Root));
                Assert.True(File.Exists(Path.Combine(t.Root, ComputeHashSettings.SettingsFilename)));
                var sent = new DateTime(2020, 1, 2, 3, 4, 5);
                string h1 = ch.ComputeHashS("A@x.org", "Hi", sent, DateTime.Now, "<id@x>");
                string h2 = ch.ComputeHashS("a@X.org", "HI", sent, DateTime.Now.AddDays(1), "<ID@x>");
                Assert.Equal(64, h1.Length);
                Assert.Equal(h1, h2); // received date is not part of the default hash
                Assert.NotEqual(h1, ch.ComputeHashS("a@x.org", "Hi", sent.AddSeconds(1), DateTime.Now, "<id@x>"));
            }
        }

        [Fact]
        public void CheckNeedsThreeCriteria()
        {
            var s = new ComputeHashSettings { ADD_message_id = false, ADD_sent_dt = false };
            // sender and subject only: the received date is off, so it does not count.
            Assert.Throws<ApplicationException>(() => s.Check());
            s.ADD_recv_dt = true;
            Assert.True(s.Check());
        }
    }
}

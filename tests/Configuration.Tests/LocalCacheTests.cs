using System;
using System.Threading;
using BradaTro.CS;
using Xunit;

namespace Configuration.Tests
{
	[Collection("CS")]
	public class LocalCacheTests
	{
		private readonly ConfigurationFixture cs;

		public LocalCacheTests(ConfigurationFixture cs)
		{
			this.cs = cs;
		}

		[Fact]
		public void CacheServesItsCopyUntilTheTimerSeesTheChange()
		{
			using (CSLocalCache cache = new CSLocalCache("CacheTimerTest"))
			{
				CSType? changed = null;
				cache.SettingsChanged += (sender, e) => { if (e.SectionChanged == CSType.Licensing) changed = e.SectionChanged; };
				CSLicensing first = cache.Licensing;
				Assert.Same(first, cache.Licensing);

				CSLicensing updated = new CSLicensing(first);
				updated.EvalSent = new DateTime(2026, 1, 2, 3, 4, 5);
				cs.Coordinator.Licensing = updated;

				DateTime until = DateTime.Now.AddSeconds(10);
				while (cache.Licensing.EvalSent != updated.EvalSent && DateTime.Now < until)
				{
					Thread.Sleep(100);
				}
				Assert.Equal(updated.EvalSent, cache.Licensing.EvalSent);
				until = DateTime.Now.AddSeconds(5);
				while (changed == null && DateTime.Now < until)
				{
					Thread.Sleep(100);
				}
				Assert.Equal(CSType.Licensing, changed);
			}
		}

		[Fact]
		public void SafeStoreHoldsTheLastSectionRead()
		{
			using (CSLocalCache cache = new CSLocalCache("SafeStoreTest"))
			{
				CSArchiving archiving = cache.Archiving;
				CSArchiving safe = cache.GetSafeArchiving();
				Assert.NotSame(archiving, safe);
				Assert.Equal(archiving.Exclude.Mode, safe.Exclude.Mode);
				Assert.Equal(archiving.ArchiveOutgoing, safe.ArchiveOutgoing);

				CSSecurity security = cache.Security;
				Assert.Equal(cs.Key, cache.GetSafeSecurity().SecurityKey);

				// A section never read has no safe copy: the default comes back.
				Assert.Empty(cache.GetSafeRetention().Policies);
			}
		}
	}
}

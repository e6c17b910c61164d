using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using LANDETRO.Common.Win.Localization;
using Xunit;

namespace WinTools.Tests
{
	public class LocalizationProviderTests
	{
		private static void OnOwnThread(Action body)
		{
			Exception failure = null;
			UiJob t = UiThread.Start(body, ex => failure = ex);
			Assert.True(t.Join(30000));
			if (failure != null)
			{
				throw new Exception("failed on the UI thread", failure);
			}
		}

		[Fact]
		public void LocationResourcesWaitForApplyLocation()
		{
			OnOwnThread(() =>
			{
				using (LocalizedForm form = new LocalizedForm())
				using (LocalizationProvider provider = new LocalizationProvider())
				{
					provider.AddForm(form);
					provider.ApplyCulture(CultureInfo.GetCultureInfo("en-US"));
					Assert.Equal("Localized", form.Button1.Text);
					Assert.Equal(new Point(10, 10), form.Button1.Location);

					provider.ApplyLocation = true;
					provider.ApplyCulture(CultureInfo.GetCultureInfo("en-US"));
					Assert.Equal(new Point(50, 60), form.Button1.Location);
				}
			});
		}

		[Fact]
		public void AControlNotYetMadeLeavesTheRestLocalized()
		{
			OnOwnThread(() =>
			{
				using (DetailsForm form = new DetailsForm())
				using (LocalizationProvider provider = new LocalizationProvider())
				{
					// The details label is still null: the button takes its text all the same.
					provider.AddForm(form);
					provider.ApplyCulture(CultureInfo.GetCultureInfo("en-US"));
					Assert.Equal("Localized", form.Button1.Text);
				}
			});
		}

		[Fact]
		public void CultureNameComesBeforeTheRegistry()
		{
			OnOwnThread(() =>
			{
				using (LocalizationProvider provider = new LocalizationProvider())
				{
					// A short language name is mapped to its locale ("de" -> de-DE).
					Assert.True(provider.ApplyCulture("NOPRODUCT", "de"));
					Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);

					// Without a name and without the product's registry value the thread's own
					// culture is applied and the call reports false.
					Assert.False(provider.ApplyCulture("NOPRODUCT", ""));
				}
			});
		}
	}
}

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using eewiz2;
using Gui.Wizard;
using Tests.Shared;
using Xunit;

namespace AdminTools.Tests
{
	/// <summary>
	/// eewiz2's owner page against the local slapd standing in for Active Directory
	/// (stubs/ActiveDirectory/slapd.py on 127.0.0.1:10389, the directory of eewiz2.exe.config).
	/// </summary>
	public class EEWizOwnerTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "eewizldap_" + Guid.NewGuid().ToString("N"));

		public EEWizOwnerTests()
		{
			Process slapd = Process.Start(new ProcessStartInfo("python3",
				Path.Combine(CoreRemotingHost.SuiteRoot, "stubs", "ActiveDirectory", "slapd.py") + " " + dir + " 10389") { UseShellExecute = false });
			slapd.WaitForExit();
			Assert.Equal(0, slapd.ExitCode);
			// Mono's System.DirectoryServices reads its default server from here before the configuration.
			AppDomain.CurrentDomain.SetData("System.DirectoryServices.DefaultLdapHost", "127.0.0.1");
			AppDomain.CurrentDomain.SetData("System.DirectoryServices.DefaultLdapPort", "10389");
		}

		public void Dispose()
		{
			Process.Start("kill", File.ReadAllText(Path.Combine(dir, "slapd.pid")).Trim()).WaitForExit();
			Directory.Delete(dir, true);
		}

		[Fact]
		public void OwnerPage_TypedAddressGetsTheDirectoryUsersGuid_UnknownOneIsRefused()
		{
			using (EEWiz wizard = new EEWiz("en-US"))
			{
				BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
				TextBox owner = (TextBox)typeof(EEWiz).GetField("tBoxOwner", flags).GetValue(wizard);
				WizardPage page = (WizardPage)typeof(EEWiz).GetField("wPageOwner", flags).GetValue(wizard);
				MethodInfo next = typeof(EEWiz).GetMethod("wPageOwner_CloseFromNext", flags);

				owner.Text = "alice@example.test";
				PageEventArgs e = new PageEventArgs(null);
				next.Invoke(wizard, new object[] { page, e });
				Assert.Null(e.Page);
				Assert.Equal("7e5b2a0d3f1c6a4e9b8d000000000003", owner.Tag);

				owner.Text = "nobody@example.test";
				owner.Tag = null;
				e = new PageEventArgs(null);
				next.Invoke(wizard, new object[] { page, e });
				Assert.Same(page, e.Page);
				Assert.Equal("", owner.Text);
				Assert.Null(owner.Tag);
			}
		}
	}
}

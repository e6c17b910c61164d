using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Wizard.UI;
using Xunit;

namespace WinTools.Tests
{
	/// <summary>
	/// Runs Troubleshooter.exe's Main in-process against an installed product (its registry keys
	/// and folders) made in a temporary folder, and walks the wizard.
	/// </summary>
	public class TroubleshooterTests : IDisposable
	{
		private readonly string workDir;
		private readonly string productDir;
		private readonly string oldDirectory;
		private readonly string productKey;
		private readonly string suiteKey;
		private readonly object oldProductPath;
		private readonly object oldSuitePath;
		private readonly object oldCorePath;

		public TroubleshooterTests()
		{
			oldDirectory = Environment.CurrentDirectory;
			workDir = Path.Combine(Path.GetTempPath(), "ts-" + Guid.NewGuid().ToString("N"));
			productDir = Path.Combine(workDir, "product");
			Directory.CreateDirectory(Path.Combine(productDir, "Core", "Data"));
			File.WriteAllText(Path.Combine(productDir, "Core", "Data", "ASettings.xml"), "<ASettings />");
			string bin = Path.GetDirectoryName(typeof(TroubleshooterTests).Assembly.Location);
			File.Copy(Path.Combine(bin, "troublecfg.xml"), Path.Combine(workDir, "troublecfg.xml"));

			// The program reads the keys of troublecfg.xml, under Wow6432Node in a 64-bit process.
			productKey = @"SOFTWARE\LANDETRO\MAR6";
			suiteKey = @"SOFTWARE\LANDETRO";
			if (IntPtr.Size == 8)
			{
				productKey = productKey.Replace("SOFTWARE", @"SOFTWARE\Wow6432Node");
				suiteKey = suiteKey.Replace("SOFTWARE", @"SOFTWARE\Wow6432Node");
			}
			oldProductPath = SetPath(productKey, productDir + Path.DirectorySeparatorChar);
			oldSuitePath = SetPath(suiteKey, productDir + Path.DirectorySeparatorChar);
			// The File Versions collector reads Core's Path as deploy/layout.sh writes it (no Wow6432Node).
			Directory.CreateDirectory(Path.Combine(productDir, "Core", "Bin"));
			File.Copy(Path.Combine(bin, "Troubleshooter.exe"), Path.Combine(productDir, "Core", "Bin", "BradaTro.Core.exe"));
			oldCorePath = SetPath(@"SOFTWARE\LANDETRO\MAR6\Core", Path.Combine(productDir, "Core", "Bin"), "Path");
			Environment.CurrentDirectory = workDir;
		}

		private static object SetPath(string key, object value, string name = "path")
		{
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
			{
				object old = k.GetValue(name);
				if (value == null)
					k.DeleteValue(name, false);
				else
					k.SetValue(name, value);
				return old;
			}
		}

		public void Dispose()
		{
			Environment.CurrentDirectory = oldDirectory;
			SetPath(productKey, oldProductPath);
			SetPath(suiteKey, oldSuitePath);
			SetPath(@"SOFTWARE\LANDETRO\MAR6\Core", oldCorePath, "Path");
			try { Directory.Delete(workDir, true); } catch (IOException) { }
		}

		private static void RunMain(string[] args, Action<Exception> error)
		{
			MethodInfo main = typeof(Troubleshooter.SystemInformation).Assembly.GetType("Troubleshooter.program")
				.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
			main.Invoke(null, new object[] { args });
		}

		private static void SetText(WizardSheet sheet, WizardPage page, string field, string text)
		{
			UiThread.Do(sheet, () => ((Control)UiThread.Field(page, field)).Text = text);
		}

		private static void Next(WizardSheet sheet)
		{
			UiThread.Do(sheet, () => sheet.NextButton.PerformClick());
		}

		[Fact]
		public void WalkingTheWizardWritesAnswersAndSystemInformation()
		{
			Exception failure = null;
			System.Collections.Generic.List<Form> before = UiThread.OpenForms();
			UiJob ui = UiThread.Start(() => RunMain(new string[0], null), ex => failure = ex);
			WizardSheet sheet = UiThread.WaitForForm<WizardSheet>(30000, before);

			UiThread.WaitFor(sheet, () => sheet.ActivePage is Troubleshooter.WelcomePage, 10000, "the welcome page");
			Next(sheet);
			WizardPage contact = UiThread.Get(sheet, () => sheet.ActivePage);
			Assert.IsType<ProductSpecific.PageOne>(contact);

			// Name and Company are required: with the company empty the wizard stays.
			SetText(sheet, contact, "txtName", "Ann Example");
			Assert.False(UiThread.Get(sheet, () => sheet.NextButton.Enabled));
			Next(sheet);
			Assert.Same(contact, UiThread.Get(sheet, () => sheet.ActivePage));

			SetText(sheet, contact, "txtCompany", "Example Ltd");
			Assert.True(UiThread.Get(sheet, () => sheet.NextButton.Enabled));
			Next(sheet);
			WizardPage problem = UiThread.Get(sheet, () => sheet.ActivePage);
			Assert.IsType<ProductSpecific.PageTwo>(problem);
			SetText(sheet, problem, "txtProblemDescription", "Search finds nothing");
			SetText(sheet, problem, "txtStepsToReproduce", "Search for any word");
			Next(sheet);

			WizardPage system = UiThread.Get(sheet, () => sheet.ActivePage);
			Assert.IsType<Troubleshooter.SystemInformation>(system);
			SetText(sheet, system, "txtMoreInformation", "Started after the upgrade");
			Next(sheet);
			UiThread.WaitFor(sheet, () => sheet.ActivePage is Troubleshooter.CompletePage, 120000, "the collection to end");
			UiThread.Do(sheet, () => sheet.FinishButton.PerformClick());
			Assert.True(ui.Join(20000));
			Assert.Null(failure);

			string reportFile = Path.Combine(workDir, "support", "troubleshooter.txt");
			Assert.True(File.Exists(reportFile), "no report; files: " + string.Join(", ", Directory.GetFileSystemEntries(workDir, "*", SearchOption.AllDirectories)) + " cwd " + Environment.CurrentDirectory);
			string report = File.ReadAllText(reportFile);
			Assert.Contains("[Name                    ] :: Ann Example", report);
			Assert.Contains("[Company                 ] :: Example Ltd", report);
			Assert.Contains("Search finds nothing", report);
			Assert.Contains("Environment Information", report);
			Assert.Contains("Registry Settings", report);
			Assert.Contains("User Provided Information", report);
			Assert.Contains("Started after the upgrade", report);
			Assert.Contains("File Versions", report);
			Assert.Contains("BradaTro.Core.exe\t" + System.Diagnostics.FileVersionInfo.GetVersionInfo(Path.Combine(productDir, "Core", "Bin", "BradaTro.Core.exe")).ProductVersion, report);
			// The product's files are copied into the support folder.
			Assert.True(File.Exists(Path.Combine(workDir, "support", "Core", "ASettings.xml")));
		}

		[Fact]
		public void MissingWebsiteKeyIsReportedAndTheCollectionEnds()
		{
			// An IIS item whose site number comes from a registry key that this machine does not have.
			File.WriteAllText(Path.Combine(workDir, "troublecfg.xml"),
				"<Troubleshooter><Classes><usekey>SOFTWARE\\LANDETRO\\MAR6</usekey><suitekey>SOFTWARE\\LANDETRO</suitekey>" +
				"<Class><Heading>IIS</Heading><item><path checked=\"1\" displaylabel=\"Web site\" recursive=\"0\">IIS://localhost/W3SVC/[$WebsiteNum$]</path>" +
				"<WebsiteNum location=\"[$prodRoot$]\\Web\" value=\"WebsiteNum\" /></item></Class></Classes></Troubleshooter>");
			Exception failure = null;
			System.Collections.Generic.List<Form> before = UiThread.OpenForms();
			UiJob ui = UiThread.Start(() => RunMain(new string[0], null), ex => failure = ex);
			WizardSheet sheet = UiThread.WaitForForm<WizardSheet>(30000, before);
			UiThread.WaitFor(sheet, () => sheet.ActivePage is Troubleshooter.WelcomePage, 10000, "the welcome page");
			Next(sheet);
			SetText(sheet, UiThread.Get(sheet, () => sheet.ActivePage), "txtName", "Ann Example");
			SetText(sheet, UiThread.Get(sheet, () => sheet.ActivePage), "txtCompany", "Example Ltd");
			Next(sheet);
			SetText(sheet, UiThread.Get(sheet, () => sheet.ActivePage), "txtProblemDescription", "No web sites");
			Next(sheet);
			Next(sheet);
			UiThread.WaitFor(sheet, () => sheet.ActivePage is Troubleshooter.CompletePage, 60000, "the collection to end");
			UiThread.Do(sheet, () => sheet.FinishButton.PerformClick());
			Assert.True(ui.Join(20000));
			Assert.Null(failure);
			Assert.Contains("Web site [IIS://localhost/W3SVC/[$WebsiteNum$]]", File.ReadAllText(Path.Combine(workDir, "support", "troubleshooter.txt")));
		}

		[Fact]
		public void LangSwitchOpensTheWizardInGerman()
		{
			// The program accepts a culture that has a resource folder in the current folder.
			Directory.CreateDirectory(Path.Combine(workDir, "de-DE"));
			Exception failure = null;
			System.Collections.Generic.List<Form> before = UiThread.OpenForms();
			UiJob ui = UiThread.Start(() => RunMain(new[] { "/lang", "de-DE" }, null), ex => failure = ex);
			WizardSheet sheet = UiThread.WaitForForm<WizardSheet>(30000, before);
			try
			{
				Assert.Equal("MailArchiver-Problembehandlung", UiThread.Get(sheet, () => sheet.Text));
				Assert.Equal("&Weiter >", UiThread.Get(sheet, () => sheet.NextButton.Text));
			}
			finally
			{
				// Cancel asks "quit?" only on the system information page; here it closes.
				UiThread.Do(sheet, () => sheet.CancelButton.PerformClick());
				ui.Join(20000);
			}
			Assert.Null(failure);
		}

		[Fact]
		public void MissingProductStopsBeforeTheWizard()
		{
			SetPath(productKey, null);
			// Main shows "Product Not Installed" and returns without a wizard: answer the box.
			Exception failure = null;
			System.Collections.Generic.List<Form> before = UiThread.OpenForms();
			UiJob ui = UiThread.Start(() => RunMain(new string[0], null), ex => failure = ex);
			Form box = null;
			DateTime end = DateTime.Now.AddSeconds(30);
			while (box == null && DateTime.Now < end && !ui.Join(0))
			{
				Thread.Sleep(200);
				try
				{
					foreach (Form f in Application.OpenForms)
					{
						if (f.Visible && !before.Contains(f)) box = f;
					}
				}
				catch (InvalidOperationException) { }
			}
			Assert.NotNull(box);
			Assert.IsNotType<WizardSheet>(box);
			box.Invoke(new Action(() => box.Close()));
			Assert.True(ui.Join(20000));
			Assert.Null(failure);
		}
	}
}

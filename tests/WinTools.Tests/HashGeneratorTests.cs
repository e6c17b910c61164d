using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using BradaTro.UMPolling.ComputeHash;
using FirebirdSql.Data.FirebirdClient;
using HashGenerator.Classes;
using Xunit;

namespace WinTools.Tests
{
	public class HashGeneratorTests
	{
		private static BackgroundWorker Worker()
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.WorkerReportsProgress = true;
			worker.WorkerSupportsCancellation = true;
			return worker;
		}

		/// <summary>
		/// The wizard's Firebird path: choose Firebird, give the store file, check, generate.
		/// </summary>
		[Fact]
		public void WizardHashesEveryMessageOfAFirebirdStore()
		{
			using (FirebirdStore store = new FirebirdStore())
			{
				store.AddMessages(5);
				Exception failure = null;
				HashGenerator.WizardForm form = null;
				System.Collections.Generic.List<Form> before = UiThread.OpenForms();
				UiJob ui = UiThread.Start(() =>
				{
					form = new HashGenerator.WizardForm("");
					Application.Run(form);
				}, ex => failure = ex);
				HashGenerator.WizardForm shown = UiThread.WaitForForm<HashGenerator.WizardForm>(30000, before);
				Gui.Wizard.Wizard wizard = (Gui.Wizard.Wizard)UiThread.Field(shown, "wizard1");
				object pageFirebird = UiThread.Field(shown, "pageFirebird");
				object pageProgress = UiThread.Field(shown, "pageProgress");
				object pageFinish = UiThread.Field(shown, "pageFinish");

				UiThread.Do(shown, () => wizard.Next());
				UiThread.Do(shown, () => ((RadioButton)UiThread.Field(shown, "rbFirebird")).Checked = true);
				UiThread.Do(shown, () => wizard.Next());
				Assert.Same(pageFirebird, UiThread.Get(shown, () => wizard.Page));

				UiThread.Do(shown, () => ((TextBox)UiThread.Field(shown, "tbFdbPath")).Text = store.File);
				UiThread.Do(shown, () => wizard.Next());
				UiThread.WaitFor(shown, () => wizard.Page == pageProgress, 60000, "the version check");
				UiThread.Do(shown, () => wizard.Next());
				UiThread.WaitFor(shown, () => wizard.Page == pageFinish, 60000, "the generation");
				string finish = UiThread.Get(shown, () => ((Label)UiThread.Field(shown, "lbFinishPage")).Text);

				UiThread.Do(shown, () => wizard.Next());
				Assert.True(ui.Join(20000));
				Assert.Null(failure);

				Assert.Contains(store.File, finish);
				Assert.Contains("5", finish);
				Assert.Equal(5, store.Scalar("SELECT COUNT(*) FROM HASHES"));
				Assert.Equal(0, store.Scalar("SELECT COUNT(*) FROM ARC A WHERE NOT EXISTS (SELECT 1 FROM HASHES H WHERE H.MSGID = A.ID)"));
			}
		}

		/// <summary>
		/// Each stored hash is the store's upload hash of that message (ComputeHash over sender,
		/// subject, dates and message id).
		/// </summary>
		[Fact]
		public void StoredHashIsTheUploadHash()
		{
			using (FirebirdStore store = new FirebirdStore())
			{
				store.AddMessages(1);
				CGenerateHashFb generator = new CGenerateHashFb();
				Assert.True(generator.CheckVersion(store.ConnectionString));
				Assert.True(generator.GenerateHashProcess(store.ConnectionString, Worker()));
				Assert.Equal(1, generator.Count);

				ComputeHash hash = new ComputeHash();
				hash.Init(AppDomain.CurrentDomain.BaseDirectory);
				using (FbConnection fb = new FbConnection(store.ConnectionString))
				{
					fb.Open();
					using (FbCommand cmd = new FbCommand("SELECT A.SUBJECT, A.DT, A.RECEIVEDDATE, A.INETMESSAGEID, H.MSGHASH, H.MSGDATE FROM ARC A JOIN HASHES H ON H.MSGID = A.ID", fb))
					using (FbDataReader r = cmd.ExecuteReader())
					{
						Assert.True(r.Read());
						string expected = hash.ComputeHashS("sender1@example.com", r.GetString(0), r.GetDateTime(1), r.GetDateTime(2), r.GetString(3));
						Assert.Equal(expected, r.GetString(4).Trim());
						Assert.Equal(r.GetDateTime(1), r.GetDateTime(5));
					}
				}
			}
		}

		/// <summary>
		/// A cancel ends the run after the current batch; that batch's hashes stay. A second run
		/// hashes the rest, and a third finds nothing left.
		/// </summary>
		[Fact]
		public void CancelKeepsTheFinishedBatchAndTheNextRunCompletes()
		{
			using (FirebirdStore store = new FirebirdStore())
			{
				store.AddMessages(CGlobals.BATCH_SIZE + 20);
				CGenerateHashFb generator = new CGenerateHashFb();
				BackgroundWorker cancelled = Worker();
				cancelled.CancelAsync();
				Assert.False(generator.GenerateHashProcess(store.ConnectionString, cancelled));
				Assert.Equal(CGlobals.BATCH_SIZE, store.Scalar("SELECT COUNT(*) FROM HASHES"));

				Assert.True(generator.GenerateHashProcess(store.ConnectionString, Worker()));
				Assert.Equal(20, generator.Count);
				Assert.Equal(CGlobals.BATCH_SIZE + 20, store.Scalar("SELECT COUNT(*) FROM HASHES"));

				ApplicationException none = Assert.Throws<ApplicationException>(() => generator.GenerateHashProcess(store.ConnectionString, Worker()));
				Assert.Equal(CGlobals.NO_EMAILS, none.Message);
			}
		}

		[Fact]
		public void FileThatIsNoStoreFailsTheVersionCheck()
		{
			string missing = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".fdb");
			Assert.False(new CGenerateHashFb().CheckVersion(
				string.Format("User=SYSDBA;Password=masterkey;Database={0};ServerType=1;", missing)));
		}
	}
}

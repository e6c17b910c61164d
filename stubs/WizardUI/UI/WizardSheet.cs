// Stand-in for the "Wizard.UI" / "Wizard.Controls" wizard framework (a CodeProject library that the
// Troubleshooter and ProductSpecific pages are built on). No package registry serves it, so this small
// replacement gives the members those callers use and behaves as a working wizard.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Wizard.UI
{
	/// <summary>
	/// The wizard window: the pages in order above a row of Back / Next / Finish / Cancel buttons.
	/// Pages enable buttons through SetWizardButtons; Next and Back ask the page first
	/// (WizardNext / WizardBack, which may cancel or name another page), Finish raises
	/// WizardFinish and closes with OK, Cancel and the close box raise QueryCancel.
	/// </summary>
	public class WizardSheet : Form
	{
		private readonly ArrayList pages = new ArrayList();
		private readonly Panel pagePanel;
		private readonly Panel buttonPanel;
		private readonly Button backButton;
		private readonly Button nextButton;
		private readonly Button finishButton;
		private readonly Button cancelButton;
		private WizardPage activePage;
		private bool closingConfirmed;

		public WizardSheet() : this(string.Empty, string.Empty)
		{
		}

		/// <summary>
		/// Sets the UI culture of the thread before the pages are built: the given culture name,
		/// else the Language value under HKLM\SOFTWARE\LANDETRO\&lt;regKey&gt;\Config, else the
		/// current culture stays.
		/// </summary>
		public WizardSheet(string cultureName, string regKey)
		{
			ApplyCulture(cultureName, regKey);

			Text = "Wizard";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(496, 320 + 48);

			pagePanel = new Panel();
			pagePanel.Dock = DockStyle.Fill;

			buttonPanel = new Panel();
			buttonPanel.Dock = DockStyle.Bottom;
			buttonPanel.Height = 48;

			Label etchedLine = new Label();
			etchedLine.BorderStyle = BorderStyle.Fixed3D;
			etchedLine.Dock = DockStyle.Top;
			etchedLine.Height = 2;

			backButton = NewButton("< &Back");
			nextButton = NewButton("&Next >");
			finishButton = NewButton("&Finish");
			cancelButton = NewButton("Cancel");
			finishButton.Visible = false;

			backButton.Click += new EventHandler(BackButton_Click);
			nextButton.Click += new EventHandler(NextButton_Click);
			finishButton.Click += new EventHandler(FinishButton_Click);
			cancelButton.Click += new EventHandler(CancelButton_Click);

			buttonPanel.Controls.Add(etchedLine);
			buttonPanel.Controls.Add(backButton);
			buttonPanel.Controls.Add(nextButton);
			buttonPanel.Controls.Add(finishButton);
			buttonPanel.Controls.Add(cancelButton);
			buttonPanel.Resize += new EventHandler(buttonPanel_Resize);

			Controls.Add(pagePanel);
			Controls.Add(buttonPanel);
		}

		private static Button NewButton(string text)
		{
			Button b = new Button();
			b.Text = text;
			b.Size = new Size(75, 24);
			return b;
		}

		/// <summary>
		/// Keeps the buttons at the right end of the button row: Back, Next (or Finish), Cancel.
		/// </summary>
		private void buttonPanel_Resize(object sender, EventArgs e)
		{
			int top = 12;
			cancelButton.Location = new Point(buttonPanel.Width - cancelButton.Width - 12, top);
			nextButton.Location = new Point(cancelButton.Left - nextButton.Width - 12, top);
			finishButton.Location = nextButton.Location;
			backButton.Location = new Point(nextButton.Left - backButton.Width, top);
		}

		private static void ApplyCulture(string cultureName, string regKey)
		{
			string name = cultureName;
			if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(regKey))
			{
				try
				{
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey(string.Format(@"SOFTWARE\LANDETRO\{0}\Config", regKey)))
					{
						if (key != null)
						{
							name = key.GetValue("Language") as string;
						}
					}
				}
				catch (Exception)
				{
					name = null;
				}
			}
			if (string.IsNullOrEmpty(name))
			{
				return;
			}
			try
			{
				CultureInfo culture = new CultureInfo(name);
				Thread.CurrentThread.CurrentUICulture = culture;
				Thread.CurrentThread.CurrentCulture = culture;
			}
			catch (ArgumentException)
			{
				// An unknown name leaves the current culture.
			}
		}

		/// <summary>
		/// The pages, in the order they are shown. Pages added here are put on the sheet when it
		/// loads.
		/// </summary>
		public IList Pages
		{
			get { return pages; }
		}

		public Button BackButton
		{
			get { return backButton; }
		}

		public Button NextButton
		{
			get { return nextButton; }
		}

		public Button FinishButton
		{
			get { return finishButton; }
		}

		public new Button CancelButton
		{
			get { return cancelButton; }
		}

		/// <summary>
		/// Enables exactly the given buttons. Finish takes the place of Next when it is asked for
		/// without Next.
		/// </summary>
		public void SetWizardButtons(WizardButtons buttons)
		{
			backButton.Enabled = (buttons & WizardButtons.Back) != 0;
			nextButton.Enabled = (buttons & WizardButtons.Next) != 0;
			finishButton.Enabled = (buttons & WizardButtons.Finish) != 0;
			cancelButton.Enabled = (buttons & WizardButtons.Cancel) != 0;

			bool showFinish = (buttons & WizardButtons.Finish) != 0 && (buttons & WizardButtons.Next) == 0;
			finishButton.Visible = showFinish;
			nextButton.Visible = !showFinish;
			AcceptButton = showFinish ? finishButton : nextButton;
		}

		protected override void OnLoad(EventArgs e)
		{
			foreach (WizardPage page in pages)
			{
				page.Visible = false;
				page.Dock = DockStyle.Fill;
				pagePanel.Controls.Add(page);
			}
			base.OnLoad(e);
			if (pages.Count > 0)
			{
				SetActivePage(0);
			}
		}

		/// <summary>
		/// The page now shown, or null before the sheet has loaded.
		/// </summary>
		public WizardPage ActivePage
		{
			get { return activePage; }
		}

		/// <summary>
		/// Shows the page at the index. Its SetActive handlers may cancel, which leaves the page
		/// shown before.
		/// </summary>
		public void SetActivePage(int index)
		{
			if (index < 0 || index >= pages.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			WizardPage page = (WizardPage)pages[index];
			CancelEventArgs e = new CancelEventArgs();
			page.OnSetActive(e);
			if (e.Cancel)
			{
				return;
			}
			if (activePage != null && activePage != page)
			{
				activePage.Visible = false;
			}
			activePage = page;
			page.Visible = true;
			page.BringToFront();
		}

		private int IndexOfName(string name)
		{
			for (int i = 0; i < pages.Count; i++)
			{
				if (((WizardPage)pages[i]).Name == name)
				{
					return i;
				}
			}
			return -1;
		}

		private void Move(bool forward)
		{
			if (activePage == null)
			{
				return;
			}
			WizardPageEventArgs e = new WizardPageEventArgs();
			if (forward)
			{
				activePage.OnWizardNext(e);
			}
			else
			{
				activePage.OnWizardBack(e);
			}
			if (e.Cancel)
			{
				return;
			}
			int target = -1;
			if (!string.IsNullOrEmpty(e.NewPage))
			{
				target = IndexOfName(e.NewPage);
			}
			if (target < 0)
			{
				target = pages.IndexOf(activePage) + (forward ? 1 : -1);
			}
			if (target >= 0 && target < pages.Count)
			{
				SetActivePage(target);
			}
		}

		private void BackButton_Click(object sender, EventArgs e)
		{
			Move(false);
		}

		private void NextButton_Click(object sender, EventArgs e)
		{
			Move(true);
		}

		private void FinishButton_Click(object sender, EventArgs e)
		{
			CancelEventArgs args = new CancelEventArgs();
			if (activePage != null)
			{
				activePage.OnWizardFinish(args);
			}
			if (!args.Cancel)
			{
				closingConfirmed = true;
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Cancel and the close box both ask the shown page (QueryCancel) before the sheet closes.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!closingConfirmed && activePage != null)
			{
				CancelEventArgs args = new CancelEventArgs();
				activePage.OnQueryCancel(args);
				if (args.Cancel)
				{
					e.Cancel = true;
					return;
				}
				DialogResult = DialogResult.Cancel;
			}
			closingConfirmed = true;
			base.OnFormClosing(e);
		}
	}
}

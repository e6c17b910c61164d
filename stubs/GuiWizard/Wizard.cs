// Stand-in for "Gui.Wizard", the CodeProject wizard control that eewiz2 and HashGenerator are built on.
// No package registry serves it, so this small replacement gives the members those callers use and
// behaves as a working wizard (pages, Back / Next / Finish / Cancel, page events, header and info panel).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Gui.Wizard
{
	/// <summary>
	/// The wizard control: one page shown at a time above Back / Next / Cancel. Next on the last
	/// page (or a finish page) reads Finish and closes the parent form with OK; Cancel raises
	/// CloseFromCancel and closes the form unless a handler cancels.
	/// </summary>
	public class Wizard : UserControl
	{
		private readonly PageCollection pages = new PageCollection();
		private readonly Panel buttonPanel;
		public Button btnBack;
		public Button btnNext;
		public Button btnCancel;
		private WizardPage activePage;
		private string buttonNextText = "&Next >";
		private string buttonBackText = "< &Back";
		private string buttonCancelText = "&Cancel";
		private string buttonFinishText = "&Finish";
		private CultureInfo culture = CultureInfo.CurrentUICulture;
		private bool showingFinish;

		public event CancelEventHandler CloseFromCancel;

		public Wizard()
		{
			buttonPanel = new Panel();
			buttonPanel.Dock = DockStyle.Bottom;
			buttonPanel.Height = 48;

			Label etchedLine = new Label();
			etchedLine.BorderStyle = BorderStyle.Fixed3D;
			etchedLine.Dock = DockStyle.Top;
			etchedLine.Height = 2;

			btnBack = NewButton(buttonBackText);
			btnNext = NewButton(buttonNextText);
			btnCancel = NewButton(buttonCancelText);
			btnBack.Click += new EventHandler(btnBack_Click);
			btnNext.Click += new EventHandler(btnNext_Click);
			btnCancel.Click += new EventHandler(btnCancel_Click);

			buttonPanel.Controls.Add(etchedLine);
			buttonPanel.Controls.Add(btnBack);
			buttonPanel.Controls.Add(btnNext);
			buttonPanel.Controls.Add(btnCancel);
			buttonPanel.Resize += new EventHandler(buttonPanel_Resize);
			Controls.Add(buttonPanel);
			Dock = DockStyle.Fill;
		}

		private static Button NewButton(string text)
		{
			Button b = new Button();
			b.Text = text;
			b.Size = new Size(75, 23);
			b.FlatStyle = FlatStyle.System;
			return b;
		}

		private void buttonPanel_Resize(object sender, EventArgs e)
		{
			int top = 14;
			btnCancel.Location = new Point(buttonPanel.Width - btnCancel.Width - 12, top);
			btnNext.Location = new Point(btnCancel.Left - btnNext.Width - 12, top);
			btnBack.Location = new Point(btnNext.Left - btnBack.Width, top);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public PageCollection Pages
		{
			get { return pages; }
		}

		public Button BackButton
		{
			get { return btnBack; }
		}

		public Button NextButton
		{
			get { return btnNext; }
		}

		public Button CancelButton
		{
			get { return btnCancel; }
		}

		public bool NextEnabled
		{
			get { return btnNext.Enabled; }
			set { btnNext.Enabled = value; }
		}

		public bool BackEnabled
		{
			get { return btnBack.Enabled; }
			set { btnBack.Enabled = value; }
		}

		public bool CancelEnabled
		{
			get { return btnCancel.Enabled; }
			set { btnCancel.Enabled = value; }
		}

		public string ButtonNextText
		{
			get { return buttonNextText; }
			set
			{
				buttonNextText = value;
				if (!showingFinish)
				{
					btnNext.Text = value;
				}
			}
		}

		public string ButtonBackText
		{
			get { return buttonBackText; }
			set { buttonBackText = value; btnBack.Text = value; }
		}

		public string ButtonCancelText
		{
			get { return buttonCancelText; }
			set { buttonCancelText = value; btnCancel.Text = value; }
		}

		public string ButtonFinishText
		{
			get { return buttonFinishText; }
			set
			{
				buttonFinishText = value;
				if (showingFinish)
				{
					btnNext.Text = value;
				}
			}
		}

		/// <summary>
		/// The culture the wizard's texts are meant for; the caller sets the button texts.
		/// </summary>
		public CultureInfo Culture
		{
			get { return culture; }
			set { culture = value; }
		}

		/// <summary>
		/// The page now shown.
		/// </summary>
		public WizardPage Page
		{
			get { return activePage; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			foreach (WizardPage page in pages)
			{
				if (!Controls.Contains(page))
				{
					Controls.Add(page);
				}
				page.Visible = false;
				page.Dock = DockStyle.Fill;
			}
			buttonPanel_Resize(this, EventArgs.Empty);
			if (pages.Count > 0 && activePage == null)
			{
				Activate(pages[0]);
				pages[0].OnShowFromNext(this);
			}
		}

		private bool IsLast(WizardPage page)
		{
			return page.IsFinishPage || pages.IndexOf(page) == pages.Count - 1;
		}

		/// <summary>
		/// On the last page the Next button reads Finish; leaving it brings back the Next text
		/// (whatever the caller last gave the button).
		/// </summary>
		private void UpdateButtons()
		{
			bool last = activePage != null && IsLast(activePage);
			if (last && !showingFinish)
			{
				buttonNextText = btnNext.Text;
				btnNext.Text = buttonFinishText;
				showingFinish = true;
			}
			else if (!last && showingFinish)
			{
				btnNext.Text = buttonNextText;
				showingFinish = false;
			}
			btnBack.Enabled = activePage != null && pages.IndexOf(activePage) > 0;
		}

		private void Activate(WizardPage page)
		{
			if (activePage != null && activePage != page)
			{
				activePage.Visible = false;
			}
			activePage = page;
			page.Visible = true;
			page.BringToFront();
			btnNext.Enabled = true;
			UpdateButtons();
		}

		/// <summary>
		/// Leaves the shown page forward: on the last page the form closes; otherwise
		/// CloseFromNext may pick another page (or keep this one) before it is shown.
		/// </summary>
		public void Next()
		{
			if (activePage == null)
			{
				return;
			}
			if (IsLast(activePage))
			{
				Form form = FindForm();
				if (form != null)
				{
					form.DialogResult = DialogResult.OK;
					form.Close();
				}
				return;
			}
			PageEventArgs e = new PageEventArgs(pages[pages.IndexOf(activePage) + 1]);
			activePage.OnCloseFromNext(this, e);
			if (e.Page == null || e.Page == activePage)
			{
				return;
			}
			NextTo(e.Page);
		}

		/// <summary>
		/// Leaves the shown page backward; CloseFromBack may pick another page (or keep this one).
		/// </summary>
		public void Back()
		{
			if (activePage == null || pages.IndexOf(activePage) <= 0)
			{
				return;
			}
			PageEventArgs e = new PageEventArgs(pages[pages.IndexOf(activePage) - 1]);
			activePage.OnCloseFromBack(this, e);
			if (e.Page == null || e.Page == activePage)
			{
				return;
			}
			BackTo(e.Page);
		}

		/// <summary>
		/// Shows the page as reached going forward, without asking the page now shown.
		/// </summary>
		public void NextTo(WizardPage page)
		{
			Activate(page);
			page.OnShowFromNext(this);
		}

		/// <summary>
		/// Shows the page as reached going back, without asking the page now shown.
		/// </summary>
		public void BackTo(WizardPage page)
		{
			Activate(page);
			page.OnShowFromBack(this);
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			Next();
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			Back();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			CancelEventArgs args = new CancelEventArgs();
			if (CloseFromCancel != null)
			{
				CloseFromCancel(this, args);
			}
			if (!args.Cancel)
			{
				Form form = FindForm();
				if (form != null)
				{
					form.DialogResult = DialogResult.Cancel;
					form.Close();
				}
			}
		}
	}
}

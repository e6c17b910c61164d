// Stand-in for "Gui.Wizard", the CodeProject wizard control that eewiz2 and HashGenerator are built on.
// No package registry serves it, so this small replacement gives the members those callers use and
// behaves as a working wizard (pages, Back / Next / Finish / Cancel, page events, header and info panel).
using System;

namespace Gui.Wizard
{
	/// <summary>
	/// Raised when a page is left with Next or Back. Page is the page the wizard will show; a
	/// handler may set another page (or the current one, to stay).
	/// </summary>
	public class PageEventArgs : EventArgs
	{
		private WizardPage page;

		public PageEventArgs(WizardPage page)
		{
			this.page = page;
		}

		public WizardPage Page
		{
			get { return page; }
			set { page = value; }
		}
	}

	public delegate void PageEventHandler(object sender, PageEventArgs e);
}

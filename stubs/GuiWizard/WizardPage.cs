// Stand-in for "Gui.Wizard", the CodeProject wizard control that eewiz2 and HashGenerator are built on.
// No package registry serves it, so this small replacement gives the members those callers use and
// behaves as a working wizard (pages, Back / Next / Finish / Cancel, page events, header and info panel).
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Gui.Wizard
{
	/// <summary>
	/// One page of a Wizard. ShowFromNext / ShowFromBack are raised when it is shown going forward
	/// or back, CloseFromNext / CloseFromBack when it is left.
	/// </summary>
	public class WizardPage : Panel
	{
		private bool isFinishPage;

		public event EventHandler ShowFromNext;
		public event EventHandler ShowFromBack;
		public event PageEventHandler CloseFromNext;
		public event PageEventHandler CloseFromBack;

		/// <summary>
		/// On a finish page the Next button reads Finish and closes the form.
		/// </summary>
		[DefaultValue(false)]
		public bool IsFinishPage
		{
			get { return isFinishPage; }
			set { isFinishPage = value; }
		}

		internal void OnShowFromNext(Wizard wizard)
		{
			if (ShowFromNext != null)
			{
				ShowFromNext(wizard, EventArgs.Empty);
			}
		}

		internal void OnShowFromBack(Wizard wizard)
		{
			if (ShowFromBack != null)
			{
				ShowFromBack(wizard, EventArgs.Empty);
			}
		}

		internal void OnCloseFromNext(Wizard wizard, PageEventArgs e)
		{
			if (CloseFromNext != null)
			{
				CloseFromNext(wizard, e);
			}
		}

		internal void OnCloseFromBack(Wizard wizard, PageEventArgs e)
		{
			if (CloseFromBack != null)
			{
				CloseFromBack(wizard, e);
			}
		}
	}
}

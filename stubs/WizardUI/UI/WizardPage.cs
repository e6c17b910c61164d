// Stand-in for the "Wizard.UI" / "Wizard.Controls" wizard framework (a CodeProject library that the
// Troubleshooter and ProductSpecific pages are built on). No package registry serves it, so this small
// replacement gives the members those callers use and behaves as a working wizard.
using System.ComponentModel;
using System.Windows.Forms;

namespace Wizard.UI
{
	/// <summary>
	/// One page of a WizardSheet. The sheet raises SetActive when the page is shown, WizardNext /
	/// WizardBack when the user leaves it, WizardFinish on Finish and QueryCancel on Cancel.
	/// </summary>
	public class WizardPage : UserControl
	{
		public event CancelEventHandler SetActive;
		public event WizardPageEventHandler WizardNext;
		public event WizardPageEventHandler WizardBack;
		public event CancelEventHandler WizardFinish;
		public event CancelEventHandler QueryCancel;

		public WizardPage()
		{
			Size = new System.Drawing.Size(496, 320);
		}

		/// <summary>
		/// The sheet this page is shown in, or null while it is not on one.
		/// </summary>
		protected WizardSheet GetWizard()
		{
			Control c = Parent;
			while (c != null && !(c is WizardSheet))
			{
				c = c.Parent;
			}
			return (WizardSheet)c;
		}

		protected void SetWizardButtons(WizardButtons buttons)
		{
			WizardSheet sheet = GetWizard();
			if (sheet != null)
			{
				sheet.SetWizardButtons(buttons);
			}
		}

		protected internal virtual void OnSetActive(CancelEventArgs e)
		{
			if (SetActive != null)
			{
				SetActive(this, e);
			}
		}

		protected internal virtual void OnWizardNext(WizardPageEventArgs e)
		{
			if (WizardNext != null)
			{
				WizardNext(this, e);
			}
		}

		protected internal virtual void OnWizardBack(WizardPageEventArgs e)
		{
			if (WizardBack != null)
			{
				WizardBack(this, e);
			}
		}

		protected internal virtual void OnWizardFinish(CancelEventArgs e)
		{
			if (WizardFinish != null)
			{
				WizardFinish(this, e);
			}
		}

		protected internal virtual void OnQueryCancel(CancelEventArgs e)
		{
			if (QueryCancel != null)
			{
				QueryCancel(this, e);
			}
		}
	}
}

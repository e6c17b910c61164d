// Stand-in for the "Wizard.UI" / "Wizard.Controls" wizard framework (a CodeProject library that the
// Troubleshooter and ProductSpecific pages are built on). No package registry serves it, so this small
// replacement gives the members those callers use and behaves as a working wizard.
using System.Windows.Forms;
using Wizard.Controls;

namespace Wizard.UI
{
	/// <summary>
	/// A welcome or completion page: a graphic sidebar down the left side.
	/// </summary>
	public class ExternalWizardPage : WizardPage
	{
		protected WizardSidebar wizardSidebar1;

		public ExternalWizardPage()
		{
			wizardSidebar1 = new WizardSidebar();
			wizardSidebar1.Dock = DockStyle.Left;
			Controls.Add(wizardSidebar1);
		}
	}
}

// Stand-in for the "Wizard.UI" / "Wizard.Controls" wizard framework (a CodeProject library that the
// Troubleshooter and ProductSpecific pages are built on). No package registry serves it, so this small
// replacement gives the members those callers use and behaves as a working wizard.
using System.Windows.Forms;
using Wizard.Controls;

namespace Wizard.UI
{
	/// <summary>
	/// An inner page: a banner with title, subtitle and logo across the top. OutputInformation is
	/// the page's answers as report text (the Troubleshooter writes every inner page's text into
	/// its report).
	/// </summary>
	public class InternalWizardPage : WizardPage
	{
		protected WizardBanner wizardBanner1;
		private string outputInformation = string.Empty;

		public InternalWizardPage()
		{
			wizardBanner1 = new WizardBanner();
			wizardBanner1.Dock = DockStyle.Top;
			Controls.Add(wizardBanner1);
		}

		public string OutputInformation
		{
			get { return outputInformation; }
			set { outputInformation = value ?? string.Empty; }
		}
	}
}

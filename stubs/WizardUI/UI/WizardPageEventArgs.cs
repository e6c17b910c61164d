// Stand-in for the "Wizard.UI" / "Wizard.Controls" wizard framework (a CodeProject library that the
// Troubleshooter and ProductSpecific pages are built on). No package registry serves it, so this small
// replacement gives the members those callers use and behaves as a working wizard.
using System.ComponentModel;

namespace Wizard.UI
{
	/// <summary>
	/// Raised when the user leaves a page with Back or Next. Cancel keeps the page; NewPage names
	/// (by control Name) another page to go to instead of the neighbour.
	/// </summary>
	public class WizardPageEventArgs : CancelEventArgs
	{
		private string newPage;

		public string NewPage
		{
			get { return newPage; }
			set { newPage = value; }
		}
	}

	public delegate void WizardPageEventHandler(object sender, WizardPageEventArgs e);
}

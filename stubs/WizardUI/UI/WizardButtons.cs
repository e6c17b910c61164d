// Stand-in for the "Wizard.UI" / "Wizard.Controls" wizard framework (a CodeProject library that the
// Troubleshooter and ProductSpecific pages are built on). No package registry serves it, so this small
// replacement gives the members those callers use and behaves as a working wizard.
using System;

namespace Wizard.UI
{
	/// <summary>
	/// The buttons a page lets the user press; the sheet enables exactly these.
	/// </summary>
	[Flags]
	public enum WizardButtons
	{
		None = 0,
		Back = 1,
		Next = 2,
		Finish = 4,
		Cancel = 8
	}
}

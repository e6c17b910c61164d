// Stand-in for "Gui.Wizard", the CodeProject wizard control that eewiz2 and HashGenerator are built on.
// No package registry serves it, so this small replacement gives the members those callers use and
// behaves as a working wizard (pages, Back / Next / Finish / Cancel, page events, header and info panel).
using System.Collections.Generic;

namespace Gui.Wizard
{
	/// <summary>
	/// The pages of a wizard in the order they are walked.
	/// </summary>
	public class PageCollection : List<WizardPage>
	{
	}
}

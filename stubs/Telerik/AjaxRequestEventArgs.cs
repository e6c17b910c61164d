// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;

namespace Telerik.WebControls
{
	/// <summary>AjaxRequest: the argument the client passed to AjaxRequest(argument).</summary>
	public class AjaxRequestEventArgs : EventArgs
	{
		public AjaxRequestEventArgs(string argument)
		{
			Argument = argument ?? "";
		}

		public string Argument { get; private set; }
	}

	public delegate void AjaxRequestEventHandler(object sender, AjaxRequestEventArgs e);
}

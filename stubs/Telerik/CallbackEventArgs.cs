// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;

namespace Telerik.WebControls
{
	/// <summary>Callback: the event name and argument the client passed to MakeCallback(event, argument).</summary>
	public class CallbackEventArgs : EventArgs
	{
		public CallbackEventArgs(string callbackEvent, string args)
		{
			CallbackEvent = callbackEvent ?? "";
			Args = args ?? "";
		}

		public string CallbackEvent { get; private set; }

		public string Args { get; private set; }
	}

	public delegate void CallbackEventHandler(object sender, CallbackEventArgs e);
}

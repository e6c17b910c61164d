// Stand-in for the Telerik RadControls "classic" library (Telerik.WebControls), which can't be had: it is a
// discontinued commercial product that no package registry serves. This small replacement gives the members
// the web application calls, built over System.Web controls and rendering plain working HTML.
using System;

namespace Telerik.WebControls
{
	/// <summary>Sort order for RadComboBox.Sort and SortItems.</summary>
	public enum RadComboBoxSort
	{
		None,
		Ascending,
		Descending
	}

	/// <summary>Raised on postback when the chosen item differs from the one rendered.</summary>
	public class RadComboBoxSelectedIndexChangedEventArgs : EventArgs
	{
		public RadComboBoxSelectedIndexChangedEventArgs(string text, string oldText, string value, string oldValue)
		{
			Text = text;
			OldText = oldText;
			Value = value;
			OldValue = oldValue;
		}

		public string Text { get; private set; }
		public string OldText { get; private set; }
		public string Value { get; private set; }
		public string OldValue { get; private set; }
	}

	public delegate void RadComboBoxSelectedIndexChangedEventHandler(object o, RadComboBoxSelectedIndexChangedEventArgs e);

	/// <summary>
	/// Raised by a load-on-demand request (query string rcbID = the combo's ID, text = what the user
	/// typed). The handler fills the combo's Items; Message is shown under the list.
	/// </summary>
	public class RadComboBoxItemsRequestedEventArgs : EventArgs
	{
		public RadComboBoxItemsRequestedEventArgs(string text, int numberOfItems)
		{
			Text = text ?? "";
			NumberOfItems = numberOfItems;
			Message = "";
		}

		public string Text { get; private set; }

		/// <summary>How many items the client already shows (for "more results" paging).</summary>
		public int NumberOfItems { get; private set; }

		public string Message { get; set; }

		public bool EndOfItems { get; set; }
	}

	public delegate void RadComboBoxItemsRequestedEventHandler(object o, RadComboBoxItemsRequestedEventArgs e);
}

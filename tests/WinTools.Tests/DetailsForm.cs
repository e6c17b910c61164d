using System.Windows.Forms;

namespace WinTools.Tests
{
	/// <summary>
	/// A form whose details label is not made yet, so its field holds null; its resources (DetailsForm.resx) give
	/// button1 another text.
	/// </summary>
	public class DetailsForm : Form
	{
		private Button button1;
		private Label detailsLabel = null;

		public DetailsForm()
		{
			button1 = new Button();
			button1.Text = "Designer";
			Controls.Add(button1);
		}

		public Button Button1
		{
			get { return button1; }
		}
	}
}

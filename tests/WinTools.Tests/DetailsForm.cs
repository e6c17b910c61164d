using System.Windows.Forms;

namespace WinTools.Tests
{
	/// <summary>
	/// A form whose details label is made only when the details are first shown, so a new form holds null there; its
	/// resources (DetailsForm.resx) give button1 another text.
	/// </summary>
	public class DetailsForm : Form
	{
		private Button button1;
		private Label detailsLabel;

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

		public void ShowDetails()
		{
			if (detailsLabel == null)
			{
				detailsLabel = new Label();
				Controls.Add(detailsLabel);
			}
		}
	}
}

using System.Drawing;
using System.Windows.Forms;

namespace WinTools.Tests
{
	/// <summary>
	/// A form whose resources (LocalizedForm.resx) give button1 another text and position.
	/// </summary>
	public class LocalizedForm : Form
	{
		private Button button1;

		public LocalizedForm()
		{
			button1 = new Button();
			button1.Text = "Designer";
			button1.Location = new Point(10, 10);
			Controls.Add(button1);
			Text = "Designer form";
		}

		public Button Button1
		{
			get { return button1; }
		}
	}
}

// Stand-in for the "Wizard.UI" / "Wizard.Controls" wizard framework (a CodeProject library that the
// Troubleshooter and ProductSpecific pages are built on). No package registry serves it, so this small
// replacement gives the members those callers use and behaves as a working wizard.
using System.Drawing;
using System.Windows.Forms;

namespace Wizard.Controls
{
	/// <summary>
	/// The graphic strip down the left of a welcome or completion page.
	/// </summary>
	public class WizardSidebar : UserControl
	{
		private Image sidebarGraphic;

		public WizardSidebar()
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
			BackColor = Color.FromArgb(0, 51, 153);
			Width = 164;
		}

		public Image SidebarGraphic
		{
			get { return sidebarGraphic; }
			set { sidebarGraphic = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (sidebarGraphic != null)
			{
				e.Graphics.DrawImage(sidebarGraphic, new Rectangle(0, 0, Width, Height));
			}
		}
	}
}

// Stand-in for the "Wizard.UI" / "Wizard.Controls" wizard framework (a CodeProject library that the
// Troubleshooter and ProductSpecific pages are built on). No package registry serves it, so this small
// replacement gives the members those callers use and behaves as a working wizard.
using System.Drawing;
using System.Windows.Forms;

namespace Wizard.Controls
{
	/// <summary>
	/// The white band across the top of an inner page: bold title, indented subtitle, logo on the
	/// right and an etched line below.
	/// </summary>
	public class WizardBanner : UserControl
	{
		private string title = "Title";
		private string subtitle = "Subtitle";
		private Image logoGraphic;

		public WizardBanner()
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
			BackColor = Color.White;
			Height = 64;
		}

		public string Title
		{
			get { return title; }
			set { title = value; Invalidate(); }
		}

		public string Subtitle
		{
			get { return subtitle; }
			set { subtitle = value; Invalidate(); }
		}

		public Image LogoGraphic
		{
			get { return logoGraphic; }
			set { logoGraphic = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			int textRight = Width - 8;
			if (logoGraphic != null)
			{
				int size = Height - 12;
				Rectangle logo = new Rectangle(Width - size - 8, 6, size, size);
				g.DrawImage(logoGraphic, logo);
				textRight = logo.Left - 8;
			}
			using (Font bold = new Font(Font, FontStyle.Bold))
			{
				g.DrawString(title ?? string.Empty, bold, Brushes.Black, new RectangleF(16, 8, textRight - 16, 18));
			}
			g.DrawString(subtitle ?? string.Empty, Font, Brushes.Black, new RectangleF(32, 28, textRight - 32, Height - 32));
			ControlPaint.DrawBorder3D(g, 0, Height - 2, Width, 2, Border3DStyle.Etched, Border3DSide.Top);
		}
	}
}

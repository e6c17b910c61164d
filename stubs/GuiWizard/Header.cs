// Stand-in for "Gui.Wizard", the CodeProject wizard control that eewiz2 and HashGenerator are built on.
// No package registry serves it, so this small replacement gives the members those callers use and
// behaves as a working wizard (pages, Back / Next / Finish / Cancel, page events, header and info panel).
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Gui.Wizard
{
	/// <summary>
	/// The band across the top of an inner page: bold title, indented description, image on the
	/// right and an etched line below.
	/// </summary>
	public class Header : UserControl
	{
		private string title = string.Empty;
		private string description = string.Empty;
		private Image image;

		public Header()
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
			Dock = DockStyle.Top;
			Height = 64;
		}

		public string Title
		{
			get { return title; }
			set { title = value; Invalidate(); }
		}

		public string Description
		{
			get { return description; }
			set { description = value; Invalidate(); }
		}

		[DefaultValue(null)]
		public Image Image
		{
			get { return image; }
			set { image = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			int textRight = Width - 8;
			if (image != null)
			{
				int size = Height - 12;
				Rectangle r = new Rectangle(Width - size - 8, 6, size, size);
				g.DrawImage(image, r);
				textRight = r.Left - 8;
			}
			using (Font bold = new Font(Font, FontStyle.Bold))
			{
				g.DrawString(title ?? string.Empty, bold, SystemBrushes.ControlText, new RectangleF(12, 8, textRight - 12, 18));
			}
			g.DrawString(description ?? string.Empty, Font, SystemBrushes.ControlText, new RectangleF(24, 28, textRight - 24, Height - 32));
			ControlPaint.DrawBorder3D(g, 0, Height - 2, Width, 2, Border3DStyle.Etched, Border3DSide.Top);
		}
	}
}

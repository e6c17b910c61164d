// Stand-in for "Gui.Wizard", the CodeProject wizard control that eewiz2 and HashGenerator are built on.
// No package registry serves it, so this small replacement gives the members those callers use and
// behaves as a working wizard (pages, Back / Next / Finish / Cancel, page events, header and info panel).
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Gui.Wizard
{
	/// <summary>
	/// The welcome / finish page body: an image strip on the left and a large page title; the
	/// caller's own controls go to the right of the strip.
	/// </summary>
	public class InfoContainer : UserControl
	{
		private const int StripWidth = 164;
		private string pageTitle = string.Empty;
		private Image image;

		public InfoContainer()
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
			Dock = DockStyle.Fill;
			BackColor = Color.White;
		}

		public string PageTitle
		{
			get { return pageTitle; }
			set { pageTitle = value; Invalidate(); }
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
			Rectangle strip = new Rectangle(0, 0, StripWidth, Height);
			if (image != null)
			{
				g.DrawImage(image, strip);
			}
			else
			{
				using (Brush b = new SolidBrush(Color.FromArgb(0, 51, 153)))
				{
					g.FillRectangle(b, strip);
				}
			}
			using (Font big = new Font(Font.FontFamily, 12F, FontStyle.Bold))
			{
				g.DrawString(pageTitle ?? string.Empty, big, Brushes.Black, new RectangleF(StripWidth + 12, 12, Width - StripWidth - 24, 60));
			}
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// A page flipper: "Page:" text, first / previous buttons, the page numbers around the current
    /// one, next / last buttons. Choosing another page raises PageFlipped.
    /// </summary>
    public class PageNavigator : UserControl
    {
        /// <summary>
        /// Where the buttons sit in the control.
        /// </summary>
        public enum JustificationEnum
        {
            Left,
            Center,
            Right
        }

        public delegate void PageFlippedEventHandler(object sender, PageNavigationArgs e);

        /// <summary>
        /// Raised when the user chooses another page.
        /// </summary>
        public event PageFlippedEventHandler PageFlipped;

        private const int SHOWN_PAGES = 9;

        private FlowLayoutPanel flow;
        private Label lblPage;
        private int pages = 1;
        private int currentPage = 1;
        private JustificationEnum justification = JustificationEnum.Left;

        public PageNavigator()
        {
            flow = new FlowLayoutPanel();
            flow.Dock = DockStyle.Fill;
            flow.WrapContents = false;
            flow.AutoSize = false;
            lblPage = new Label();
            lblPage.AutoSize = true;
            lblPage.Margin = new Padding(3, 6, 3, 0);
            lblPage.Text = "Page:";
            Controls.Add(flow);
            Size = new Size(420, 28);
            Build();
        }

        /// <summary>
        /// The number of pages; setting it keeps the current page within range.
        /// </summary>
        public int Pages
        {
            get { return pages; }
            set
            {
                pages = value < 1 ? 1 : value;
                if (currentPage > pages)
                    currentPage = pages;
                Build();
            }
        }

        /// <summary>
        /// The text before the page numbers.
        /// </summary>
        public string PageText
        {
            get { return lblPage.Text; }
            set { lblPage.Text = value; }
        }

        public JustificationEnum Justification
        {
            get { return justification; }
            set
            {
                justification = value;
                flow.FlowDirection = value == JustificationEnum.Right ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            }
        }

        public int CurrentPage
        {
            get { return currentPage; }
        }

        /// <summary>
        /// Goes back to the first page without raising PageFlipped.
        /// </summary>
        public void SetStartPage()
        {
            currentPage = 1;
            Build();
        }

        public void setFocus()
        {
            foreach (Control c in flow.Controls)
            {
                if (c is Button && c.Enabled)
                {
                    c.Focus();
                    return;
                }
            }
        }

        private void Build()
        {
            flow.SuspendLayout();
            flow.Controls.Clear();
            flow.Controls.Add(lblPage);
            AddButton("<<", 1, currentPage > 1);
            AddButton("<", currentPage - 1, currentPage > 1);
            int first = Math.Max(1, currentPage - SHOWN_PAGES / 2);
            int last = Math.Min(pages, first + SHOWN_PAGES - 1);
            first = Math.Max(1, Math.Min(first, last - SHOWN_PAGES + 1));
            for (int i = first; i <= last; i++)
            {
                Button b = AddButton(i.ToString(), i, i != currentPage);
                if (i == currentPage)
                    b.Font = new Font(b.Font, FontStyle.Bold);
            }
            AddButton(">", currentPage + 1, currentPage < pages);
            AddButton(">>", pages, currentPage < pages);
            flow.ResumeLayout();
        }

        private Button AddButton(string text, int page, bool enabled)
        {
            Button b = new Button();
            b.Text = text;
            b.Tag = page;
            b.Enabled = enabled;
            b.AutoSize = true;
            b.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            b.MinimumSize = new Size(24, 22);
            b.Margin = new Padding(1, 2, 1, 0);
            b.FlatStyle = FlatStyle.Flat;
            b.Click += new EventHandler(PageButton_Click);
            flow.Controls.Add(b);
            return b;
        }

        private void PageButton_Click(object sender, EventArgs e)
        {
            int page = (int)((Button)sender).Tag;
            if (page < 1 || page > pages || page == currentPage)
                return;
            currentPage = page;
            Build();
            if (PageFlipped != null)
                PageFlipped(this, new PageNavigationArgs(currentPage));
        }
    }
}

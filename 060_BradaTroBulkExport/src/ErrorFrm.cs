using System;
using System.Drawing;
using System.Windows.Forms;

namespace BradaTroBulkExport
{
    /// <summary>
    /// The tool's message dialog: a description, optional details behind Show Details, OK and,
    /// when Cancel is set, a Cancel button (then it asks a question: OK or Cancel).
    /// </summary>
    public class ErrorFrm : Form
    {
        private Label lblDescription;
        private TextBox txtDetails;
        private Button btnDetails;
        private Button btnOk;
        private Button btnCancel;
        private PictureBox picIcon;

        public ErrorFrm()
        {
            InitializeComponent();
        }

        public ErrorFrm(string title)
            : this()
        {
            Text = title;
        }

        /// <summary>
        /// The message shown in the dialog.
        /// </summary>
        public string Description
        {
            get { return lblDescription.Text; }
            set { lblDescription.Text = value; }
        }

        /// <summary>
        /// Further details (the error's message); with none the Show Details button is hidden.
        /// </summary>
        public string Details
        {
            get { return txtDetails.Text; }
            set
            {
                txtDetails.Text = value;
                btnDetails.Visible = !string.IsNullOrEmpty(value);
            }
        }

        /// <summary>
        /// Shows the Cancel button, making the dialog a question.
        /// </summary>
        public bool Cancel
        {
            get { return btnCancel.Visible; }
            set
            {
                btnCancel.Visible = value;
                picIcon.Image = value ? SystemIcons.Question.ToBitmap() : SystemIcons.Error.ToBitmap();
            }
        }

        private void btnDetails_Click(object sender, EventArgs e)
        {
            bool show = !txtDetails.Visible;
            txtDetails.Visible = show;
            btnDetails.Text = show ? Properties.Resources.HideDetails : Properties.Resources.ShowDetails;
            ClientSize = new Size(ClientSize.Width, show ? 250 : 130);
        }

        private void InitializeComponent()
        {
            this.picIcon = new PictureBox();
            this.lblDescription = new Label();
            this.txtDetails = new TextBox();
            this.btnDetails = new Button();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.picIcon.Location = new Point(12, 12);
            this.picIcon.Size = new Size(32, 32);
            this.picIcon.Image = SystemIcons.Error.ToBitmap();
            this.lblDescription.Location = new Point(56, 12);
            this.lblDescription.Size = new Size(316, 64);
            this.lblDescription.Name = "lblDescription";
            this.btnDetails.Location = new Point(12, 92);
            this.btnDetails.Size = new Size(100, 23);
            this.btnDetails.Name = "btnDetails";
            this.btnDetails.Text = Properties.Resources.ShowDetails;
            this.btnDetails.Visible = false;
            this.btnDetails.Click += new EventHandler(this.btnDetails_Click);
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(216, 92);
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.Name = "btnOk";
            this.btnOk.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(297, 92);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Visible = false;
            this.txtDetails.Location = new Point(12, 128);
            this.txtDetails.Size = new Size(360, 110);
            this.txtDetails.Multiline = true;
            this.txtDetails.ReadOnly = true;
            this.txtDetails.ScrollBars = ScrollBars.Vertical;
            this.txtDetails.Visible = false;
            this.txtDetails.Name = "txtDetails";
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(384, 130);
            this.Controls.Add(this.picIcon);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.btnDetails);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.txtDetails);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Name = "ErrorFrm";
            this.Text = Properties.Resources.Error;
            this.ResumeLayout(false);
        }
    }
}

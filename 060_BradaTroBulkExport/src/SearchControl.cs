using System;
using System.Drawing;
using System.Windows.Forms;
using BradaTroBulkExport.BradatroSearchSvc;

namespace BradaTroBulkExport
{
    /// <summary>
    /// One search clause of EmailFrm: a field (subject, sender, recipients, body, sent or received
    /// date, size, folder), for dates and sizes an operator, and the value. Enter in the value
    /// raises Search. The clause is read as Field (a text query), RangeField (a date or size
    /// range, in ticks or bytes) or FolderField (a folder path, "\*" at its end taking subfolders).
    /// </summary>
    public class SearchControl : UserControl
    {
        public delegate void SearchEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised when Enter is pressed in the clause.
        /// </summary>
        public event SearchEventHandler Search;

        private enum ClauseType { Subject, Sender, Recipients, Body, SentDate, ReceivedDate, Size, Folder }

        private ComboBox cmbField;
        private ComboBox cmbOperator;
        private TextBox txtValue;
        private DateTimePicker dtpValue;
        private NumericUpDown numValue;
        private Connection serviceConn;
        private EmailFrm emailFrmParent;

        public SearchControl()
        {
            InitializeComponent();
        }

        public Connection ServiceConn
        {
            get { return serviceConn; }
            set { serviceConn = value; }
        }

        public EmailFrm EmailFrmParent
        {
            get { return emailFrmParent; }
            set { emailFrmParent = value; }
        }

        private ClauseType Clause
        {
            get { return cmbField.SelectedIndex < 0 ? ClauseType.Subject : (ClauseType)cmbField.SelectedIndex; }
        }

        /// <summary>
        /// The text clause (subject, sender, recipients, body), or null.
        /// </summary>
        public FieldOpt Field
        {
            get
            {
                string fieldName;
                switch (Clause)
                {
                    case ClauseType.Subject: fieldName = "subject"; break;
                    case ClauseType.Sender: fieldName = "sender"; break;
                    case ClauseType.Recipients: fieldName = "to"; break;
                    case ClauseType.Body: fieldName = "body"; break;
                    default: return null;
                }
                if (txtValue.Text.Trim().Length == 0)
                    return null;
                FieldOpt opt = new FieldOpt();
                opt.fieldname = fieldName;
                opt.query = txtValue.Text.Trim();
                opt.boolop = booleanflag_t.AND;
                return opt;
            }
        }

        /// <summary>
        /// The date clause (whole days, in ticks) or size clause (KB, in bytes), or null.
        /// </summary>
        public RangeFieldOpt RangeField
        {
            get
            {
                RangeFieldOpt opt = new RangeFieldOpt();
                opt.boolop = booleanflag_t.AND;
                bool exactly = cmbOperator.SelectedIndex <= 0;
                switch (Clause)
                {
                    case ClauseType.SentDate:
                    case ClauseType.ReceivedDate:
                        opt.fieldname = Clause == ClauseType.SentDate ? "sentdate" : "recvdate";
                        DateTime day = dtpValue.Value.Date;
                        if (exactly)
                        {
                            opt.start = day.Ticks;
                            opt.end = day.AddDays(1).AddMilliseconds(-1).Ticks;
                        }
                        else
                        {
                            opt.start = day.AddDays(1).Ticks;
                            opt.end = DateTime.MaxValue.Ticks;
                        }
                        return opt;
                    case ClauseType.Size:
                        opt.fieldname = "msgsize";
                        long from = (long)Math.Round((long)numValue.Value * 1024.0 - 512, MidpointRounding.AwayFromZero);
                        long to = (long)Math.Round((long)numValue.Value * 1024.0 + 511, MidpointRounding.AwayFromZero);
                        if (exactly)
                        {
                            opt.start = Math.Max(0, from);
                            opt.end = to;
                        }
                        else
                        {
                            opt.start = to + 1;
                            opt.end = int.MaxValue;
                        }
                        return opt;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// The folder clause, or null.
        /// </summary>
        public FolderOpt FolderField
        {
            get
            {
                if (Clause != ClauseType.Folder || txtValue.Text.Trim().Length == 0)
                    return null;
                string path = txtValue.Text.Trim();
                FolderOpt opt = new FolderOpt();
                opt.boolSearchSubFolders = path.EndsWith("\\*");
                opt.strFolderPath = opt.boolSearchSubFolders ? path.Substring(0, path.Length - 2) : path;
                return opt;
            }
        }

        /// <summary>
        /// Clears the clause; enabled says whether it may be edited straight away.
        /// </summary>
        public void SetDefaults(bool enabled)
        {
            txtValue.Text = string.Empty;
            dtpValue.Value = DateTime.Today;
            numValue.Value = 0;
            if (cmbField.Items.Count > 0)
                cmbField.SelectedIndex = 0;
            Enabled = true;
            cmbField.Enabled = enabled || cmbField.Items.Count > 0;
        }

        /// <summary>
        /// Fills the field list (localized) and shows the value editor of the first field.
        /// </summary>
        public void PopulateClauseTypes()
        {
            int selected = cmbField.SelectedIndex;
            cmbField.Items.Clear();
            cmbField.Items.AddRange(new object[] {
                Properties.Resources.Subject, Properties.Resources.Sender, Properties.Resources.Recipients, "Body",
                Properties.Resources.SentDate, Properties.Resources.ReceivedDate, Properties.Resources.size, "Folder" });
            cmbField.SelectedIndex = selected < 0 ? 0 : selected;
            if (emailFrmParent != null)
            {
                emailFrmParent.addBtn_clickEnd();
            }
        }

        public void SetFocus()
        {
            Control editor = txtValue.Visible ? (Control)txtValue : dtpValue.Visible ? (Control)dtpValue : numValue;
            editor.Focus();
        }

        private void cmbField_SelectedIndexChanged(object sender, EventArgs e)
        {
            ClauseType clause = Clause;
            bool date = clause == ClauseType.SentDate || clause == ClauseType.ReceivedDate;
            bool size = clause == ClauseType.Size;
            txtValue.Visible = !date && !size;
            dtpValue.Visible = date;
            numValue.Visible = size;
            cmbOperator.Items.Clear();
            if (date)
                cmbOperator.Items.AddRange(new object[] { Properties.Resources.IsExactly, Properties.Resources.IsAfter });
            else if (size)
                cmbOperator.Items.AddRange(new object[] { Properties.Resources.IsExactly, Properties.Resources.IsGreaterThan });
            cmbOperator.Visible = date || size;
            if (cmbOperator.Items.Count > 0)
                cmbOperator.SelectedIndex = 0;
            Changed(sender, e);
        }

        private void Changed(object sender, EventArgs e)
        {
            if (emailFrmParent != null && Focused | ContainsFocus)
                emailFrmParent.ClauseChanged();
        }

        private void Value_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && Search != null)
            {
                e.Handled = true;
                Search(this, EventArgs.Empty);
            }
        }

        private void InitializeComponent()
        {
            this.cmbField = new ComboBox();
            this.cmbOperator = new ComboBox();
            this.txtValue = new TextBox();
            this.dtpValue = new DateTimePicker();
            this.numValue = new NumericUpDown();
            this.SuspendLayout();
            this.cmbField.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbField.Location = new Point(0, 4);
            this.cmbField.Size = new Size(120, 21);
            this.cmbField.Name = "cmbField";
            this.cmbField.SelectedIndexChanged += new EventHandler(this.cmbField_SelectedIndexChanged);
            this.cmbOperator.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbOperator.Location = new Point(126, 4);
            this.cmbOperator.Size = new Size(110, 21);
            this.cmbOperator.Name = "cmbOperator";
            this.cmbOperator.Visible = false;
            this.cmbOperator.SelectedIndexChanged += new EventHandler(this.Changed);
            this.txtValue.Location = new Point(126, 4);
            this.txtValue.Size = new Size(240, 20);
            this.txtValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtValue.Name = "txtValue";
            this.txtValue.TextChanged += new EventHandler(this.Changed);
            this.txtValue.KeyDown += new KeyEventHandler(this.Value_KeyDown);
            this.dtpValue.Location = new Point(242, 4);
            this.dtpValue.Size = new Size(124, 20);
            this.dtpValue.Format = DateTimePickerFormat.Short;
            this.dtpValue.Name = "dtpValue";
            this.dtpValue.Visible = false;
            this.dtpValue.ValueChanged += new EventHandler(this.Changed);
            this.dtpValue.KeyDown += new KeyEventHandler(this.Value_KeyDown);
            this.numValue.Location = new Point(242, 4);
            this.numValue.Size = new Size(90, 20);
            this.numValue.Maximum = 2097152;
            this.numValue.Name = "numValue";
            this.numValue.Visible = false;
            this.numValue.ValueChanged += new EventHandler(this.Changed);
            this.numValue.KeyDown += new KeyEventHandler(this.Value_KeyDown);
            this.Controls.Add(this.cmbField);
            this.Controls.Add(this.cmbOperator);
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.dtpValue);
            this.Controls.Add(this.numValue);
            this.Name = "SearchControl";
            this.Size = new Size(372, 30);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

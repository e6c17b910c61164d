using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace BradaTroBulkExport
{
    /// <summary>
    /// The MDI window of the tool: each connection to a MailArchiver web application opens an
    /// EmailFrm (search, download, export, restore) as a child window. The status bar counts the
    /// open connections.
    /// </summary>
    public class MainFrm : Form
    {
        private const string CATEGORY = "BradaTroBulkExport";

        private string cultureName;
        private int counter;
        private string lastUrl;

        private MenuStrip menuStrip;
        private ToolStripMenuItem mnuFile;
        private ToolStripMenuItem mnuConnect;
        private ToolStripMenuItem mnuDisconnect;
        private ToolStripMenuItem mnuDisconnectAll;
        private ToolStripMenuItem mnuExit;
        private ToolStripMenuItem mnuWindow;
        private ToolStripMenuItem mnuCascade;
        private ToolStripMenuItem mnuTileHorz;
        private ToolStripMenuItem mnuTileVert;
        private ToolStrip toolStrip;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel lblConnections;

        public MainFrm(string cultureName)
        {
            this.cultureName = cultureName;
            InitializeComponent();
            UpdateCounter();
        }

        /// <summary>
        /// Opens a search window on a web application.
        /// </summary>
        public void Connect(string url, string userName, string password, bool currentUser)
        {
            Connection connection = new Connection(url, userName, password, currentUser);
            string version;
            try
            {
                Cursor = Cursors.WaitCursor;
                version = connection.Version;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: cannot connect to {0}: {1}", url, ex.Message), CATEGORY);
                ErrorFrm error = new ErrorFrm(Properties.Resources.LANDETROBradatroEmailSearch);
                error.Description = string.Format("{0} {1}", Properties.Resources.unableToConnect, url);
                error.Details = ex.Message;
                error.ShowDialog(this);
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            Trace.WriteLine(string.Format("Connected to {0} (version {1})", url, version), CATEGORY);

            EmailFrm child = new EmailFrm(userName, password, currentUser, url, connection,
                cultureName ?? System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
            child.MdiParent = this;
            child.Text = string.Format("{0} {1} ({2})", Properties.Resources.connectedTo, url, userName);
            counter++;
            UpdateCounter();
            child.Show();
            child.WindowState = FormWindowState.Maximized;
        }

        /// <summary>
        /// Called by a search window when it has closed.
        /// </summary>
        public void decrementCounter()
        {
            if (counter > 0)
                counter--;
            UpdateCounter();
        }

        private void UpdateCounter()
        {
            lblConnections.Text = string.Format("{0} {1}", Properties.Resources.connections, counter);
            mnuDisconnect.Enabled = counter > 0;
            mnuDisconnectAll.Enabled = counter > 0;
        }

        private void mnuConnect_Click(object sender, EventArgs e)
        {
            using (ConnectFrm frm = new ConnectFrm())
            {
                if (lastUrl != null)
                    frm.Url = lastUrl;
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    lastUrl = frm.Url;
                    Connect(frm.Url, frm.UserName, frm.Password, frm.CurrentUser);
                }
            }
        }

        private void mnuDisconnect_Click(object sender, EventArgs e)
        {
            if (ActiveMdiChild != null)
                ActiveMdiChild.Close();
        }

        private void mnuDisconnectAll_Click(object sender, EventArgs e)
        {
            foreach (Form child in MdiChildren)
                child.Close();
        }

        private void InitializeComponent()
        {
            this.menuStrip = new MenuStrip();
            this.mnuFile = new ToolStripMenuItem("&File");
            this.mnuConnect = new ToolStripMenuItem("&Connect...", Properties.Resources.connect, new EventHandler(this.mnuConnect_Click));
            this.mnuDisconnect = new ToolStripMenuItem("&Disconnect", Properties.Resources.disconnect, new EventHandler(this.mnuDisconnect_Click));
            this.mnuDisconnectAll = new ToolStripMenuItem("Disconnect &all", Properties.Resources.disconnectall, new EventHandler(this.mnuDisconnectAll_Click));
            this.mnuExit = new ToolStripMenuItem("E&xit", null, delegate { Close(); });
            this.mnuWindow = new ToolStripMenuItem("&Window");
            this.mnuCascade = new ToolStripMenuItem("&Cascade", Properties.Resources.cascade, delegate { LayoutMdi(MdiLayout.Cascade); });
            this.mnuTileHorz = new ToolStripMenuItem("Tile &horizontally", Properties.Resources.tilehorz, delegate { LayoutMdi(MdiLayout.TileHorizontal); });
            this.mnuTileVert = new ToolStripMenuItem("Tile &vertically", Properties.Resources.tilevert, delegate { LayoutMdi(MdiLayout.TileVertical); });
            this.toolStrip = new ToolStrip();
            this.statusStrip = new StatusStrip();
            this.lblConnections = new ToolStripStatusLabel();
            this.SuspendLayout();
            this.mnuConnect.ShortcutKeys = Keys.Control | Keys.N;
            this.mnuFile.DropDownItems.AddRange(new ToolStripItem[] { this.mnuConnect, this.mnuDisconnect, this.mnuDisconnectAll, new ToolStripSeparator(), this.mnuExit });
            this.mnuWindow.DropDownItems.AddRange(new ToolStripItem[] { this.mnuCascade, this.mnuTileHorz, this.mnuTileVert });
            this.menuStrip.Items.AddRange(new ToolStripItem[] { this.mnuFile, this.mnuWindow });
            this.menuStrip.MdiWindowListItem = this.mnuWindow;
            this.toolStrip.Items.Add(new ToolStripButton("Connect", Properties.Resources.connect, new EventHandler(this.mnuConnect_Click)) { DisplayStyle = ToolStripItemDisplayStyle.Image, Name = "btnConnect" });
            this.toolStrip.Items.Add(new ToolStripButton("Disconnect", Properties.Resources.disconnect, new EventHandler(this.mnuDisconnect_Click)) { DisplayStyle = ToolStripItemDisplayStyle.Image });
            this.toolStrip.Items.Add(new ToolStripButton("Disconnect all", Properties.Resources.disconnectall, new EventHandler(this.mnuDisconnectAll_Click)) { DisplayStyle = ToolStripItemDisplayStyle.Image });
            this.toolStrip.Items.Add(new ToolStripSeparator());
            this.toolStrip.Items.Add(new ToolStripButton("Cascade", Properties.Resources.cascade, delegate { LayoutMdi(MdiLayout.Cascade); }) { DisplayStyle = ToolStripItemDisplayStyle.Image });
            this.toolStrip.Items.Add(new ToolStripButton("Tile horizontally", Properties.Resources.tilehorz, delegate { LayoutMdi(MdiLayout.TileHorizontal); }) { DisplayStyle = ToolStripItemDisplayStyle.Image });
            this.toolStrip.Items.Add(new ToolStripButton("Tile vertically", Properties.Resources.tilevert, delegate { LayoutMdi(MdiLayout.TileVertical); }) { DisplayStyle = ToolStripItemDisplayStyle.Image });
            this.statusStrip.Items.Add(this.lblConnections);
            this.ClientSize = new Size(1000, 700);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.menuStrip);
            this.Controls.Add(this.statusStrip);
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.menuStrip;
            this.Name = "MainFrm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Properties.Resources.LANDETROBradatroEmailSearch;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

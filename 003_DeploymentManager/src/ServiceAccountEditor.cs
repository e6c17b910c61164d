using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace DeploymentManager
{
    /// <summary>
    /// The property grid's editor of the service account fields: a dialog offering the Local
    /// System account or a typed account (DOMAIN\user).
    /// </summary>
    public class ServiceAccountEditor : UITypeEditor
    {
        internal const string LocalSystem = @".\LocalSystem";

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = provider == null ? null :
                (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (service == null)
                return value;
            bool password = context != null && context.PropertyDescriptor != null &&
                context.PropertyDescriptor.Name.EndsWith("Password", StringComparison.Ordinal);

            using (Form dialog = new Form())
            using (RadioButton system = new RadioButton())
            using (RadioButton account = new RadioButton())
            using (TextBox text = new TextBox())
            using (Button ok = new Button())
            using (Button cancel = new Button())
            {
                dialog.Text = password ? "Log On Password" : "Log On As";
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.MinimizeBox = dialog.MaximizeBox = false;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ClientSize = new Size(320, 120);
                system.Text = password ? "No password (predefined account)" : "Local System account";
                system.SetBounds(12, 12, 296, 20);
                account.Text = password ? "Password:" : "This account (DOMAIN\\user):";
                account.SetBounds(12, 36, 296, 20);
                text.SetBounds(32, 58, 276, 20);
                text.UseSystemPasswordChar = password;
                string current = value as string;
                bool predefined = password ? string.IsNullOrEmpty(current) :
                    string.IsNullOrEmpty(current) || string.Equals(current, LocalSystem, StringComparison.OrdinalIgnoreCase);
                system.Checked = predefined;
                account.Checked = !predefined;
                text.Text = predefined ? "" : current;
                text.Enabled = !predefined;
                account.CheckedChanged += delegate { text.Enabled = account.Checked; };
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(152, 88, 75, 23);
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(233, 88, 75, 23);
                dialog.Controls.AddRange(new Control[] { system, account, text, ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;

                if (service.ShowDialog(dialog) != DialogResult.OK)
                    return value;
                if (system.Checked)
                    return password ? "" : LocalSystem;
                return text.Text.Trim();
            }
        }
    }
}

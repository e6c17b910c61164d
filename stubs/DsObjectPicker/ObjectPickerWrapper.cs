// Stand-in for DsObjectPickerWrapper, a wrapper of the Windows directory object picker
// (objsel.dll, IDsObjectPicker COM), which needs Windows and a domain and cannot be had here.
// The picker is a plain dialog in which users are typed, one "user@domain" per line, each looked up by its mail
// address in the directory (the local slapd standing in for Active Directory, stubs/ActiveDirectory/slapd.py,
// reached as the caller's configuration names it).
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Drawing;
using System.Windows.Forms;

namespace DsObjectPickerWrapper
{
	public class ObjectPickerWrapper
	{
		/// <summary>
		/// Shows the picker over the window parent; null when it is cancelled or nothing was typed.
		/// </summary>
		public ADObject[] ShowObjectPicker(IntPtr parent)
		{
			using (Form dialog = new Form())
			using (TextBox names = new TextBox())
			using (Label label = new Label())
			using (Button ok = new Button())
			using (Button cancel = new Button())
			{
				dialog.Text = "Select Users";
				dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
				dialog.StartPosition = FormStartPosition.CenterParent;
				dialog.MinimizeBox = dialog.MaximizeBox = false;
				dialog.ClientSize = new Size(360, 200);
				label.Text = "Enter the users (user@domain), one per line:";
				label.SetBounds(8, 8, 344, 20);
				names.Multiline = true;
				names.ScrollBars = ScrollBars.Vertical;
				names.SetBounds(8, 32, 344, 120);
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.SetBounds(196, 164, 75, 23);
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.SetBounds(277, 164, 75, 23);
				dialog.Controls.AddRange(new Control[] { label, names, ok, cancel });
				dialog.AcceptButton = ok;
				dialog.CancelButton = cancel;

				Control owner = parent == IntPtr.Zero ? null : Control.FromHandle(parent);
				if (dialog.ShowDialog(owner) != DialogResult.OK)
					return null;
				return Find(names.Text);
			}
		}

		/// <summary>
		/// One object per non-empty line, the directory's user with that mail address: UPN is its LDAP
		/// path, Mail its distinguished name, Name its cn. A line no user has is reported and left out.
		/// </summary>
		internal static ADObject[] Find(string text)
		{
			List<ADObject> objects = new List<ADObject>();
			foreach (string line in text.Split(new char[] { '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string upn = line.Trim();
				if (upn.Length == 0)
					continue;
				SearchResult user = new DirectorySearcher(new DirectoryEntry(), "(mail=" + upn + ")").FindOne();
				if (user == null)
				{
					MessageBox.Show("No user was found for " + upn + ".", "Select Users", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					continue;
				}
				string path = user.Path;
				objects.Add(new ADObject { Name = (string)user.Properties["cn"][0], UPN = path, Mail = path.Substring(path.IndexOf('/', path.IndexOf("//") + 2) + 1) });
			}
			return objects.Count == 0 ? null : objects.ToArray();
		}
	}
}

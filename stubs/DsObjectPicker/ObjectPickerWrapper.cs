// Stand-in for DsObjectPickerWrapper, a wrapper of the Windows directory object picker
// (objsel.dll, IDsObjectPicker COM), which needs Windows and a domain and cannot be had here.
// The picker is a plain dialog in which users are typed, one "user@domain" per line.
using System;
using System.Collections.Generic;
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
				return Parse(names.Text);
			}
		}

		/// <summary>
		/// One object per non-empty line: UPN and Mail are the line, Name its part before '@'.
		/// </summary>
		internal static ADObject[] Parse(string text)
		{
			List<ADObject> objects = new List<ADObject>();
			foreach (string line in text.Split(new char[] { '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string upn = line.Trim();
				if (upn.Length == 0)
					continue;
				int at = upn.IndexOf('@');
				objects.Add(new ADObject { Name = at > 0 ? upn.Substring(0, at) : upn, UPN = upn, Mail = upn });
			}
			return objects.Count == 0 ? null : objects.ToArray();
		}
	}
}

using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace LANDETRO.Common.Win.Localization
{
    /// <summary>
    /// Shows message boxes laid out for the current UI culture. For a right-to-left culture
    /// (Hebrew, Arabic) the text reads right to left and is aligned right, as Windows expects
    /// MessageBoxOptions.RtlReading | RightAlign for those languages; other cultures get the plain
    /// box.
    /// </summary>
    public static class MessageBox
    {
        public static DialogResult Show(IWin32Window owner, string text)
        {
            return Show(owner, text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption)
        {
            return Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
        {
            return Show(owner, text, caption, buttons, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(owner, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            MessageBoxOptions options = GetOptions(Thread.CurrentThread.CurrentUICulture);
            // A null owner means no parent window: the box is shown on its own, as the programs do
            // before their main form exists.
            if (owner == null)
            {
                return System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon, defaultButton, options);
            }
            return System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon, defaultButton, options);
        }

        /// <summary>
        /// The reading-order options for a culture: right-to-left reading and right alignment
        /// for a right-to-left language, none otherwise.
        /// </summary>
        internal static MessageBoxOptions GetOptions(CultureInfo culture)
        {
            if (culture != null && culture.TextInfo.IsRightToLeft)
            {
                return MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign;
            }
            return 0;
        }
    }
}

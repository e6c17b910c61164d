/*
 * Orders mailboxes by the text shown for them: an entry whose Data is wrapped in braces is looked
 * up by the ID inside and shown as display name and name, and any other entry is compared by its
 * raw Data.
 */
using System;
using System.Collections.Generic;

	public class MailboxComparer : IComparer<BradaTro.CS.Mailbox>
	{
		#region IComparer<Mailbox> Members

		public int Compare(BradaTro.CS.Mailbox x, BradaTro.CS.Mailbox y)
		{
            string first = string.Empty;
            string second = string.Empty;
            //======================================================================
            BradaTro.Ada.Services.AdaInformation ai = new BradaTro.Ada.Services.AdaInformation();
            BradaTro.Ada.Security.AdaCallContext context = null;
            try
            {
                // One call context covers both lookups and is disposed in the finally block even
                // if something outside the inner catches throws.
                context = BradaTro.Ada.Security.AdaCallContext.Enter(false);
                //======================================================================
                if (x.Data.StartsWith("{") && x.Data.EndsWith("}"))
                {
                    try
                    {
                        // For example "{abc}" is looked up as "abc"; if the lookup throws, first
                        // stays empty, so failed lookups sort before every non-empty name.
                        BradaTro.Ada.Security.AdaIdentity usr = ai.GetUserByID(x.Data.Substring(1, x.Data.Length - 2));
                        first = string.Format("{0} ({1})", usr.DisplayName, usr.Name).Replace('\r', ' ').Replace('\n', ' ');
                    }
                    catch (Exception)
                    { }
                }
                else
                    first = x.Data;
                //======================================================================
                if (y.Data.StartsWith("{") && y.Data.EndsWith("}"))
                {
                    try
                    {
                        BradaTro.Ada.Security.AdaIdentity usr = ai.GetUserByID(y.Data.Substring(1, y.Data.Length - 2));
                        second = string.Format("{0} ({1})", usr.DisplayName, usr.Name).Replace('\r', ' ').Replace('\n', ' ');
                    }
                    catch (Exception)
                    { }
                }
                else
                    second = y.Data;
            }
            finally
            {
                if (context != null)
                    context.Dispose();
            }
            //======================================================================
            if (first == second) return 0;
            // Equal text gives 0; otherwise the culture-sensitive CompareTo decides, and every
            // non-positive result is reported as -1.
            if (first.CompareTo(second) <= 0) return -1;
            return 1;
		}//Compare

		#endregion
	}//class MailboxComparer

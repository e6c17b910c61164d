using System.DirectoryServices;

namespace eewiz2
{
    /// <summary>
    /// A mailbox picked on the source page: its address, its Exchange server and what the
    /// directory told about its owner. Kept in the Tag of the mailbox list's items.
    /// </summary>
    public class ExchangeData
    {
        public string email;
        public string servername;
        public string upn;
        /// <summary>
        /// The owner's objectGuid as hex; the Inbox and Sent Items folder IDs are built from it.
        /// </summary>
        public string userGuid;
        public DirectoryEntry deObject;
        public string userDN;
        public string mailNickname;

        public ExchangeData(string email, string servername, string upn)
        {
            this.email = email;
            this.servername = servername;
            this.upn = upn;
        }
    }
}

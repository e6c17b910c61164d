/*
 * Serializable pair of a user name and a GUID string, held in public fields and set together by
 * the constructor.
 */
using System;

namespace BradaTro.Web.Code
{
    [Serializable]
    public class MailboxUser
    {
        public string strUserName;
        public string strGUID;

        public MailboxUser() { }

        public MailboxUser(string strUserName, string strGUID)
        {
            this.strUserName = strUserName;
            this.strGUID = strGUID;
        }
    }
}

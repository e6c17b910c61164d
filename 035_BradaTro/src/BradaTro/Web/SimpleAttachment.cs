using System;
using MANAGE = Store.Management;
using BASE = BradaTro.CS;
using DAL = Store.Dal;
using BradaTro.WebServices;

namespace BradaTro.Web
{
    /// <summary>
    /// Simple structure of download document, including attachment details
    /// </summary>
    /// <remarks>Class is normal structure</remarks>
    public class SimpleAttachment
    {
        /// <summary>
        /// The attachment file name
        /// </summary>
        private string fileName;

        /// <summary>
        /// The attachment url
        /// </summary>
        private string url;

        /// <summary>
        /// Gets or sets the attachment's file name
        /// </summary>
        /// <value>String containing an attachment's file name</value>
        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                this.fileName = value;
            }
        }

        /// <summary>
        /// Gets or sets the attachment's url
        /// </summary>
        /// <value>The attachment's url</value>
        public string Url
        {
            get
            {
                return this.url;
            }
            set
            {
                this.url = value;
            }
        }
    }
}

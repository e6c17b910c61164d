using System;
using System.Xml.Serialization;

namespace BradaTro.CS
{
    /// <summary>
    /// Administrator address, SMTP server for notifications, product version and the Outlook
    /// connector node switch.
    /// </summary>
    [Serializable]
    public class CSOther
    {
        string adminEmail = string.Empty;
        string smtpServer = string.Empty;
        int smtpPort = 25;
        string smtpUser = string.Empty;
        string smtpPassword = string.Empty;
        bool useSSL;
        string productVersion = string.Empty;
        string productBuild = string.Empty;
        bool? displayOCNode;

        public CSOther()
        {
        }

        public CSOther(CSOther source)
        {
            adminEmail = source.adminEmail;
            smtpServer = source.smtpServer;
            smtpPort = source.smtpPort;
            smtpUser = source.smtpUser;
            smtpPassword = source.smtpPassword;
            useSSL = source.useSSL;
            productVersion = source.productVersion;
            productBuild = source.productBuild;
            displayOCNode = source.displayOCNode;
        }

        public string AdminEmail
        {
            get { return adminEmail; }
            set { adminEmail = value; }
        }

        public string SmtpServer
        {
            get { return smtpServer; }
            set { smtpServer = value; }
        }

        public int SmtpPort
        {
            get { return smtpPort; }
            set { smtpPort = value; }
        }

        public string SmtpUser
        {
            get { return smtpUser; }
            set { smtpUser = value; }
        }

        /// <summary>
        /// Written as a Password element, so the service encrypts it in the settings file.
        /// </summary>
        [XmlElement("Password")]
        public string SmtpPassword
        {
            get { return smtpPassword; }
            set { smtpPassword = value; }
        }

        public bool UseSSL
        {
            get { return useSSL; }
            set { useSSL = value; }
        }

        public string ProductVersion
        {
            get { return productVersion; }
            set { productVersion = value; }
        }

        public string ProductBuild
        {
            get { return productBuild; }
            set { productBuild = value; }
        }

        /// <summary>
        /// Null until the administrator chooses whether the Outlook connector node is shown to all
        /// users.
        /// </summary>
        public bool? DisplayOCNode
        {
            get { return displayOCNode; }
            set { displayOCNode = value; }
        }
    }
}

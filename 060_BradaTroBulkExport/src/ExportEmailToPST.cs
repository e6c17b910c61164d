/*
 * Describes one batch of messages written to a PST file, in the same XML shape as EmailDownload:
 * the same root element name, child elements and attributes, except that a PSTFile attribute takes
 * the place of Folder. Two ArrayLists hold the exported and failed Email records. The array
 * properties copy them out and replace them for XmlSerializer, while AddEmail/AddFailedEmail
 * append one record at a time. The parameterless constructor serves deserialization; the other
 * takes all scalar values at once.
 */
using System;
using System.Xml.Serialization;

using System.Collections;

namespace BradaTroBulkExport
{
    /// <summary>
    /// Shares its root name with EmailDownload, so a document written by either type carries the
    /// same root element.
    /// </summary>
    [XmlRoot("BradaTroBulkExportDownload")]
    public class ExportEmailToPST
    {
        private ArrayList listEmails;
        private ArrayList failedEmails;
		
        private string pstFile;
		private string downloadDate;
		private int downloadCountTo;
		private int downloadCountFrom;
        private int failedCountFrom;
        private int failedCountTo;
		private int totalEmails;
		private int page;
		private string sort;
		private string order;
		
        public ExportEmailToPST()
        {
            listEmails = new ArrayList();
            failedEmails = new ArrayList();
        }
		
		/// <summary>
		/// DownloadCountTo precedes DownloadCountFrom in the parameters, while FailedCountFrom
		/// precedes FailedCountTo; callers must pass them in that order.
		/// </summary>
		public ExportEmailToPST(string PSTFile, string DownloadDate, int DownloadCountTo, int DownloadCountFrom, int FailedCountFrom, int FailedCountTo, int TotalEmails, int Page, string sort, string order)
        {
            listEmails = new ArrayList();
            failedEmails = new ArrayList();
			
            pstFile=PSTFile;
			downloadDate=DownloadDate;
			downloadCountTo=DownloadCountTo;
			downloadCountFrom=DownloadCountFrom;
            failedCountFrom=FailedCountFrom;
            failedCountTo=FailedCountTo;
			totalEmails=TotalEmails;
			page=Page;
			this.sort=sort;
			this.order=order;
		}

		[XmlElement("Page")]
		public int Page
		{
			get
			{
				return page;
			}
			set 
			{
				page = value;
			}
		}

		[XmlElement("DownloadCountFrom")]
		public int DownloadCountFrom
		{
			get
			{
				return downloadCountFrom;
			}
			set 
			{
				downloadCountFrom = value;
			}
		}

		[XmlElement("DownloadCountTo")]
		public int DownloadCountTo
		{
			get
			{
				return downloadCountTo;
			}
			set 
			{
				downloadCountTo = value;
			}
		}

		[XmlArray("DownloadList")]
		public Email[] Emails
		{
			get
			{
                // Copies into a new array sized to the list, so callers get a snapshot that is not
                // tied to later AddEmail calls.
                Email[] e = new Email[listEmails.Count];
                listEmails.CopyTo(e);
				return e;
			}
			set 
			{
				// Ignoring null keeps the existing records; otherwise the list is cleared first,
				// so the assigned array fully replaces it instead of being appended.
				if (value == null) 
					return;
				
                Email[] e = value;
                listEmails.Clear();
                foreach (Email i in e) 
                    listEmails.Add(i);
			}
		}

        [XmlElement("FailedCountFrom")]
        public int FailedCountFrom
        {
            get
            {
                return failedCountFrom;
            }
            set 
            {
                failedCountFrom = value;
            }
        }

        [XmlElement("FailedCountTo")]
        public int FailedCountTo
        {
            get
            {
                return failedCountTo;
            }
            set 
            {
                failedCountTo = value;
            }
        }

        [XmlArray("FailedDownloadList")]
        public Email[] FailedEmails
        {
            get
            {
                Email[] e = new Email[failedEmails.Count];
                failedEmails.CopyTo(e);
                return e;
            }
            set 
            {
                // Same rule as Emails: null leaves the failed list untouched, and any array
                // replaces it.
                if (value == null) 
                    return;

                Email[] e = value;
                failedEmails.Clear();
                foreach (Email i in e) 
                    failedEmails.Add(i);
            }
        }

        [XmlAttribute("PSTFile")]
		public string PSTFile
		{
			get
			{
			    return pstFile;
			}
			set 
			{
                pstFile = value;
			}
		}

		[XmlAttribute("Date")]
		public string DownloadDate
		{
			get
			{
				return downloadDate;
			}
			set 
			{
				downloadDate = value;
			}
		}

		[XmlAttribute("TotalEmails")]
		public int TotalEmails
		{
			get
			{
				return totalEmails;
			}
			set 
			{
				totalEmails = value;
			}
		}

		[XmlAttribute("Sort")]
		public string Sort
		{
			get
			{
				return sort;
			}
			set 
			{
				sort = value;
			}
		}

		[XmlAttribute("Order")]
		public string Order
		{
			get
			{
				return order;
			}
			set 
			{
				order = value;
			}
		}

        public int AddEmail(Email email)
        {
            return listEmails.Add(email);
        }

        /// <summary>
        /// Returns the failed record's zero-based index, e.g. 0 for the first failure added.
        /// </summary>
        public int AddFailedEmail(Email email)
        {
            return failedEmails.Add(email);
        }
    }
}

/*
 * Describes one batch of downloaded messages for XmlSerializer under the root element
 * BradaTroBulkExportDownload. Folder, date, total count, sort and order become attributes of the
 * root, while the page number, the from/to counters and two lists of Email records (downloaded and
 * failed) become child elements. Callers either fill it with the ten-argument constructor and then
 * call AddEmail/AddFailedEmail, or let the serializer rebuild it through the parameterless
 * constructor and the property setters.
 */
namespace BradaTroBulkExport
{
	using System;
	using System.Xml.Serialization;

	using System.Collections;

    [XmlRoot("BradaTroBulkExportDownload")]
	public class EmailDownload
	{
		/// <summary>
		/// Backing lists for the two array properties. Both constructors create them, so they are
		/// never null, and the array getters and Add methods need no null check.
		/// </summary>
		private ArrayList listEmails;
        private ArrayList failedEmails;

		private string folder;
		private string downloadDate;
		private int downloadCountTo;
		private int downloadCountFrom;
        private int failedCountFrom;
        private int failedCountTo;
		private int totalEmails;
		private int page;
		private string sort;
		private string order;

        public EmailDownload(){
            listEmails = new ArrayList();
            failedEmails = new ArrayList();
        }
		
		/// <summary>
		/// Note the argument order: DownloadCountTo comes before DownloadCountFrom, but
		/// FailedCountFrom comes before FailedCountTo.
		/// </summary>
		public EmailDownload(string Folder, string DownloadDate, int DownloadCountTo, int DownloadCountFrom, int FailedCountFrom, int FailedCountTo, int TotalEmails, int Page, string sort, string order){
            listEmails = new ArrayList();
            failedEmails = new ArrayList();
			
            folder=Folder;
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
			// Builds a fresh array on each read, so changing the returned array does not change
			// the stored list; an empty list gives a zero-length array.
			get
			{
                Email[] e = new Email[listEmails.Count];
                listEmails.CopyTo(e);
				return e;
			}
			set 
			{
				// A null assignment is ignored and keeps the current contents; any other array
				// replaces them, e.g. setting two records after three were added leaves two.
				if (value == null) 
					return;
				Email[] e = (Email[]) value;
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
                if (value == null) 
                    return;
                Email[] e = (Email[]) value;
                failedEmails.Clear();
                foreach (Email i in e) 
                    failedEmails.Add(i);
            }
        }

        [XmlAttribute("Folder")]
		public string Folder
		{
			get
			{
				return folder;
			}
			set 
			{
				folder = value;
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
        /// <summary>
        /// Returns the zero-based position the record got in the downloaded list, as ArrayList.Add
        /// does.
        /// </summary>
        public int AddEmail(Email email){
           return listEmails.Add(email);
        }
        public int AddFailedEmail(Email email){
           return failedEmails.Add(email);
        }
	}
}

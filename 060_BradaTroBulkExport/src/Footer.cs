/*
 * Builds an XML-serializable footer that holds a start URL and an ordered list of numbered page
 * URLs, with element names set by the attributes. Pages sit in an untyped ArrayList: Pages copies
 * it into a typed array on read and replaces its contents on write, while AddPage appends one page
 * at a time.
 */
namespace BradaTroBulkExport
{
    using System;
    using System.Collections;
    using System.Xml;
    using System.Xml.Serialization;

    [XmlRoot("BradaTroBulkExportDownloadFooter")]
    public class Footer
    {
        /// <summary>
        /// Filled only through AddPage and the Pages setter, both typed, so every entry is a Page
        /// and the copy into Page[] holds.
        /// </summary>
        private ArrayList listPages;
        private string initUrl;

        public Footer()
        {
            this.listPages = new ArrayList();
        }

        [XmlElement("InitUrl")]
        public string InitUrl
        {
            get
            {
                return this.initUrl;
            }

            set
            {
                this.initUrl = value;
            }
        }

        [XmlArray("PageList")]
        public Page[] Pages
        {
            get
            {
                // Each read returns a fresh copy, so editing the returned array leaves the footer
                // unchanged; use AddPage to add.
                Page[] pageArray = new Page[this.listPages.Count];
                this.listPages.CopyTo(pageArray);
                return pageArray;
            }

            set
            {
                // Assigning null keeps the current pages rather than clearing them.
                if (value == null)
                {
                    return;
                }

                Page[] pageArray = value;
                // Clearing first makes assignment replace rather than append; setting two pages on
                // a footer holding three leaves two.
                this.listPages.Clear();
                foreach (Page page in pageArray)
                {
                    this.listPages.Add(page);
                }
            }
        }

        public int AddPage(Page page)
        {
            // Returns the zero-based index where the page was stored, so the first page added gets
            // 0.
            return this.listPages.Add(page);
        }
    }

    public class Page
    {
        private int pageNum;
        private string url;

        public Page()
        {
        }

        public Page(string URL, int PageNum)
        {
            this.url = URL;
            this.pageNum = PageNum;
        }

        [XmlElement("PageNo")]
        public int PageNum
        {
            get
            {
                return this.pageNum;
            }

            set
            {
                this.pageNum = value;
            }
        }

        [XmlElement("Url")]
        public string EmailUrl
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

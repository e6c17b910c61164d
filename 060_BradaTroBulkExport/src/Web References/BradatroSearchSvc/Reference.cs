// The client proxy of the web application's search service (BradaTro/WebServices/search.asmx, namespace
// http://www.landetro.com/bradatro), in the shape wsdl.exe generates: the methods and types the tool uses.
namespace BradaTroBulkExport.BradatroSearchSvc
{
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "SearchSoap", Namespace = "http://www.landetro.com/bradatro")]
    public partial class Search : SoapHttpClientProtocol
    {
        public Search()
        {
            this.Url = "http://localhost/MailArchiver/BradaTro/WebServices/search.asmx";
        }

        [SoapDocumentMethod("http://www.landetro.com/bradatro/Connect", RequestNamespace = "http://www.landetro.com/bradatro", ResponseNamespace = "http://www.landetro.com/bradatro", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string Connect()
        {
            object[] results = this.Invoke("Connect", new object[0]);
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.landetro.com/bradatro/GetAllowedMailBoxes", RequestNamespace = "http://www.landetro.com/bradatro", ResponseNamespace = "http://www.landetro.com/bradatro", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public User[] GetAllowedMailBoxes()
        {
            object[] results = this.Invoke("GetAllowedMailBoxes", new object[0]);
            return ((User[])(results[0]));
        }

        [SoapDocumentMethod("http://www.landetro.com/bradatro/PerformQuery", RequestNamespace = "http://www.landetro.com/bradatro", ResponseNamespace = "http://www.landetro.com/bradatro", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public SearchEmailResults PerformQuery(SearchOptions parameters, out Guid seqNo)
        {
            object[] results = this.Invoke("PerformQuery", new object[] { parameters });
            seqNo = ((Guid)(results[1]));
            return ((SearchEmailResults)(results[0]));
        }

        [SoapDocumentMethod("http://www.landetro.com/bradatro/PerformQueryForSpecificUsers", RequestNamespace = "http://www.landetro.com/bradatro", ResponseNamespace = "http://www.landetro.com/bradatro", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public SearchEmailResults PerformQueryForSpecificUsers(SearchOptions parameters, string[] users, out Guid seqNo)
        {
            object[] results = this.Invoke("PerformQueryForSpecificUsers", new object[] { parameters, users });
            seqNo = ((Guid)(results[1]));
            return ((SearchEmailResults)(results[0]));
        }

        [SoapDocumentMethod("http://www.landetro.com/bradatro/GetFolderIds", RequestNamespace = "http://www.landetro.com/bradatro", ResponseNamespace = "http://www.landetro.com/bradatro", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string[] GetFolderIds(FolderOpt[] folderOptions)
        {
            object[] results = this.Invoke("GetFolderIds", new object[] { folderOptions });
            return ((string[])(results[0]));
        }
    }

    [Serializable]
    [XmlType(Namespace = "http://www.landetro.com/bradatro")]
    public partial class User
    {
        private string displayNameField;
        private string userIdField;
        private string nameField;

        public string DisplayName { get { return displayNameField; } set { displayNameField = value; } }
        public string UserId { get { return userIdField; } set { userIdField = value; } }
        public string Name { get { return nameField; } set { nameField = value; } }
    }

    [Serializable]
    [XmlType(Namespace = "http://www.landetro.com/bradatro")]
    public partial class SearchOptions
    {
        private bool restrictSearchField;
        private string[] dBIdsField;
        private FieldOpt[] fieldsField;
        private RangeFieldOpt[] rangeFieldsField;
        private int hitOffsetField;
        private int hitsPerPageField;
        private bool sortField;
        private string sortFieldField;
        private bool ascendingField;
        private SearchQuery searchQueryField;

        public bool RestrictSearch { get { return restrictSearchField; } set { restrictSearchField = value; } }
        public string[] DBIds { get { return dBIdsField; } set { dBIdsField = value; } }
        [XmlArrayItem("fieldopt")]
        public FieldOpt[] Fields { get { return fieldsField; } set { fieldsField = value; } }
        [XmlArrayItem("rangefieldopt")]
        public RangeFieldOpt[] RangeFields { get { return rangeFieldsField; } set { rangeFieldsField = value; } }
        public int HitOffset { get { return hitOffsetField; } set { hitOffsetField = value; } }
        public int HitsPerPage { get { return hitsPerPageField; } set { hitsPerPageField = value; } }
        public bool Sort { get { return sortField; } set { sortField = value; } }
        public string SortField { get { return sortFieldField; } set { sortFieldField = value; } }
        public bool Ascending { get { return ascendingField; } set { ascendingField = value; } }
        public SearchQuery SearchQuery { get { return searchQueryField; } set { searchQueryField = value; } }
    }

    [Serializable]
    [XmlType(Namespace = "http://www.landetro.com/bradatro")]
    public enum booleanflag_t
    {
        NULL,
        AND,
        ANDNOT,
        OR,
    }

    [Serializable]
    [XmlType(Namespace = "http://www.landetro.com/bradatro")]
    public partial class FieldOpt
    {
        public string fieldname;
        public string query;
        public booleanflag_t boolop;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.landetro.com/bradatro")]
    public partial class RangeFieldOpt
    {
        public string fieldname;
        public long start;
        public long end;
        public booleanflag_t boolop;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.landetro.com/bradatro")]
    public partial class FolderOpt
    {
        public bool boolSearchSubFolders;
        public string strFolderPath;
    }

    [Serializable]
    [XmlType(Namespace = "http://www.landetro.com/bradatro")]
    public partial class SearchQuery
    {
        private bool orField;
        private Tag[] tagsField;
        private string[] foldersField;

        public bool Or { get { return orField; } set { orField = value; } }
        public Tag[] Tags { get { return tagsField; } set { tagsField = value; } }
        public string[] Folders { get { return foldersField; } set { foldersField = value; } }
    }

    [Serializable]
    [XmlType(Namespace = "http://www.landetro.com/bradatro")]
    public partial class Tag
    {
        private TagType typeField;
        private string nameField;
        private string valueField;

        public TagType Type { get { return typeField; } set { typeField = value; } }
        public string Name { get { return nameField; } set { nameField = value; } }
        public string Value { get { return valueField; } set { valueField = value; } }
    }

    [Serializable]
    [XmlType(Namespace = "http://www.landetro.com/bradatro")]
    public enum TagType
    {
        System,
        Custom,
        User,
        None,
    }

    [Serializable]
    [XmlType(Namespace = "http://www.landetro.com/bradatro")]
    public partial class SearchEmailResults
    {
        private bool doneField;
        private long hitcountField;
        private string qField;
        private SimpleMessage[] hitsField;

        public bool Done { get { return doneField; } set { doneField = value; } }
        public long Hitcount { get { return hitcountField; } set { hitcountField = value; } }
        public string Q { get { return qField; } set { qField = value; } }
        public SimpleMessage[] Hits { get { return hitsField; } set { hitsField = value; } }
    }

    [Serializable]
    [XmlType(Namespace = "http://www.landetro.com/bradatro")]
    public partial class SimpleMessage
    {
        private string databaseIdField;
        private int bradatroIdField;
        private DateTime sentDateField;
        private DateTime recvDateField;
        private string subjectField;
        private string senderField;
        private string recipientsField;
        private int sizeField;
        private string msgIDField;
        private bool hasAttachmentsField;

        public string DatabaseId { get { return databaseIdField; } set { databaseIdField = value; } }
        public int BradatroId { get { return bradatroIdField; } set { bradatroIdField = value; } }
        public DateTime SentDate { get { return sentDateField; } set { sentDateField = value; } }
        public DateTime RecvDate { get { return recvDateField; } set { recvDateField = value; } }
        public string Subject { get { return subjectField; } set { subjectField = value; } }
        public string Sender { get { return senderField; } set { senderField = value; } }
        public string Recipients { get { return recipientsField; } set { recipientsField = value; } }
        public int Size { get { return sizeField; } set { sizeField = value; } }
        public string MsgID { get { return msgIDField; } set { msgIDField = value; } }
        public bool HasAttachments { get { return hasAttachmentsField; } set { hasAttachmentsField = value; } }
    }
}

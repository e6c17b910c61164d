// The client proxy of the web application's store service (BradaTro/WebServices/Store.asmx, namespace
// http://www.vendor.example/bradatro), in the shape wsdl.exe generates: the methods and types the tool uses.
namespace BradaTroBulkExport.BradaTroStoreSvc
{
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "StoreSoap", Namespace = "http://www.vendor.example/bradatro")]
    public partial class Store : SoapHttpClientProtocol
    {
        public Store()
        {
            this.Url = "http://localhost/MailArchiver/BradaTro/WebServices/Store.asmx";
        }

        [SoapDocumentMethod("http://www.vendor.example/bradatro/Connect", RequestNamespace = "http://www.vendor.example/bradatro", ResponseNamespace = "http://www.vendor.example/bradatro", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string Connect()
        {
            object[] results = this.Invoke("Connect", new object[0]);
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.vendor.example/bradatro/GetConnectionsList", RequestNamespace = "http://www.vendor.example/bradatro", ResponseNamespace = "http://www.vendor.example/bradatro", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public ConnectionName[] GetConnectionsList()
        {
            object[] results = this.Invoke("GetConnectionsList", new object[0]);
            return ((ConnectionName[])(results[0]));
        }

        [SoapDocumentMethod("http://www.vendor.example/bradatro/GetTagsList", RequestNamespace = "http://www.vendor.example/bradatro", ResponseNamespace = "http://www.vendor.example/bradatro", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Tag[] GetTagsList()
        {
            object[] results = this.Invoke("GetTagsList", new object[0]);
            return ((Tag[])(results[0]));
        }
    }

    [Serializable]
    [XmlType(Namespace = "http://www.vendor.example/bradatro")]
    public partial class ConnectionName
    {
        private string databaseIdField;
        private string databaseNameField;
        private string databaseTypeField;
        private bool isActiveField;

        public string DatabaseId { get { return databaseIdField; } set { databaseIdField = value; } }
        public string DatabaseName { get { return databaseNameField; } set { databaseNameField = value; } }
        public string DatabaseType { get { return databaseTypeField; } set { databaseTypeField = value; } }
        public bool IsActive { get { return isActiveField; } set { isActiveField = value; } }
    }

    [Serializable]
    [XmlType(Namespace = "http://www.vendor.example/bradatro")]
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
    [XmlType(Namespace = "http://www.vendor.example/bradatro")]
    public enum TagType
    {
        System,
        Custom,
        User,
        None,
    }
}

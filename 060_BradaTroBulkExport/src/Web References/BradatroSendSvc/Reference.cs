// The client proxy of the web application's send service (BradaTro/WebServices/Send.asmx, namespace
// http://www.landetro.com/bradatro), in the shape wsdl.exe generates: the methods the restore uses.
namespace BradaTroBulkExport.BradatroSendSvc
{
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "SendSoap", Namespace = "http://www.landetro.com/bradatro")]
    public partial class Send : SoapHttpClientProtocol
    {
        public Send()
        {
            this.Url = "http://localhost/MailArchiver/BradaTro/WebServices/Send.asmx";
        }

        [SoapDocumentMethod("http://www.landetro.com/bradatro/GetSendToken", RequestNamespace = "http://www.landetro.com/bradatro", ResponseNamespace = "http://www.landetro.com/bradatro", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Guid GetSendToken()
        {
            object[] results = this.Invoke("GetSendToken", new object[0]);
            return ((Guid)(results[0]));
        }

        [SoapDocumentMethod("http://www.landetro.com/bradatro/SendOriginal", RequestNamespace = "http://www.landetro.com/bradatro", ResponseNamespace = "http://www.landetro.com/bradatro", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SendOriginal(string connectionGuid, int messageId, string recipientEmail, string key, Guid seqGuid)
        {
            this.Invoke("SendOriginal", new object[] { connectionGuid, messageId, recipientEmail, key, seqGuid });
        }

        [SoapDocumentMethod("http://www.landetro.com/bradatro/SendEnveloped", RequestNamespace = "http://www.landetro.com/bradatro", ResponseNamespace = "http://www.landetro.com/bradatro", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SendEnveloped(string connectionGuid, int messageId, string recipientEmail, string key, Guid seqGuid)
        {
            this.Invoke("SendEnveloped", new object[] { connectionGuid, messageId, recipientEmail, key, seqGuid });
        }
    }
}

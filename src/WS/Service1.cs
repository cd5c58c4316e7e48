/*
 * Calls the two operations of the central SOAP service synchronously over HTTP. One checks the
 * connection and returns a bool. The other hands over a connection string and an SQL text for the
 * service to run, and returns nothing.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace GPSAktarma.WS
{
    /// <summary>
    ///   Client proxy of the central web service; Form1 sets Url from its settings.
    /// </summary>
    [WebServiceBinding(Name = "Service1Soap", Namespace = "http://tempuri.org/")]
    public class Service1 : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/baglantiTesti", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool baglantiTesti()
        {
            // Invoke blocks until the reply arrives and throws on a SOAP fault or an HTTP error.
            // The first element of its result array is the operation's return value.
            object[] results = this.Invoke("baglantiTesti", new object[0]);
            return ((bool)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/veriTransferEt", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void veriTransferEt(string baglantiCumlesi, string sql)
        {
            this.Invoke("veriTransferEt", new object[] { baglantiCumlesi, sql });
        }
    }
}

// Stand-in for the central web service (a server in front of SQL Server, neither to be had here):
// answers the two SOAP 1.1 calls of GPSAktarma.WS.Service1 over HTTP and runs the sent SQL batch
// on the SQLite database that the sent connection string names ("Data Source=<file>").
// Start: mono WebService.exe http://127.0.0.1:8080/
using System;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using Mono.Data.Sqlite;

namespace WebService
{
    public static class Program
    {
        private const string Ns = "http://tempuri.org/";

        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);
            Serve(listener);
        }

        public static void Serve(HttpListener listener)
        {
            while (true)
            {
                var context = listener.GetContext();
                string body;
                try
                {
                    var request = new XmlDocument();
                    request.Load(context.Request.InputStream);
                    body = Answer(request.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild);
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    body = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault>";
                }
                var bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static string Answer(XmlNode call)
        {
            if (call.LocalName == "baglantiTesti")
            {
                return "<baglantiTestiResponse xmlns=\"" + Ns + "\"><baglantiTestiResult>true</baglantiTestiResult></baglantiTestiResponse>";
            }
            if (call.LocalName != "veriTransferEt")
            {
                throw new InvalidOperationException("Unknown call: " + call.LocalName);
            }
            using (var connection = new SqliteConnection(call["baglantiCumlesi", Ns].InnerText))
            {
                connection.Open();
                new SqliteCommand(call["sql", Ns].InnerText, connection).ExecuteNonQuery();
            }
            return "<veriTransferEtResponse xmlns=\"" + Ns + "\" />";
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace Cyrenex.SPMigrator.Tests.SoapManager
{
    /// <summary>
    /// SOAP client proxy for two Lists web service methods. The extension is not named here:
    /// it comes from soapExtensionTypes in the test assembly's configuration.
    /// </summary>
    [WebServiceBinding(Name = "ListsSoap", Namespace = Ns)]
    public class ListsSoapClient : SoapHttpClientProtocol
    {
        public const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

        public ListsSoapClient(string url) { Url = url; }

        /// <summary>The request as the proxy serialized it, before extensions sent it on.</summary>
        public byte[] SerializedRequest => (_requestStream as MemoryStream)?.ToArray();
        private Stream _requestStream;

        [SoapDocumentMethod(Ns + "GetListItems", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetListItems(string listName) => (string)Invoke("GetListItems", new object[] { listName })[0];

        [SoapDocumentMethod(Ns + "GetList", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetList(string listName) => (string)Invoke("GetList", new object[] { listName })[0];

        protected override XmlWriter GetWriterForMessage(SoapClientMessage message, int bufferSize)
        {
            // After the extensions chained their streams, this is the stream the envelope is written to.
            _requestStream = message.Stream;
            return base.GetWriterForMessage(message, bufferSize);
        }
    }

    /// <summary>
    /// Stands in for a SharePoint server: answers one request on 127.0.0.1 with a fixed reply
    /// and keeps the request body it received.
    /// </summary>
    public sealed class SoapReplyServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Task<byte[]> _request;

        public SoapReplyServer(string method, string result)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Url = $"http://127.0.0.1:{port}/_vti_bin/Lists.asmx";
            _request = Task.Run(() => Serve(Envelope(method, result)));
        }

        public string Url { get; }

        public byte[] RequestBody => _request.Result;

        public static string Envelope(string method, string result) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
            $"<{method}Response xmlns=\"{ListsSoapClient.Ns}\"><{method}Result>{result}</{method}Result></{method}Response></soap:Body></soap:Envelope>";

        private byte[] Serve(string reply)
        {
            var context = _listener.GetContext();
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            return body.ToArray();
        }

        public void Dispose() => _listener.Close();
    }
}

/*
 * Starts a one-request HTTP server on a free loopback port and calls it through a SOAP client, so
 * the fixed reply passes through the client's response handling. The listener must be running
 * before the call, and it is closed only after the value has been printed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Cyrenex.SPMigrator.SoapManager.Example
{
    /// <summary>
    /// Serves a GetListItems reply holding invalid character references on 127.0.0.1, calls it
    /// through a SOAP proxy (the extension is registered in App.config) and prints the value.
    /// </summary>
    public static class Program
    {
        const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";
        const string Value = "Budget&#x1; 20&#8;24&#31;";

        public static void Main()
        {
            // Port 0 lets the system choose a free port; the probe only learns its number and
            // frees it for HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Background thread, so an unanswered GetContext cannot keep the process alive; it
            // serves the first request only.
            new Thread(() => Reply(listener.GetContext())) { IsBackground = true }.Start();

            var lists = new Lists { Url = $"http://127.0.0.1:{port}/_vti_bin/Lists.asmx" };
            Console.WriteLine("Reply sent:   " + Value);
            Console.WriteLine("Value read:   " + lists.GetListItems("Documents"));
            listener.Close();
        }

        static void Reply(HttpListenerContext context)
        {
            // Value goes in unescaped, so its character references reach the client as written.
            var reply = Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                $"<GetListItemsResponse xmlns=\"{Ns}\"><GetListItemsResult>{Value}</GetListItemsResult></GetListItemsResponse></soap:Body></soap:Envelope>");
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        [WebServiceBinding(Name = "ListsSoap", Namespace = Ns)]
        public class Lists : SoapHttpClientProtocol
        {
            /// <summary>
            /// Invoke returns the response's values; [0] is the GetListItemsResult text.
            /// </summary>
            [SoapDocumentMethod(Ns + "GetListItems", RequestNamespace = Ns, ResponseNamespace = Ns)]
            public string GetListItems(string listName) => (string)Invoke("GetListItems", new object[] { listName })[0];
        }
    }
}

/*
 * Runs the Lists SOAP proxy against a one-shot local server whose reply carries XML character
 * references. A GetListItems reply must come back with the references to characters XML 1.0
 * forbids removed. A GetList reply reaches the XML reader unchanged and fails there. The request
 * bytes the server receives must equal the envelope the proxy serialized.
 */
using System;
using System.Xml;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.SoapManager
{
    public class CyrenexSoapExtensionTests
    {
        [Fact]
        public void GetListItemsReplyLosesInvalidReferencesButKeepsTabLineFeedAndReturn()
        {
            using (var server = new SoapReplyServer("GetListItems", "a&#x1;b&#8;c&#31;d&#9;e&#10;f&#13;g"))
            {
                var value = new ListsSoapClient(server.Url).GetListItems("Documents");

                // Codes 1, 8 and 31 are not allowed in XML 1.0 and vanish, while 9, 10 and 13 stay
                // as tab, line feed and return.
                Assert.Equal("abcd\te\nf\rg", value);
            }
        }

        [Fact]
        public void ReplyToUnlistedActionIsPassedOnAsSent()
        {
            using (var server = new SoapReplyServer("GetList", "a&#x1;b"))
            {
                var error = Assert.ThrowsAny<Exception>(() => new ListsSoapClient(server.Url).GetList("Documents"));

                // The proxy call wraps the reader's failure, so the XmlException is checked as the
                // inner exception.
                Assert.IsType<XmlException>(error.InnerException);
            }
        }

        [Fact]
        public void RequestReachesServerAsSerialized()
        {
            using (var server = new SoapReplyServer("GetListItems", "ok"))
            {
                var client = new ListsSoapClient(server.Url);
                client.GetListItems("Shared Documents");

                Assert.Contains("<listName>Shared Documents</listName>", System.Text.Encoding.UTF8.GetString(server.RequestBody));
                Assert.Equal(client.SerializedRequest, server.RequestBody);
            }
        }
    }
}

/*
 * Starts a local SharePoint server with one library. It checks that the data provider finds the
 * list's properties by its ID, and that it throws InvalidOperationException for an ID the server
 * does not hold.
 */
using System;
using System.Threading;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Connections
{
    /// <summary>The list properties dialog reads one list's properties through the data provider.</summary>
    public class ListPropertyProviderTests
    {
        private static int _port = 7880;

        [Fact]
        public void ListPropertyIsFoundByIdAndAnUnknownIdIsRefused()
        {
            // Each run takes the next port, so the first gets 7881 and successive servers never
            // share a port.
            string baseUrl = $"http://127.0.0.1:{Interlocked.Increment(ref _port)}";
            var sp = SharePointServer.Start(baseUrl);
            try
            {
                // The last argument true makes the new list a library, which is what the
                // SPSiteObject check below expects.
                var list = sp.FindWeb("/").AddList("Documents", "Shared Documents", true);
                var connection = new Connection { SiteUrl = baseUrl, SPVersion = SharePointVersion.SPO };
                using (var provider = new SPDataProvider(connection, baseUrl, null))
                {
                    var properties = provider.GetListProperty(list.Id.ToString());
                    Assert.Equal("Documents", properties.Title);
                    Assert.Equal(SharePointSiteObject.Library, properties.SPSiteObject);
                    Assert.Throws<InvalidOperationException>(() => provider.GetListProperty(Guid.NewGuid().ToString()));
                }
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                sp.Stop();
            }
        }
    }
}

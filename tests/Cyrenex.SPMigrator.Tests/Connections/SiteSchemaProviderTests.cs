/*
 * Creates two site columns, a content type using them, a library holding that content type and a
 * two-level term set, then checks what the data provider reports for each. Column order and flags
 * come from the setup. List content type IDs are expected to extend the site one. A term with no
 * children reports a null Terms rather than an empty collection.
 */
using System.Linq;
using System.Threading;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.SharePoint;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Connections
{
    /// <summary>The site column, content type and managed metadata explorers read a site's schema and term store.</summary>
    public class SiteSchemaProviderTests
    {
        private static int _port = 7760;

        [Fact]
        public void ProviderListsSiteColumnsContentTypesWithTheirLinksAndTheTermStore()
        {
            string baseUrl = $"http://127.0.0.1:{Interlocked.Increment(ref _port)}";
            var sp = SharePointServer.Start(baseUrl);
            try
            {
                var root = sp.FindWeb("/");
                root.AddSiteField("InvoiceNo", "Invoice Number", "Text", "Finance", required: true);
                root.AddSiteField("Amount", "Amount", "Currency", "Finance");
                // Takes the parent ID and then the internal names of its columns in this order,
                // which the Fields check below expects back unchanged.
                var invoice = root.AddContentType("Invoice", "Finance", "0x0101", "InvoiceNo", "Amount");
                var library = root.AddList("Invoices", "Invoices", true);
                library.AddContentType(invoice);
                var group = sp.TermStore.AddGroup("Corporate");
                var set = group.AddTermSet("Regions");
                set.AddTerm("Europe").AddTerm("France");

                using (var provider = new SPDataProvider(new Connection { SiteUrl = baseUrl }, baseUrl, null))
                {
                    // Expected in alphabetical order, not in the order the columns were added.
                    Assert.Equal(new[] { "Amount", "Invoice Number" }, provider.GetSiteColumns().Select(f => f.Title));

                    var contentType = provider.GetContentTypes().Single();
                    Assert.StartsWith("0x0101", contentType.Id.Value);
                    Assert.Equal(new[] { "InvoiceNo", "Amount" }, contentType.Fields.Select(f => f.InternalName));
                    // Required is carried over from the required: true given to InvoiceNo.
                    Assert.True(contentType.Fields[0].Required);

                    // The list holds a child of the site content type, and the columns it brought.
                    var listContentType = provider.GetListContentTypes(library.Id).Single();
                    // The list's copy has the site content type's ID followed by "00" and a
                    // further suffix.
                    Assert.StartsWith(contentType.Id.Value + "00", listContentType.Id.Value);
                    Assert.NotNull(library.GetField("InvoiceNo"));

                    var store = provider.GetTermStore();
                    var regions = store.TermGroups.Single().TermSets.Single();
                    Assert.Equal("Corporate", regions.TermGroup);
                    var europe = regions.Terms.Single();
                    Assert.Equal("France", europe.Terms.Single().Label);
                    // A leaf term reports null, not an empty collection, so code walking the tree
                    // must check for null.
                    Assert.Null(europe.Terms.Single().Terms);
                }
            }
            finally
            {
                sp.Stop();
            }
        }
    }
}

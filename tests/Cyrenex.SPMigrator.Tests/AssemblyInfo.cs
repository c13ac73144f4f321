using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The stand-in servers and the local stores are process-wide, so the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Cyrenex.SPMigrator.Tests.SoapTestsFirst", "Cyrenex.SPMigrator.Tests")]

namespace Cyrenex.SPMigrator.Tests
{
    /// <summary>
    /// Runs the SOAP extension's tests first. Under Mono, the first HttpUtility.Html* call (the
    /// connectors and the sign-in use them) starts System.Web's configuration system, after which
    /// the test assembly's own configuration, where the tests register the extension, is no longer read.
    /// </summary>
    public class SoapTestsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
            testCollections.OrderBy(c => c.DisplayName.Contains(".SoapManager.") ? 0 : 1);
    }
}

using System.Collections.Concurrent;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.Helper.Migration
{
    /// <summary>
    /// The Security Manager's failures of this run, listed by its error dialog; closing that
    /// dialog starts a new, empty list.
    /// </summary>
    public partial class MigrationConfigPackage
    {
        [Newtonsoft.Json.JsonIgnore]
        public ConcurrentBag<SMError> SmErrors { get; set; } = new ConcurrentBag<SMError>();
    }
}

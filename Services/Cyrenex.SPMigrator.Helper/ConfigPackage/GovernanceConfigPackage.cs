namespace Cyrenex.SPMigrator.Helper.ConfigPackage
{
    /// <summary>
    /// The context of one governance run (a data-collection job or a report): its id, logger,
    /// cancellation and container scope.
    /// </summary>
    public class GovernanceConfigPackage : CyrenexBaseConfig
    {
        /// <summary>The connection the run's screen works with (the connections list's edit form).</summary>
        public Cyrenex.SPMigrator.Helper.Common.Connection Connection { get; set; }

        /// <summary>The request digests the run's SharePoint writes reuse, one per site.</summary>
        public System.Collections.Concurrent.ConcurrentBag<CyrenexFormDigestInfo> FormDigestInfo { get; set; }

        /// <summary>
        /// A package for a screen opened from source's: the same id, logger, connection and request
        /// digests, with a cancellation of its own and no scope yet (the screen begins its own).
        /// </summary>
        public GovernanceConfigPackage CloneCommonProperties(GovernanceConfigPackage source)
        {
            var cts = new System.Threading.CancellationTokenSource();
            return new GovernanceConfigPackage
            {
                Id = source.Id,
                Logger = source.Logger,
                Connection = source.Connection,
                FormDigestInfo = source.FormDigestInfo,
                cts = cts,
                CancellationToken = cts.Token
            };
        }

        /// <summary>A new instance of the service T, resolved in the run's scope.</summary>
        public T GetInstance<T>()
        {
            return Autofac.ResolutionExtensions.Resolve<T>(Scope);
        }
    }
}

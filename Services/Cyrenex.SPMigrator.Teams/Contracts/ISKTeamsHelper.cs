using System;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;

namespace Cyrenex.SPMigrator.Teams.Contracts
{
    /// <summary>What the Slack chat wizards ask of the Teams side outside a migration run.</summary>
    public interface ISKTeamsHelper : IDisposable
    {
        /// <summary>
        /// A SharePoint connection to siteUrl (a OneDrive or the tenant's admin site) made from the
        /// run's destination connection: its Microsoft 365 accounts, credentials and cookies; its
        /// name is the site's title when the site answers.
        /// </summary>
        Task<Connection> FillAndGetConnection(string siteUrl);
    }
}

using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>
    /// The SharePoint connections made during this run of the program without being saved; they
    /// are listed beside the saved ones until the program closes.
    /// </summary>
    public interface ITemporaryConnectionManager
    {
        /// <summary>A copy of the connections kept, in the order made; none gives an empty list.</summary>
        List<Connection> GetAllConnection();

        /// <summary>Keeps the connection; one kept before to the same site is replaced.</summary>
        void SaveConnection(Connection connection);

        /// <summary>Forgets the connection to the site; false when there was none.</summary>
        bool DeleteConnection(string siteUrl);
    }
}

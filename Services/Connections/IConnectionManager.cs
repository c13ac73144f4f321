using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>
    /// The SharePoint connections the user saved, kept between runs of the program.
    /// </summary>
    public interface IConnectionManager
    {
        /// <summary>Every saved connection, in the order saved; none saved gives an empty list.</summary>
        List<Connection> GetAllConnection();

        /// <summary>Saves the connection; one saved before to the same site is replaced.</summary>
        void SaveConnection(Connection connection);

        /// <summary>Removes the saved connection to the connection's site; false when there was none.</summary>
        bool DeleteConnection(Connection connection);
    }
}

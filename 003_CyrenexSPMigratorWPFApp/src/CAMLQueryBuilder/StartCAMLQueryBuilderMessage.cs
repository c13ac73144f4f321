using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    /// <summary>
    /// Message to open the CAML Query Builder for a connection
    /// </summary>
    public class StartCAMLQueryBuilderMessage : MessageBase
    {
        #region + Properties
        /// <summary>
        /// ItemsViewModel matches tabs by Connection.Id, so messages with the same Id reuse one
        /// tab.
        /// </summary>
        public Connection Connection { get; set; }
        #endregion + Properties

        #region + Constructor
        /// <summary>
        /// To initialize StartCAMLQueryBuilderMessage
        /// </summary>
        /// <param name="connection"></param>
        public StartCAMLQueryBuilderMessage(Connection connection)
        {
            Connection = connection;
        }
        #endregion + Constructor
    }
}

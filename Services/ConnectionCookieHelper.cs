using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;

namespace Cyrenex.SPMigrator.Services
{
    /// <summary>
    /// Gives a SharePoint connection the cookies of its sign-in before a screen reads the site
    /// with it: a connection signed in through a browser keeps its cookies on its Microsoft
    /// sign-in, not on itself, once it has been saved and read back.
    /// </summary>
    public class ConnectionCookieHelper
    {
        private readonly IMigrationBaseFactory _migrationBaseFactory;

        public ConnectionCookieHelper(IMigrationBaseFactory migrationBaseFactory)
        {
            _migrationBaseFactory = migrationBaseFactory;
        }

        /// <summary>The connection itself, its Cookies filled from its sign-in when it has none; null stays null.</summary>
        public Task<Connection> GetConnectionCookies(Connection connection)
        {
            if (connection != null && (connection.Cookies == null || connection.Cookies.Count == 0))
            {
                var signIn = connection.MicrosoftConnections?.FirstOrDefault(m => m?.Cookies != null && m.Cookies.Count > 0);
                if (signIn != null)
                    connection.Cookies = signIn.Cookies.ToList();
            }
            return Task.FromResult(connection);
        }
    }
}

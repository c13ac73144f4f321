using System.Collections.Generic;
using System.Net;
using Cyrenex.SPMigrator.SKModels.Credentials;

namespace Cyrenex.SPMigrator.Services.Common
{
    public partial interface ISKMigrationHelper
    {
        /// <summary>The sign-in cookies a SharePoint Online site takes for the account; null when the sign-in is refused.</summary>
        List<Cookie> GetCookiesForOnline(string siteUrl, Basic credentials);
    }
}

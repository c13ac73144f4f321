using System.Collections.Generic;
using System.Net;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.SKModels.Credentials;

namespace Cyrenex.SPMigrator.Services.Common
{
    public partial class SKMigrationHelper
    {
        /// <summary>Signs the account in for the site (SPHelperMethods) and returns the site's sign-in cookies.</summary>
        public List<Cookie> GetCookiesForOnline(string siteUrl, Basic credentials)
        {
            using (var helper = new SPHelperMethods(_migrationConfig))
                return helper.GetCookiesForOnline(siteUrl, credentials);
        }
    }
}

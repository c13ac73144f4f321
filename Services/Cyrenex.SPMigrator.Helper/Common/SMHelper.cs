using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.Helper.Common
{
    /// <summary>
    /// Helpers the Security Manager's service and dialogs share.
    /// </summary>
    public static class SMHelper
    {
        /// <summary>A session report row for an action on a resource; Success unless told otherwise.</summary>
        public static SMTransferredItem CreateSMTransferredItem(string title, SharePointSiteObject spSiteObject, SMResource resource, SecurityActionType actionType,
            ItemMigrationStatus descriptionStatus = ItemMigrationStatus.Success, string errorMessage = null)
        {
            return new SMTransferredItem
            {
                Title = title,
                SPSiteObject = spSiteObject,
                Resource = resource,
                ActionType = actionType,
                Status = descriptionStatus,
                ErrorMessage = errorMessage
            };
        }

        /// <summary>
        /// The tenant admin site of a SharePoint Online root site: https://contoso.sharepoint.com gives
        /// https://contoso-admin.sharepoint.com; an address that is already an admin site, or not of
        /// the *.sharepoint.com form, is returned as it is (without a trailing slash).
        /// </summary>
        public static string GetAdminUrlFromRootUrl(string rootUrl)
        {
            if (string.IsNullOrEmpty(rootUrl) || !System.Uri.TryCreate(rootUrl, System.UriKind.Absolute, out var uri))
                return rootUrl;
            var host = uri.Host;
            int dot = host.IndexOf('.');
            if (dot <= 0 || !host.EndsWith(".sharepoint.com", System.StringComparison.OrdinalIgnoreCase)
                || host.Substring(0, dot).EndsWith("-admin", System.StringComparison.OrdinalIgnoreCase))
                return rootUrl.TrimEnd('/');
            return $"{uri.Scheme}://{host.Substring(0, dot)}-admin{host.Substring(dot)}";
        }
    }
}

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
    }
}

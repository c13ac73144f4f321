using Cyrenex.SPMigrator.SKModels.SecurityManager;
using System;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>A cloud item's sharing link, carried to the import so the SharePoint copy gets a link of the same kind.</summary>
    public class SKSharingLink
    {
        public SharingLinkKind LinkKind { get; set; }
        public bool AllowsAnonymousAccess { get; set; }
        public bool IsActive { get; set; }
        public DateTime? Expiration { get; set; }
        public bool CanBlocksDownload { get; set; }
        public bool CanUpdatePassword { get; set; }
    }
}

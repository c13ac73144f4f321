using Cyrenex.SPMigrator.Alfresco.Models;

namespace Cyrenex.SharePoint.Alfresco.Services
{
    /// <summary>A service that sends its requests with an access token.</summary>
    public interface ITokenService
    {
        AlfrescoToken Token { get; set; }
    }
}

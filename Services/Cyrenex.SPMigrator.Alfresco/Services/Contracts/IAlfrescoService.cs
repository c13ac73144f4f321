using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Alfresco.Services;
using Cyrenex.SPMigrator.Alfresco.Models;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.SKModels.Migration;

namespace Cyrenex.SPMigrator.Alfresco.Services.Contracts
{
    /// <summary>
    /// Reads an Alfresco repository: nodes and their children, content and versions, metadata,
    /// tags, permissions and people. Requests carry the token from InitializeAccessToken.
    /// </summary>
    public interface IAlfrescoService : ITokenService, IDisposable
    {
        /// <summary>Logs in to the repository of the connection and returns the token to use.</summary>
        Task<AlfrescoToken> InitializeAccessToken(AlfrescoConnection alfrescoConnection, int retryCount = 0);

        /// <summary>The connection the service logs in with and lists; the run's Alfresco connection when none is set.</summary>
        AlfrescoConnection Connection { get; set; }

        Task<IEnumerable<Node>> GetNodeChildrens(Node node);

        /// <summary>
        /// The children of node (the repository's top, Company Home, for null) from the skip-th on,
        /// read page by page through the repository's REST API, with their properties, aspects,
        /// definitions and paths.
        /// </summary>
        Task<IEnumerable<Node>> GetNodeChildrens(Node node, int skip);

        /// <summary>The definition of an aspect (its title and properties) through the REST API; a failed request is tried again up to retryCount more times.</summary>
        Task<Aspect> GetAspectColumnsAsync(string aspectName, int retryCount = 0);

        Task<NodeEntry> GetListItemMetaData(string siteUrl, string itemId);

        /// <summary>The node's properties as text, by qualified name (cm:title ...).</summary>
        Task<Dictionary<string, string>> GetNodeMetadata(string siteUrl, string nodeId);

        Task<Dictionary<string, string>> GetNodeVersionMetadata(string siteUrl, string nodeId, string versionId);

        Task<PermissionsInfo> GetNodePermissions(string siteUrl, string nodeId);

        /// <summary>The versions of a content node, newest first.</summary>
        Task<List<FileVersionInfo>> GetNodeVersions(ActionType actionType, string siteUrl, string nodeId, string destItemUrlFromList = null);

        /// <summary>The versions of a source file, newest first.</summary>
        Task<List<FileVersionInfo>> GetAllVersions(SCFile file);

        /// <summary>The content of a version ("1.2"), or of the current version when versionId is empty.</summary>
        Task<Stream> GetFileContent(string siteUrl, string nodeId, string versionId);

        /// <summary>The node a shortcut's destination (a node id or a path) points at.</summary>
        Task<Node> GetShortCutActualPath(string siteUrl, string destination);

        /// <summary>The node's tag names, comma separated.</summary>
        Task<string> GetTagNames(string siteUrl, string nodeId);

        Task<List<AlfrescoPerson>> GetUsers();
    }
}

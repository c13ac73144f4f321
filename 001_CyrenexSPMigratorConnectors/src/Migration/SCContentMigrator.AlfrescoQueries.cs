/*
 * Reads an item's metadata, the metadata of one of its versions, and its locally set permissions
 * from Alfresco, and converts them into the migrator's FieldValue and PermissionInfo shapes. Each
 * method queries Alfresco only when the configured migration module is ALFRESCO, and otherwise
 * returns empty lists. Each call gets a fresh service instance from MigrationBaseFactory and sets
 * its Token from InitializeAccessToken before querying. The instance is disposed at the end of the
 * using block, so calls share no service or token.
 */
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Connectors.Migration
{
    public partial class SCContentMigrator : SKMigratorBase, ISCContentMigrator
    {
        /// <summary>
        /// Builds one FieldValue per metadata key, using the key as Name and the value as Value. An
        /// empty dictionary or a non-Alfresco module gives an empty list.
        /// </summary>
        private async Task<List<FieldValue>> GetConnectorItemProperties(string itemId)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();

            if (OMigrationConfigPackage.MigrationModule == MigrationModule.ALFRESCO)
            {
                using (var alfrescoService = MigrationBaseFactory.GetInstance<global::Cyrenex.SPMigrator.Alfresco.Services.Contracts.IAlfrescoService>())
                {
                    // The token is assigned before the metadata query that follows on this same
                    // instance.
                    alfrescoService.Token = await alfrescoService.InitializeAccessToken(OMigrationConfigPackage.AlfrescoConnection);
                    properties = await alfrescoService.GetNodeMetadata(OMigrationConfigPackage.AlfrescoConnection.SiteUrl, itemId);
                }
            }

            return properties.Select(f => new FieldValue() { Name = f.Key, Value = f.Value }).ToList();
        }
        /// <summary>
        /// Follows the same steps as GetConnectorItemProperties, but fetches the metadata of the
        /// version named by versionId instead of the current node.
        /// </summary>
        private async Task<List<FieldValue>> GetNodeVersionProperties(string itemId, string versionId)
        {
            Dictionary<string, string> versionproperties = new Dictionary<string, string>();

            if (OMigrationConfigPackage.MigrationModule == MigrationModule.ALFRESCO)
            {
                using (var alfrescoService = MigrationBaseFactory.GetInstance<global::Cyrenex.SPMigrator.Alfresco.Services.Contracts.IAlfrescoService>())
                {
                    alfrescoService.Token = await alfrescoService.InitializeAccessToken(OMigrationConfigPackage.AlfrescoConnection);
                    versionproperties = await alfrescoService.GetNodeVersionMetadata(OMigrationConfigPackage.AlfrescoConnection.SiteUrl, itemId, versionId);
                }
            }

            return versionproperties.Select(f => new FieldValue() { Name = f.Key, Value = f.Value }).ToList();
        }
        /// <summary>
        /// Returns permissions only for a node that breaks inheritance. An inheriting node, a null
        /// PermissionsInfo or a null LocallySet gives an empty list.
        /// </summary>
        public async Task<Tuple<List<PermissionInfo>, List<WarningOrErrorTag>>> GetItemUniquePermissions(ActionType actionType, string itemId)
        {
            List<PermissionInfo> permissions = new List<PermissionInfo>();
            List<WarningOrErrorTag> tags = new List<WarningOrErrorTag>();

            try
            {
                if (OMigrationConfigPackage.MigrationModule == MigrationModule.ALFRESCO)
                {
                    using (var alfrescoService = MigrationBaseFactory.GetInstance<global::Cyrenex.SPMigrator.Alfresco.Services.Contracts.IAlfrescoService>())
                    {
                        alfrescoService.Token = await alfrescoService.InitializeAccessToken(OMigrationConfigPackage.AlfrescoConnection);
                        global::Cyrenex.SPMigrator.Alfresco.Models.PermissionsInfo pInfo = await alfrescoService.GetNodePermissions(OMigrationConfigPackage.AlfrescoConnection.SiteUrl, itemId);

                        if (pInfo != null && !pInfo.IsInheritanceEnabled)
                        {
                            if (pInfo.LocallySet != null)
                            {
                                foreach (var permission in pInfo.LocallySet)
                                {
                                    // Any authority id that contains the text GROUP anywhere is
                                    // treated as a group, and the check is case-sensitive.
                                    bool isGroup = permission.AuthorityId.Contains("GROUP");
                                    string loginName = null;
                                    string displayName = null;
                                    // Example of the group name cleanup: GROUP_site_x_SiteManager
                                    // with permission name SiteManager becomes
                                    // _site_x_SiteManager, then _site_x, and then has its
                                    // underscores trimmed.
                                    string permissionName = permission.Name;

                                    // For a group, the literal "GROUP" and a trailing "_" + permission
                                    // name (a site group's role) are removed from the authority id
                                    // before trimming underscores.
                                    string userOrGroupName = isGroup ? Regex.Replace(permission.AuthorityId.Replace("GROUP", string.Empty), "_" + Regex.Escape(permissionName) + "$", string.Empty).Trim("_", false) : permission.AuthorityId;

                                    if (!isGroup)
                                    {
                                        // Matches the user by email first, then by ID, ignoring
                                        // case both times, and keeps the first match found.
                                        var peopleInfo = OMigrationConfigPackage.AlfrescoUsers.Where(u => u.Email != null && u.Email.Equals(userOrGroupName, StringComparison.InvariantCultureIgnoreCase))?.FirstOrDefault();
                                        peopleInfo = (peopleInfo != null) ? peopleInfo : OMigrationConfigPackage.AlfrescoUsers.Where(u => u.ID.Equals(userOrGroupName, StringComparison.InvariantCultureIgnoreCase))?.FirstOrDefault();

                                        if (peopleInfo != null)
                                        {
                                            // For a matched user, the Alfresco ID becomes the
                                            // login name and the user's Name becomes the display
                                            // name.
                                            loginName = peopleInfo.ID;
                                            displayName = peopleInfo.Name;
                                        }
                                    }
                                    // Groups and unmatched users fall back to the cleaned
                                    // authority name for both Name and LoginName. Email always
                                    // holds that cleaned name, even for groups.
                                    permissions.Add(new PermissionInfo()
                                    {
                                        Name = displayName ?? userOrGroupName,
                                        Email = userOrGroupName,
                                        LoginName = loginName ?? userOrGroupName,
                                        PermissionLevels = base.GetSPPermissionLevelByAlfrescoName(permissionName),
                                        PrincipalType = isGroup ? PrincipalType.Group : PrincipalType.User
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The exception is swallowed here. Only a Migrate action records a PermissionError
                // tag, and any permissions added before the failure are still returned.
                if (actionType == ActionType.Migrate)
                {
                    tags.Add(WarningOrErrorTag.PermissionError);
                }
            }

            // Permissions and tags are returned together, so a caller can see a partial list
            // alongside its error tag.
            return Tuple.Create(permissions, tags);
        }
    }
}

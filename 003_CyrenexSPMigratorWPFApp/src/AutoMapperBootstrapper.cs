/*
 * Registers AutoMapper's static maps between SharePoint, security, governance and Teams models,
 * the WPF dialogs' row types, view models and Azure table entities, and adds hand-written
 * converters for managed-metadata term trees and list details. Initialize must run before any
 * Mapper.Map call, because it builds the static Mapper's configuration in a single lambda. The
 * term-group map calls ConvertMetaDataTermSetToSKTermSet, which hands each set's terms to the
 * recursive ConvertMetaDataTermsToSKTerms, so whole term trees are built by hand inside one map.
 * Table entities keep their keys as RowKey and PartitionKey strings, which the maps parse into
 * Guids and format back, and nullable dates become DateTime.MinValue and back.
 */
using AutoMapper;
using Caliburn.Micro;
using Microsoft.WindowsAzure.Storage.Table;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.Models.AzureDataModels;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Mapping;
using Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.MetadataFieldMappingDialog;
using Cyrenex.SPMigrator.WPF.App.Dialogs.PermissionLevelMappingsDialog;
using Cyrenex.SPMigrator.WPF.App.Dialogs.UsersGroupsMappingDialog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
// The online report wraps the log's raw operation text; SKModels.Governance.AuditOperation is the enum of known operations.
using AuditOperation = Cyrenex.SKGovernance.Services.Models.AzureDataModels.AuditOperation;
// The maps name the dialogs' row types through their namespaces.
using UsersGroupsMappingDialog = Cyrenex.SPMigrator.WPF.App.Dialogs.UsersGroupsMappingDialog;
using PermissionLevelMappingsDialog = Cyrenex.SPMigrator.WPF.App.Dialogs.PermissionLevelMappingsDialog;

namespace Cyrenex.SPMigrator.WPF.App
{
    /// <summary>
    /// Has only static members and keeps no state of its own; everything it registers lives in
    /// AutoMapper's static Mapper.
    /// </summary>
    public class AutoMapperBootstrapper
    {
        #region "End user methods"

        /// <summary>
        /// Initalize Mappings
        /// </summary>
        public static void Initialize()
        {
            // Every map is registered inside this one lambda; a second call to Mapper.Initialize
            // replaces the whole configuration rather than adding to it.
            Mapper.Initialize(config =>
            {
                // The content type's Id wrapper is unwrapped to its Value, and IsItem is the
                // negation of IsFolder, so a folder content type arrives with IsItem false.
                config.CreateMap<SKContentTypeBase, VMContentType>().ForMember(d => d.Id, map => map.MapFrom(s => s.Id.Value)).ForMember(d => d.IsItem, map => map.MapFrom(s => !s.IsFolder));
                // Rebuilds the Id wrapper from the view model's string and derives IsFolder as the
                // negation of IsItem, mirroring the map above.
                config.CreateMap<VMContentType, SKContentTypeBase>().ForMember(d => d.Id, map => map.MapFrom(s => new SKContentTypeId(s.Id))).ForMember(d => d.IsFolder, map => map.MapFrom(s => !s.IsItem));
                // Only a DocumentLibrary base type becomes a DocumentLibrary node; every other
                // base type becomes List. Null or empty text becomes string.Empty, and trailing
                // slashes are cut from both URLs, so "/sites/a/" is stored as "/sites/a".
                config.CreateMap<SKListOrLibrary, Resource>().ForMember(d => d.NodeType, map => map.MapFrom(s => (s.BaseType == BaseType.DocumentLibrary) ? SharePointSiteObject.DocumentLibrary : SharePointSiteObject.List)).ForMember(d => d.Name, map => map.MapFrom(s => string.IsNullOrEmpty(s.Title) ? string.Empty : s.Title)).ForMember(d => d.ID, map => map.MapFrom(s => s.Id.ToString())).ForMember(d => d.InternalName, map => map.MapFrom(s => string.IsNullOrEmpty(s.InternalName) ? string.Empty : s.InternalName)).ForMember(d => d.ListTemplateID, map => map.MapFrom(s => s.TemplateID)).ForMember(d => d.ItemsCount, map => map.MapFrom(s => s.ItemCount)).ForMember(d => d.Url, map => map.MapFrom(s => (string.IsNullOrEmpty(s.Url) ? string.Empty : s.Url.TrimEnd('/')))).ForMember(d => d.SiteUrl, map => map.MapFrom(s => (string.IsNullOrEmpty(s.SiteUrl) ? string.Empty : s.SiteUrl.TrimEnd('/')))).ForMember(d => d.Description, map => map.MapFrom(s => string.IsNullOrEmpty(s.Description) ? string.Empty : s.Description));
                // In reverse, only DocumentLibrary nodes become DocumentLibrary; any other node
                // type, Web included, becomes GenericList. new Guid(s.ID) throws if ID is null or
                // not a GUID string.
                config.CreateMap<Resource, SKListOrLibrary>().ForMember(d => d.BaseType, map => map.MapFrom(s => s.NodeType == SharePointSiteObject.DocumentLibrary ? BaseType.DocumentLibrary : BaseType.GenericList)).ForMember(d => d.TemplateID, map => map.MapFrom(s => s.ListTemplateID)).ForMember(d => d.ItemCount, map => map.MapFrom(s => s.ItemsCount)).ForMember(d => d.Id, map => map.MapFrom(s => new Guid(s.ID)));
                // A web is always tagged as a Web node, and a null name becomes empty. The web's
                // own Url fills SiteUrl and is not trimmed.
                config.CreateMap<SKWeb, Resource>().ForMember(d => d.NodeType, map => map.MapFrom(s => SharePointSiteObject.Web)).ForMember(d => d.Name, map => map.MapFrom(s => s.Name ?? string.Empty)).ForMember(d => d.SiteUrl, map => map.MapFrom(s => s.Url));
                // TermSets becomes null when the source list is null, empty, or holds exactly one
                // set whose id is Guid.Empty. Otherwise each set is converted by hand, so two
                // source sets give a list of two SKTermSet objects.
                config.CreateMap<MetaDataTermGroup, SKTermGroup>().ForMember(d => d.Id, map => map.MapFrom(s => s.GroupID)).ForMember(d => d.TermSets, map => map.MapFrom(s => (s.TermSets != null && s.TermSets.Count > 0) ? ((s.TermSets.Count == 1 && s.TermSets[0].TermSetID == Guid.Empty) ? null : s.TermSets.Select(set => ConvertMetaDataTermSetToSKTermSet(set)).ToList()) : null));
                // The store takes its name and id from the root fields, and its TermGroups
                // elements go through the group map above.
                config.CreateMap<MetaDataGroupSet, SKTermStore>().ForMember(d => d.Name, map => map.MapFrom(s => s.RootName)).ForMember(d => d.Id, map => map.MapFrom(s => s.RootID)).ForMember(d => d.TermGroups, map => map.MapFrom(s => s.TermGroups));
                config.CreateMap<UsersGroupsMappingDialog.UsersOrGroupsResource, SKPeopleOrGroupInfo>().ForMember(d => d.SourceUserOrGroup, map => map.MapFrom(s => s.SourceUserOrGroup)).ForMember(d => d.DestUserOrGroup, map => map.MapFrom(s => s.DestUserOrGroup));
                config.CreateMap<TemplateResource, TemplateInfo>();
                // The dialog row's DestUserOrGroup value becomes the mapped permission level.
                config.CreateMap<PermissionLevelMappingsDialog.PermissionLevelResource, SKPermission>().ForMember(d => d.MappedPermissionLevel, map => map.MapFrom(s => s.DestUserOrGroup));
                // Maps in both directions between the dialog and model classes that share a name;
                // members are matched by name.
                config.CreateMap<Dialogs.PropertiesColumnMapping, SKModels.Mapping.PropertiesColumnMapping>();
                config.CreateMap<SKModels.Mapping.PropertiesColumnMapping, Dialogs.PropertiesColumnMapping>();
                config.CreateMap<Dialogs.ContentTypeMapping, SKModels.Mapping.ContentTypeMapping>();
                config.CreateMap<SKModels.Mapping.ContentTypeMapping, Dialogs.ContentTypeMapping>();
                // Keywords come from the enterprise picker's selected keywords, or are null when
                // no picker is set. The reverse map has no such rule and copies by name only.
                config.CreateMap<MetaDataPropertiesColumnMapping, BulkMedataColumnMappings>().ForMember(dest => dest.EnterPriseKeywords, map => map.MapFrom(s => s.EnterprisePickerBase != null ? s.EnterprisePickerBase.SelectedKeywords : null));
                config.CreateMap<BulkMedataColumnMappings, MetaDataPropertiesColumnMapping>();
                // The fields collection changes its name between the two classes, so it is mapped
                // explicitly in both directions.
                config.CreateMap<ContentTypeAndItsFields, SKContentTypeAndItsFields>().ForMember(c => c.BulkMedataColumnMappings, map => map.MapFrom(cf => cf.Fields));
                config.CreateMap<SKContentTypeAndItsFields, ContentTypeAndItsFields>().ForMember(c => c.Fields, map => map.MapFrom(cf => cf.BulkMedataColumnMappings));
                // The source's Childrens collection fills the destination's Children.
                config.CreateMap<ResourceNode, SPObjectNode>().ForMember(d => d.Children, map => map.MapFrom(s => s.Childrens));
                // The node type, unique-permission flag and name are renamed to the
                // security-manager web's members.
                config.CreateMap<Resource, SMWeb>().ForMember(d => d.SPSiteObject, map => map.MapFrom(s => s.NodeType)).ForMember(d => d.HasUniqueRoleAssignments, map => map.MapFrom(s => s.HasUniquePermission)).ForMember(d => d.WebTitle, map => map.MapFrom(s => s.Name));
                // SiteId is formatted as a string to fill Resource.ID.
                config.CreateMap<SMResource, Resource>().ForMember(d => d.ID, map => map.MapFrom(s => s.SiteId.ToString())).ForMember(d => d.NodeType, map => map.MapFrom(s => s.SPSiteObject));
                // The raw operation text is wrapped in the aliased governance AuditOperation
                // through its constructor.
                config.CreateMap<AuditDetailedReport, AuditDetailedOnlineReport>().ForMember(a => a.Operation, m => m.MapFrom(v => new AuditOperation(v.Operation)));
                // Each version-specific site type flattens into SPO365TenantSite by member name.
                // The identity map lets Mapper.Map copy one tenant site into another.
                config.CreateMap<SPO365TenantSite, SKSiteProperties>();
                config.CreateMap<SPO365TenantSite, SKSiteItem>();
                config.CreateMap<SPSiteProperties, SPO365TenantSite>();
                config.CreateMap<SP10Site, SPO365TenantSite>();
                config.CreateMap<SP13Site, SPO365TenantSite>();
                config.CreateMap<SP16Site, SPO365TenantSite>();
                config.CreateMap<SP19Site, SPO365TenantSite>();
                config.CreateMap<SPO365Site, SPO365TenantSite>();
                config.CreateMap<SPO365TenantSite, SPO365TenantSite>();
                // Webs from each version map onto SPO365Web by member name, including a same-type
                // copy map.
                config.CreateMap<SPWebProperties, SPO365Web>();
                config.CreateMap<SP10Web, SPO365Web>();
                config.CreateMap<SP13Web, SPO365Web>();
                config.CreateMap<SP16Web, SPO365Web>();
                config.CreateMap<SP19Web, SPO365Web>();
                config.CreateMap<SPO365Web, SPO365Web>();
                // Lists from each version map onto SPO365List by member name, including a
                // same-type copy map.
                config.CreateMap<SPListProperties, SPO365List>();
                config.CreateMap<SP2010List, SPO365List>();
                config.CreateMap<SP2013List, SPO365List>();
                config.CreateMap<SP2016List, SPO365List>();
                config.CreateMap<SP2019List, SPO365List>();
                config.CreateMap<SPO365List, SPO365List>();
                // Table entities map to their in-memory models by member name, with no key
                // conversion.
                config.CreateMap<SPO365TenantSiteEntity, SPO365TenantSite>();
                config.CreateMap<SPO365WebEntity, SPO365Web>();
                config.CreateMap<SPO365ListEntity, SPO365List>();
                config.CreateMap<SMUserEntity, SMUser>();
                config.CreateMap<SMGroupEntity, SMGroup>();
                config.CreateMap<SPRoleAssignment, SKMRoleAssignment>();
                config.CreateMap<SKMRoleAssignment, SPRoleAssignment>();
                // Scope is parsed as a relative Uri, so an absolute URL string throws
                // UriFormatException and a null scope throws ArgumentNullException.
                config.CreateMap<SPColumn, SKField>().ForMember(d => d.Scope, map => map.MapFrom(s => new Uri(s.Scope, UriKind.Relative)));
                // Turns Scope back into text through Uri.ToString.
                config.CreateMap<SKField, SPColumn>().ForMember(d => d.Scope, map => map.MapFrom(s => s.Scope.ToString()));
                // The job id is kept as the entity's RowKey string and parsed into a Guid.
                config.CreateMap<DataCollection, DataCollectionJob>().ForMember(d => d.Id, map => map.MapFrom(s => new Guid(s.RowKey)));
                // RowKey holds the id and PartitionKey holds the name. The stored int is cast to
                // ScheduleInterval without checking, so an undefined number keeps its raw value.
                config.CreateMap<ScheduleConfigInfoModel, ScheduleConfigInfo>().ForMember(d => d.Id, map => map.MapFrom(s => new Guid(s.RowKey))).ForMember(d => d.Name, map => map.MapFrom(s => s.PartitionKey)).ForMember(d => d.ScheduleInterval, map => map.MapFrom(s => (ScheduleInterval)s.ScheduleInterval));
                // Reverses the schedule map: id to RowKey, name to PartitionKey, and the enum
                // stored as an int.
                config.CreateMap<ScheduleConfigInfo, ScheduleConfigInfoModel>().ForMember(d => d.RowKey, map => map.MapFrom(s => s.Id.ToString())).ForMember(d => d.PartitionKey, map => map.MapFrom(s => s.Name)).ForMember(d => d.ScheduleInterval, map => map.MapFrom(s => (int)s.ScheduleInterval));
                // RowKey holds the tenant id, PartitionKey holds the license key, and the stored
                // int is cast to SharePointVersion.
                config.CreateMap<MasterEntity, Tenant>().ForMember(d => d.Id, map => map.MapFrom(s => new Guid(s.RowKey))).ForMember(d => d.SharePointVersion, map => map.MapFrom(s => (SharePointVersion)s.SharePointVersion)).ForMember(d => d.LicenseKey, map => map.MapFrom(s => s.PartitionKey));
                // Writes the tenant back: id to RowKey, license key to PartitionKey, and the
                // version as an int.
                config.CreateMap<Tenant, MasterEntity>().ForMember(d => d.RowKey, map => map.MapFrom(s => s.Id.ToString())).ForMember(d => d.SharePointVersion, map => map.MapFrom(s => (int)s.SharePointVersion)).ForMember(d => d.PartitionKey, map => map.MapFrom(s => s.LicenseKey));
                config.CreateMap<ScheduleConfigInfoModel, ScheduleConfigInfo>().ForMember(d => d.Id, map => map.MapFrom(s => new Guid(s.RowKey))).ForMember(d => d.ScheduleInterval, map => map.MapFrom(s => (ScheduleInterval)s.ScheduleInterval)).ForMember(d => d.Name, map => map.MapFrom(s => s.PartitionKey));
                // The preference's id becomes RowKey, the user login name becomes PartitionKey,
                // and the connection type is stored as an int.
                config.CreateMap<UserPreference, UserPreferenceModel>().ForMember(d => d.RowKey, map => map.MapFrom(s => s.Id.ToString())).ForMember(d => d.ConenctionType, map => map.MapFrom(s => (int)s.ConenctionType)).ForMember(d => d.PartitionKey, map => map.MapFrom(s => s.UserLoginName));
                // PartitionKey holds the job id. Missing sync dates become DateTime.MinValue, so
                // the model never holds null.
                config.CreateMap<SiteCollectionEntity, SiteCollection>().ForMember(d => d.Id, map => map.MapFrom(s => new Guid(s.RowKey))).ForMember(d => d.JobId, map => map.MapFrom(s => new Guid(s.PartitionKey))).ForMember(d => d.LastSyncDate, map => map.MapFrom(s => s.LastSyncDate ?? DateTime.MinValue)).ForMember(d => d.LastSyncTime, map => map.MapFrom(s => s.LastSyncTime ?? DateTime.MinValue)).ForMember(d => d.LastSyncedJobHistoryId, map => map.MapFrom(s => s.LastSyncedJobHistoryId));
                // DateTime.MinValue is written back as null, so a site that was never synced
                // round-trips as null rather than year 1.
                config.CreateMap<SiteCollection, SiteCollectionEntity>().ForMember(d => d.RowKey, map => map.MapFrom(s => s.Id.ToString())).ForMember(d => d.PartitionKey, map => map.MapFrom(s => s.JobId.ToString())).ForMember(d => d.LastSyncDate, map => map.MapFrom(s => s.LastSyncDate == DateTime.MinValue ? null : (DateTime?)s.LastSyncDate)).ForMember(d => d.LastSyncTime, map => map.MapFrom(s => s.LastSyncTime == DateTime.MinValue ? null : (DateTime?)s.LastSyncTime)).ForMember(d => d.LastSyncedJobHistoryId, map => map.MapFrom(s => s.LastSyncedJobHistoryId));
                // SiteColJobId is stored as a string and parsed, and a null start or end time
                // becomes DateTime.MinValue.
                config.CreateMap<SiteCollectionJobHistroryEntity, SiteCollectionJobHistory>().ForMember(d => d.Id, map => map.MapFrom(s => new Guid(s.RowKey))).ForMember(d => d.JobId, map => map.MapFrom(s => new Guid(s.PartitionKey))).ForMember(d => d.SiteColJobId, map => map.MapFrom(s => new Guid(s.SiteColJobId))).ForMember(d => d.StartTime, map => map.MapFrom(s => (s.StartTime == null ? DateTime.MinValue : (DateTime)s.StartTime))).ForMember(d => d.EndTime, map => map.MapFrom(s => (s.EndTime == null ? DateTime.MinValue : (DateTime)s.EndTime)));
                // Start and end times equal to DateTime.MinValue are stored as null, and
                // SiteColJobId is formatted back to a string.
                config.CreateMap<SiteCollectionJobHistory, SiteCollectionJobHistroryEntity>().ForMember(d => d.RowKey, map => map.MapFrom(s => s.Id.ToString())).ForMember(d => d.PartitionKey, map => map.MapFrom(s => s.JobId.ToString())).ForMember(d => d.StartTime, map => map.MapFrom(s => s.StartTime == DateTime.MinValue ? null : (DateTime?)s.StartTime)).ForMember(d => d.EndTime, map => map.MapFrom(s => s.EndTime == DateTime.MinValue ? null : (DateTime?)s.EndTime)).ForMember(d => d.SiteColJobId, map => map.MapFrom(s => s.SiteColJobId.ToString()));
                // Tenant job history follows the same key and date rules as site-collection
                // history, without the site-collection job id.
                config.CreateMap<TenantJobHistoryEntity, JobHistory>().ForMember(d => d.Id, map => map.MapFrom(s => new Guid(s.RowKey))).ForMember(d => d.JobId, map => map.MapFrom(s => new Guid(s.PartitionKey))).ForMember(d => d.StartTime, map => map.MapFrom(s => (s.StartTime == null ? DateTime.MinValue : (DateTime)s.StartTime))).ForMember(d => d.EndTime, map => map.MapFrom(s => (s.EndTime == null ? DateTime.MinValue : (DateTime)s.EndTime)));
                // Writes tenant job history back to the entity, turning DateTime.MinValue times
                // into null and the Guids into key strings.
                config.CreateMap<JobHistory, TenantJobHistoryEntity>().ForMember(d => d.RowKey, map => map.MapFrom(s => s.Id.ToString())).ForMember(d => d.PartitionKey, map => map.MapFrom(s => s.JobId.ToString())).ForMember(d => d.StartTime, map => map.MapFrom(s => s.StartTime == DateTime.MinValue ? null : (DateTime?)s.StartTime)).ForMember(d => d.EndTime, map => map.MapFrom(s => s.EndTime == DateTime.MinValue ? null : (DateTime?)s.EndTime));
            });
        }

        /// <summary>
        /// Returns null, not an empty bag, for a null or empty list. Each term is copied field by
        /// field, and its children are converted by recursing on this method, so the recursion is
        /// as deep as the tree. A ConcurrentBag does not keep insertion order, so siblings may not
        /// come out in list order.
        /// </summary>
        public static ConcurrentBag<SKTerm> ConvertMetaDataTermsToSKTerms(List<MetaDataTerm> metaDataTerms)
        {
            if (metaDataTerms != null && metaDataTerms.Count > 0)
            {
                ConcurrentBag<SKTerm> skTerms = new ConcurrentBag<SKTerm>();

                foreach (MetaDataTerm metaDataTerm in metaDataTerms)
                {
                    SKTerm skTerm = new SKTerm()
                    {
                        Label = metaDataTerm.Name,
                        Id = metaDataTerm.TermId,
                        DescriptionByLanguage = metaDataTerm.DescriptionByLanguage,
                        TermSet = metaDataTerm.TermSet,
                        Description = metaDataTerm.Description,
                    };
                    // The null-conditional Count is false when Terms is null, so leaf terms get
                    // Terms set to null.
                    if (metaDataTerm.Terms?.Count > 0)
                    {
                        // Copies the children into a new list before recursing, because this
                        // method takes a List.
                        var childTerms = ConvertMetaDataTermsToSKTerms(metaDataTerm.Terms.ToList());
                        if (childTerms?.Count > 0)
                        {
                            skTerm.Terms = new ConcurrentBag<SKTerm>(childTerms);
                        }
                        else
                        {
                            skTerm.Terms = null;
                        }
                    }
                    else
                    {
                        skTerm.Terms = null;
                    }
                    skTerms.Add(skTerm);
                }
                return skTerms;
            }
            return null;
        }

        /// <summary>
        /// Returns null for a null set. A set with no terms gets Terms null, because the term
        /// converter returns null for a null or empty list.
        /// </summary>
        public static SKTermSet ConvertMetaDataTermSetToSKTermSet(MetaDataTermSet metaDataTermSet)
        {
            if (metaDataTermSet != null)
            {
                SKTermSet skTermSet = new SKTermSet()
                {
                    TermGroup = metaDataTermSet.Group,
                    Id = metaDataTermSet.TermSetID,
                    IsAvailableForTagging = metaDataTermSet.IsAvailableForTagging,
                    StakeHolders = metaDataTermSet.StakeHolders,
                    Contact = metaDataTermSet.Contact,
                    CustomSortOrder = metaDataTermSet.CustomSortOrder,
                    IsOpenforTermCreation = metaDataTermSet.IsOpenforTermCreation,
                    CustomProperties = metaDataTermSet.CustomProperties,
                    TermSetType = metaDataTermSet.TermSetType,
                    Label = metaDataTermSet.Label,
                    NameByLanguage = metaDataTermSet.NameByLanguage,
                    Description = metaDataTermSet.Description,
                    Terms = ConvertMetaDataTermsToSKTerms(metaDataTermSet.Terms?.ToList())
                };
                return skTermSet;
            }

            return null;
        }

        /// <summary>
        /// Converts one term with the same field copies as the loop in
        /// ConvertMetaDataTermsToSKTerms. Its children are null when it has none.
        /// </summary>
        public static SKTerm ConvertMetaDataTermToSKTerm(MetaDataTerm metaDataTerm)
        {
            if (metaDataTerm != null)
            {
                SKTerm term = new SKTerm()
                {
                    Label = metaDataTerm.Name,
                    Id = metaDataTerm.TermId,
                    DescriptionByLanguage = metaDataTerm.DescriptionByLanguage,
                    TermSet = metaDataTerm.TermSet,
                    Description = metaDataTerm.Description,
                    Terms = ConvertMetaDataTermsToSKTerms(metaDataTerm?.Terms?.ToList())
                };
                return term;
            }

            return null;
        }

        /// <summary>
        /// Copies only ID, Name, SiteUrl and Url. A null resource yields an empty
        /// ListAdditionalInfo, never null.
        /// </summary>
        public static ListAdditionalInfo ConvertReourceToListAdditionalInfo(Resource resource)
        {
            if (resource != null)
                return new ListAdditionalInfo()
                { ID = resource.ID, Name = resource.Name, SiteUrl = resource.SiteUrl, Url = resource.Url };

            return new ListAdditionalInfo() { };
        }

        /// <summary>
        /// The reverse of the method above copies the same four fields. A null input yields a new
        /// Resource with every member at its default.
        /// </summary>
        public static Resource ConvertListAdditionalInfoToReource(ListAdditionalInfo listAdditionalInfo)
        {
            if (listAdditionalInfo != null)
                return new Resource()
                { ID = listAdditionalInfo.ID, Name = listAdditionalInfo.Name, SiteUrl = listAdditionalInfo.SiteUrl, Url = listAdditionalInfo.Url };

            return new Resource();
        }
        #endregion
    }
}

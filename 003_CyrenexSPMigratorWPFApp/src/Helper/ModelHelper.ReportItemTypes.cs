/*
 * Chooses which report item types a report screen offers, from three inputs: the report module,
 * the selected resource filter type and whether more than one resource is selected. It also builds
 * one combined list of template graph information. GetReportItemTypes keeps no state and builds a
 * new list on every call, so callers may change the returned list freely. In each case the entries
 * come back in the order they are written in the code. GetAllTemplates joins the results of five
 * default-template getters of this class, in a fixed order.
 */
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.WPF.App.Governance.Reports;
using System.Collections.Generic;
using Cyrenex.SKGovernance.Services.Models;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static partial class ModelHelper
    {
        /// <summary>
        /// Branches first on the module, then on the filter type, then on the selection flag. Some
        /// modules ignore the flag, and some ignore it for certain filter types. The files and
        /// archive modules test the filter type for Libraries, while the other modules test it for
        /// Sites. A module with no case here gets an empty list, not null.
        /// </summary>
        public static List<ReportItemType> GetReportItemTypes(bool ismultipleSelected, ResourseFilterType selectedResourseFilterType,
             ReportModule reportModule)
        {
            // This list is returned only when no case matches the module, because every case
            // returns its own list. Callers can therefore enumerate the result without a null
            // check.
            List<ReportItemType> itemTypes = new List<ReportItemType>();

            // Every path inside each case ends in a return statement. This satisfies the C# rule
            // that a switch section cannot fall through, so these cases need no break.
            switch (reportModule)
            {
                case ReportModule.SitePermissionReports:
                    // Every filter type other than Sites, including Libraries, goes to the else
                    // branch.
                    if (selectedResourseFilterType == ResourseFilterType.Sites)
                    {
                        // With Sites and a multiple selection, the list also contains
                        // FullcontrolAccess, which gives six entries. A single selection gets five
                        // entries.
                        if (ismultipleSelected)
                        {
                            return new List<ReportItemType>
                            {
                                ReportItemType.InheritancePriviledges,
                                ReportItemType.IndividualPermissions,
                                ReportItemType.OverallPermissions,
                                ReportItemType.StartAsResourceOwner,
                                ReportItemType.FullcontrolAccess,
                                ReportItemType.SiteOwners
                            };
                        }
                        return new List<ReportItemType>
                        {
                            ReportItemType.InheritancePriviledges,
                            ReportItemType.IndividualPermissions,
                            ReportItemType.OverallPermissions,
                            ReportItemType.StartAsResourceOwner,
                            ReportItemType.SiteOwners
                        };
                    }
                    else
                    {
                        // For filter types other than Sites, a multiple selection keeps SiteOwners
                        // (five entries). A single selection drops it and gets only the first four
                        // entries.
                        if (ismultipleSelected)
                        {
                            return new List<ReportItemType>
                            {
                                ReportItemType.InheritancePriviledges,
                                ReportItemType.IndividualPermissions,
                                ReportItemType.OverallPermissions,
                                ReportItemType.StartAsResourceOwner,
                                ReportItemType.SiteOwners
                            };
                        }
                        return new List<ReportItemType>
                        {
                            ReportItemType.InheritancePriviledges,
                            ReportItemType.IndividualPermissions,
                            ReportItemType.OverallPermissions,
                            ReportItemType.StartAsResourceOwner
                        };
                    }
                // For Sites, both branches below return the same nine entries, so the selection
                // flag does not change the result here.
                case ReportModule.UserLinksReports:
                    if (selectedResourseFilterType == ResourseFilterType.Sites)
                    {
                        if (ismultipleSelected)
                        {
                            return new List<ReportItemType>
                            {
                                ReportItemType.Users,
                                ReportItemType.Groups,
                                ReportItemType.StealthSharing,
                                ReportItemType.ExternalUser,
                                ReportItemType.GuestUser,
                                ReportItemType.Guest,
                                ReportItemType.GuestDomains,
                                ReportItemType.ExternalSharing,
                                ReportItemType.GlobalAdmin
                            };
                        }
                        return new List<ReportItemType>
                        {
                            ReportItemType.Users,
                            ReportItemType.Groups,
                            ReportItemType.StealthSharing,
                            ReportItemType.ExternalUser,
                            ReportItemType.GuestUser,
                            ReportItemType.Guest,
                            ReportItemType.GuestDomains,
                            ReportItemType.ExternalSharing,
                            ReportItemType.GlobalAdmin
                        };
                    }
                    // For filter types other than Sites, the list drops ExternalUser, GuestDomains
                    // and ExternalSharing. A multiple selection keeps GlobalAdmin (six entries),
                    // and a single selection leaves it out (five entries).
                    if (ismultipleSelected)
                    {
                        return new List<ReportItemType>
                        {
                            ReportItemType.Users,
                            ReportItemType.Groups,
                            ReportItemType.StealthSharing,
                            ReportItemType.GuestUser,
                            ReportItemType.Guest,
                            ReportItemType.GlobalAdmin
                        };
                    }
                    return new List<ReportItemType>
                    {
                        ReportItemType.Users,
                        ReportItemType.Groups,
                        ReportItemType.StealthSharing,
                        ReportItemType.GuestUser,
                        ReportItemType.Guest
                    };
                // This module ignores the selection flag. Sites gets thirteen entries. Any other
                // filter type gets eight entries, without ExternalLibraries, IWBLibraries,
                // IWBWorkspaces, SiteswiseClassicPages and ContentTypeHUBSitesWiseLibrary.
                case ReportModule.SiteItemReports:
                    if (selectedResourseFilterType == ResourseFilterType.Sites)
                    {
                        return new List<ReportItemType>
                        {
                            ReportItemType.SitewiseWorkspaceTemplates,
                            ReportItemType.SitesByPolicyCheck,
                            ReportItemType.SiteswiseLibraries,
                            ReportItemType.SiteswiseLists,
                            ReportItemType.SiteswiseSubsites,
                            ReportItemType.OneNoteNotebooks,
                            ReportItemType.ExternalLibraries,
                            ReportItemType.ExternalLists,
                            ReportItemType.IWBLibraries,
                            ReportItemType.IWBLists,
                            ReportItemType.IWBWorkspaces,
                            ReportItemType.SiteswiseClassicPages,
                            ReportItemType.ContentTypeHUBSitesWiseLibrary
                        };
                    }
                    // These eight entries keep the same relative order as in the Sites list, with
                    // the Sites-only entries removed.
                    return new List<ReportItemType>
                        {
                            ReportItemType.SitewiseWorkspaceTemplates,
                            ReportItemType.SitesByPolicyCheck,
                            ReportItemType.SiteswiseLibraries,
                            ReportItemType.SiteswiseLists,
                            ReportItemType.SiteswiseSubsites,
                            ReportItemType.OneNoteNotebooks,
                            ReportItemType.ExternalLists,
                            ReportItemType.IWBLists
                        };
                // This module also ignores the selection flag. The only difference between the two
                // lists is SitesNoTeamsAccess, which appears only for Sites: eleven entries
                // against ten.
                case ReportModule.SharePointWOTeamsReports:
                    if (selectedResourseFilterType == ResourseFilterType.Sites)
                    {
                        return new List<ReportItemType>
                        {
                            ReportItemType.NoTeamsSites,
                            ReportItemType.O365GroupsNotAssociated,
                            ReportItemType.O365GroupNotTeamEnabled,
                            ReportItemType.SitesNoTeamsAccess,
                            ReportItemType.PrivateChannelSite,
                            ReportItemType.UnlicensedTeamsSite,
                            ReportItemType.SharedChannelSite,
                            ReportItemType.SharedChannelPrivateChannel,
                            ReportItemType.O365GroupsWithoutGroupFilesFolder,
                            ReportItemType.DanglingSite,
                            ReportItemType.TeamSiteandChannelSiteoutofSyncMode
                        };
                    }
                    return new List<ReportItemType>
                        {
                            ReportItemType.NoTeamsSites,
                            ReportItemType.O365GroupsNotAssociated,
                            ReportItemType.O365GroupNotTeamEnabled,
                            ReportItemType.PrivateChannelSite,
                            ReportItemType.UnlicensedTeamsSite,
                            ReportItemType.SharedChannelSite,
                            ReportItemType.SharedChannelPrivateChannel,
                            ReportItemType.O365GroupsWithoutGroupFilesFolder,
                            ReportItemType.DanglingSite,
                            ReportItemType.TeamSiteandChannelSiteoutofSyncMode
                        };
                case ReportModule.ArchiveReports:
                    // Only the combination of Libraries and a single selection yields an empty
                    // list. For example, Libraries with a multiple selection, or Sites with a
                    // single selection, both reach the eleven-entry list below.
                    if (selectedResourseFilterType == ResourseFilterType.Libraries && !ismultipleSelected)
                    {
                        return new List<ReportItemType>();
                    }
                    // This list is the same for every filter type and selection state that passes
                    // the check above.
                    return new List<ReportItemType>
                    {
                        ReportItemType.ApproachingMaxItemCount,
                        ReportItemType.ApproachingFileVersionCount,
                        ReportItemType.ApproachingStorageLimit,
                        ReportItemType.ApproachingMaxListsCount,
                        ReportItemType.ApproachingStoragePerGBLimit,
                        ReportItemType.AutoArchivedSites,
                        ReportItemType.ManualArchivedSite,
                        ReportItemType.NoArchivedSite,
                        ReportItemType.OverMaxFileSize,
                        ReportItemType.OverStorageQuota,
                        ReportItemType.SpacesTiedToGroups
                    };
                // Here the branch tests for Libraries, not Sites. Sites and every other filter
                // type take the else branch.
                case ReportModule.SharePointFilesReports:
                    if (selectedResourseFilterType == ResourseFilterType.Libraries)
                    {
                        // For Libraries, a multiple selection gets ten entries ending in
                        // LargestFilesExcel. A single selection gets eleven entries: it replaces
                        // LargestFilesExcel with LargestFilesDocuments_Excel and adds
                        // LargestFilesWord.
                        if (ismultipleSelected)
                        {
                            return new List<ReportItemType>
                            {
                                ReportItemType.FileSummaryStats,
                                ReportItemType.LargeFilesGreaterthanQuater,
                                ReportItemType.OldestFilebasedonModifiedDate,
                                ReportItemType.LargestNumVersions,
                                ReportItemType.NumFilesModified,
                                ReportItemType.NumFilesCreated,
                                ReportItemType.OverNumVersionLimit,
                                ReportItemType.LargestSizeonDisk,
                                ReportItemType.LargestFilesDocuments,
                                ReportItemType.LargestFilesExcel
                            };
                        }
                        // Apart from the last two entries, this list matches the
                        // multiple-selection list above, entry for entry and in the same order.
                        return new List<ReportItemType>
                        {
                            ReportItemType.FileSummaryStats,
                            ReportItemType.LargeFilesGreaterthanQuater,
                            ReportItemType.OldestFilebasedonModifiedDate,
                            ReportItemType.LargestNumVersions,
                            ReportItemType.NumFilesModified,
                            ReportItemType.NumFilesCreated,
                            ReportItemType.OverNumVersionLimit,
                            ReportItemType.LargestSizeonDisk,
                            ReportItemType.LargestFilesDocuments,
                            ReportItemType.LargestFilesDocuments_Excel,
                            ReportItemType.LargestFilesWord
                        };
                    }
                    else
                    {
                        // For filter types other than Libraries, a multiple selection gets
                        // fourteen entries. These add UnusedFiles, Last20ModifiedFiles and the
                        // OneNote, PDF and PowerPoint largest-file reports, but leave out
                        // LargestSizeonDisk.
                        if (ismultipleSelected)
                        {
                            return new List<ReportItemType>
                            {
                                ReportItemType.FileSummaryStats,
                                ReportItemType.UnusedFiles,
                                ReportItemType.LargeFilesGreaterthanQuater,
                                ReportItemType.OldestFilebasedonModifiedDate,
                                ReportItemType.Last20ModifiedFiles,
                                ReportItemType.LargestNumVersions,
                                ReportItemType.NumFilesModified,
                                ReportItemType.LargestFilesOneNote,
                                ReportItemType.LargestFilesPDF,
                                ReportItemType.NumFilesCreated,
                                ReportItemType.OverNumVersionLimit,
                                ReportItemType.LargestFilesPowerPoint,
                                ReportItemType.LargestFilesDocuments,
                                ReportItemType.LargestFilesExcel
                            };
                        }
                        // A single selection outside Libraries gets only six entries. Of these,
                        // LargestSizeonDisk is the one entry not offered for a multiple selection.
                        return new List<ReportItemType>
                        {
                            ReportItemType.FileSummaryStats,
                            ReportItemType.OverNumVersionLimit,
                            ReportItemType.LargestFilesPowerPoint,
                            ReportItemType.LargestSizeonDisk,
                            ReportItemType.LargestFilesDocuments,
                            ReportItemType.LargestFilesExcel
                        };
                    }
                // Modules without their own case leave the switch here and return the empty list
                // created at the start of the method.
                default:
                    break;
            }

            return itemTypes;

        }

        /// <summary>
        /// Builds a new list on every call by appending each getter's results in this order: site,
        /// list, list item, content type, then user group templates. Entries from one getter stay
        /// together and in that getter's order. AddRange does not remove duplicates, so any entry
        /// returned by more than one getter appears more than once.
        /// </summary>
        public static List<GraphInformation> GetAllTemplates()
        {
            var allTemplateData = new List<GraphInformation>();
            // The order of these AddRange calls decides where each template category sits in the
            // combined list. Reordering them changes the index ranges that each category occupies.
            allTemplateData.AddRange(GetDefaultSiteTemplates());
            allTemplateData.AddRange(GetDefaultListTemplates());
            allTemplateData.AddRange(GetDefaultListItemTemplates());
            allTemplateData.AddRange(GetDefaultContentTypeTemplates());
            allTemplateData.AddRange(GetDefaultUserGroupTemplates());
            // The combined list holds as many entries as the five getters returned together.
            return allTemplateData;
        }
    }
}

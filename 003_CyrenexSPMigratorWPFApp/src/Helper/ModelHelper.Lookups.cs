/*
 * Builds fixed lookup data for the WPF screens: multi-select combo box options for audit events
 * and audit scopes, migration type display names, chart colours keyed by enum value, legend and
 * tooltip items, a mapping from detailed security action types to broader categories, and the
 * column set for the sharing analytics grid. The methods share no state. Each method that returns
 * a collection or model builds a new one on every call, so one screen changing item selection does
 * not affect another. Hex colour strings go through ConvertColorToBrush before they reach legend
 * and tooltip models, while GetColor hands back the raw hex string.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.Reporting;
using NormeZo.Models.Charts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static partial class ModelHelper
    {
        #region Governance Report 

        /// <summary>
        /// Returns eleven audit event options with string Ids "1" to "11" in insertion order. Each
        /// option's DataItem is an AuditEvent whose display Name and AuditEventType are paired only
        /// here, so anything that filters by event should read AuditEventType rather than the Name
        /// text.
        /// </summary>
        public static BindableCollection<MultiSelectComboBoxItem> PrepareAuditEvents()
        {
            // BindableCollection raises collection change notifications, so a combo box bound to
            // it sees items added or removed later.
            var items = new BindableCollection<MultiSelectComboBoxItem>();
            items.Add(new MultiSelectComboBoxItem
            {
                DataItem = new AuditEvent { Name = "Opening or downloading documents, viewing items in lists, or viewing item properties", AuditEventType = AuditEventType.View }
               ,
                Id = "1"
            });
            items.Add(new MultiSelectComboBoxItem
            {
                DataItem = new AuditEvent { Name = "Editing items", AuditEventType = AuditEventType.Edit }
                ,
                Id = "2"
            });
            items.Add(new MultiSelectComboBoxItem
            {

                DataItem = new AuditEvent { Name = "Checking out or checking in items", AuditEventType = AuditEventType.CheckOutCheckedIn }
                ,
                Id = "3"

            });
            items.Add(new MultiSelectComboBoxItem
            {
                DataItem = new AuditEvent { Name = "Moving or copying items to another location in the site", AuditEventType = AuditEventType.Move }
                 ,
                Id = "4"
            });
            items.Add(new MultiSelectComboBoxItem
            {
                DataItem = new AuditEvent { Name = "Deleting or restoring items", AuditEventType = AuditEventType.Delete }
                ,
                Id = "5"
            });
            items.Add(new MultiSelectComboBoxItem
            {
                DataItem = new AuditEvent { Name = "Editing content types and columns", AuditEventType = AuditEventType.Definition }
                 ,
                Id = "6"
            });
            // The search text is paired with AuditEventType.CustomEvent, not with a
            // search-specific value.
            items.Add(new MultiSelectComboBoxItem
            {
                DataItem = new AuditEvent { Name = "Searching site content", AuditEventType = AuditEventType.CustomEvent }

                 ,
                Id = "7"
            });
            items.Add(new MultiSelectComboBoxItem
            {

                DataItem = new AuditEvent { Name = "Editing users and permissions", AuditEventType = AuditEventType.Administration }
                 ,
                Id = "8"
            });
            items.Add(new MultiSelectComboBoxItem
            {
                DataItem = new AuditEvent { Name = "Editing auditing settings and deleting audit log events", AuditEventType = AuditEventType.Auditing }
                 ,
                Id = "9"
            });
            items.Add(new MultiSelectComboBoxItem
            {
                DataItem = new AuditEvent { Name = "Workflow events", AuditEventType = AuditEventType.Workflow }
                 ,
                Id = "10"
            });
            // The "Custom events" option carries AuditEventType.All, so picking it passes All to
            // whatever consumes the selection.
            items.Add(new MultiSelectComboBoxItem
            {
                DataItem = new AuditEvent { Name = "Custom events", AuditEventType = AuditEventType.All }
                 ,
                Id = "11"
            });


            // The list order is the display order, because nothing here sorts the items.
            return items;
        }

        /// <summary>
        /// Returns six audit scope options whose DataItem Name holds an AuditItemType value rather
        /// than text. Ids run "1" to "6" and restart from the numbering used for audit events, so
        /// an Id is unique only within one returned collection.
        /// </summary>
        public static BindableCollection<MultiSelectComboBoxItem> PrepareAuditScopes()
        {
            var items = new BindableCollection<MultiSelectComboBoxItem>();
            items.Add(new MultiSelectComboBoxItem
            {
                DataItem = new AuditScope { Name = AuditItemType.FileShared }
                ,
                Id = "1"
            });
            items.Add(new MultiSelectComboBoxItem
            {
                DataItem = new AuditScope { Name = AuditItemType.List }
                ,
                Id = "2"
            });
            items.Add(new MultiSelectComboBoxItem
            {

                DataItem = new AuditScope { Name = AuditItemType.Library }
                ,
                Id = "3"

            });
            items.Add(new MultiSelectComboBoxItem
            {
                DataItem = new AuditScope { Name = AuditItemType.Web }
                 ,
                Id = "4"
            });
            items.Add(new MultiSelectComboBoxItem
            {
                DataItem = new AuditScope { Name = AuditItemType.Site }
                ,
                Id = "5"
            });

            items.Add(new MultiSelectComboBoxItem
            {
                DataItem = new AuditScope { Name = AuditItemType.Folder }
                ,
                Id = "6"
            });
            // The order runs FileShared, List, Library, Web, Site, Folder, as added above.
            return items;
        }

        #endregion

        #region Generic Migrataion Helper 

        /// <summary>
        /// Wraps a MigrationModule in a MigrationType and picks its display Name with a switch. A
        /// module that has no case here gets a MigrationType with its module set and Name never
        /// assigned by this method.
        /// </summary>
        public static MigrationType PrepareMigrationType(MigrationModule migrationModule)
        {
            // The module is set in the initializer before the switch, so it is present even when
            // no case matches.
            MigrationType migrationType = new MigrationType
            {
                 MigrationModule = migrationModule,
            };
            // Each case only sets the label, so adding a module means adding a case here or living
            // with an unassigned Name.
            switch (migrationModule)
            {
                case MigrationModule.MigrateSiteObjects:
                    migrationType.Name = "Migrate SharePoint Site Objects";
                    break;
                case MigrationModule.MigrateContent:
                    migrationType.Name = "Migrate SharePoint Content";
                    break;
                case MigrationModule.Export:
                    migrationType.Name = "Export from SharePoint";
                    break;
                case MigrationModule.Import:
                    migrationType.Name = "Import to SharePoint";
                    break;
                case MigrationModule.ExcelImport:
                    migrationType.Name = "Import Excel Data to SharePoint List";
                    break;
                case MigrationModule.DropboxToMO365:
                    migrationType.Name = "Import from  Dropbox";
                    break;
                case MigrationModule.OneDriveToMO365:
                    migrationType.Name = "Import from OneDrive";
                    break;
                case MigrationModule.BoxToMO365:
                    migrationType.Name = "Import from Box";
                    break;
                case MigrationModule.GoogleDriveToMO365:
                    migrationType.Name = "Import from Google Drive";
                    break;
                case MigrationModule.SPToTeams:
                    migrationType.Name = "SharePoint to Teams";
                    break;
                case MigrationModule.TeamToTeams:
                    migrationType.Name = "Teams to Teams";
                    break;
                case MigrationModule.TeamToTeamsContent:
                    migrationType.Name = "Teams to Teams Content";
                    break;
                case MigrationModule.SlackToTeams:
                    migrationType.Name = "Slack to Teams";
                    break;
                case MigrationModule.SlackToTeamsDM:
                    migrationType.Name = "Slack to Teams Direct Message";
                    break;
                case MigrationModule.SlackToTeamsContent:
                    migrationType.Name = "Slack to Teams Content";
                    break;
                case MigrationModule.AlfrescoToSPO:
                    migrationType.Name = "Alfresco to SharePoint Content";
                    break;
                case MigrationModule.SlackToTeamsUsersDM:
                    migrationType.Name = "Slacks to Teams Users Direct Messages";
                    break;
                case MigrationModule.SlackToTeamsPrivateChannel:
                    migrationType.Name = "Slack Private channels to Teams";
                    break;
                case MigrationModule.BulkMetaDataUpdate:
                    migrationType.Name = "Bulk Update List/Library Metadata";
                    break;
                case MigrationModule.ImportWithExternalMetadata:
                    migrationType.Name = "Import Using External Metadata";
                    break;
            }
            // The same object is returned whether or not a case matched.
            return migrationType;
        }
        #endregion

        /// <summary>
        /// Maps an enum value to a hex colour string by its underlying integer. For example, a
        /// member with value 9 gives "#0078D4". Values 14 to 16 and anything outside the listed
        /// cases fall to the default "#fd625e", which is also the colour for 0 and 19.
        /// </summary>
        public static string GetColor(Enum enumName)
        {
            // The try exists for the conversion below: a value that does not fit in Int32, such as
            // a large member of a ulong-backed enum, makes Convert.ToInt32 throw
            // OverflowException.
            try
            {
                // Convert.ToInt32 on a boxed enum reads its numeric value. A null argument
                // converts to 0, so null yields the first colour, "#fd625e".
                switch (Convert.ToInt32(enumName))
                {
                    case 0:
                        return "#fd625e";
                    case 1:
                        return "#3599b8";
                    case 2:
                        return "#fe9666";
                    case 3:
                        return "#7f898a";
                    case 4:
                        return "#a66999";
                    case 5:
                        return "#01b8aa";
                    case 6:
                        return "#C61919";
                    case 7:
                        return "#f2c80f";
                    case 8:
                        return "#8ad4eb";
                    case 9:
                        return "#0078D4";
                    case 10:
                        return "#374649";
                    case 11:
                        return "#4682B4";
                    case 12:
                        return "#4B0082";
                    case 13:
                        return "#6B8E23";
                    // Cases 14, 15 and 16 are absent, so those values take the default branch and
                    // share the first colour.
                    case 17:
                        return "#b148d2";
                    case 18:
                        return "#4b55bb";

                    // Values 19, 20 and 21 reuse the colours of 0, 1 and 2, so a chart whose
                    // series land on both ranges shows matching colours for them.
                    case 19:
                        return "#fd625e";
                    case 20:
                        return "#3599b8";
                    case 21:
                        return "#fe9666";

                    // Any unlisted value, including negatives, gets the same colour as 0.
                    default:
                        return "#fd625e";
                }
            }
            catch
            {
                // A failed conversion returns an empty string rather than a colour, so callers
                // that parse the result must handle "".
                return string.Empty;
            }
        }
        /// <summary>
        /// Builds the fixed legend for item migration status charts: seven entries in this order,
        /// each hex colour converted to a brush. The Discarded label comes from the enum's
        /// description through SKHelper, so it follows that description, while the other six labels
        /// are literal strings that must be kept in step with chart series by hand.
        /// </summary>
        public static List<LegendItem> PrepareItemMigrationStatusLables()
        {
            return new List<LegendItem>()
            {
                new LegendItem() { Name = "Success", Color =ConvertColorToBrush("#55BC53") },
                new LegendItem() { Name = "Error",   Color = ConvertColorToBrush("#CD3301") },
                new LegendItem() { Name = "Warning",  Color = ConvertColorToBrush("#FC9C0A") },
                new LegendItem() { Name = "Skipped",  Color = ConvertColorToBrush("#D7D7D7") },
                new LegendItem() { Name = "Cancelled", Color = ConvertColorToBrush("#FE7142")},
                new LegendItem() { Name = SKHelper.GetEnumDescription(ItemMigrationStatus.Discarded),  Color = ConvertColorToBrush("#858632") },
                new LegendItem() { Name = "Started", Color = ConvertColorToBrush("#6599FF") },
            };
        }

        /// <summary>
        /// Builds one legend entry with a numeric value. A space is appended to the name, so
        /// "Success" becomes "Success "; code that matches legend names against plain labels has to
        /// allow for it.
        /// </summary>
        public static LegendItem PrepareLegendItem(string name, double value, string color)
        {
            return new LegendItem()
            {
                Name = name + " ",
                Value = value,
                Color = ConvertColorToBrush(color)
            };
        }

        /// <summary>
        /// Builds a tooltip entry. The value is turned into text with double.ToString() under the
        /// current culture and prefixed with a space, so 1234.5 shows as " 1234.5" or " 1234,5"
        /// depending on the machine's culture settings.
        /// </summary>
        public static TooltipInfo PrepareTooltipInfo(string name, double value, string color)
        {
            return new TooltipInfo
            {
                Content = name,
                Color = ConvertColorToBrush(color),
                Value = " " + value.ToString(),
            };
        }
        #region Get Security Mode

        /// <summary>
        /// Collapses a detailed SecurityActionType into one of the broader SecurityAction
        /// categories by grouping cases that share a return. Any type not listed, including values
        /// added to the enum later, falls to the default and is reported as Other.
        /// </summary>
        public static SecurityAction GetSecurityAction(SecurityActionType securityActionType)
        {
            switch (securityActionType)
            {
                // Content edits and every delete action listed here count as Write.
                case SecurityActionType.EditFileContent:
                case SecurityActionType.EditListItem:
                case SecurityActionType.EditSiteContentType:
                case SecurityActionType.DeleteList:
                case SecurityActionType.DeleteFolder:
                case SecurityActionType.DeleteListItem:
                case SecurityActionType.DeleteFile:
                    {
                        return SecurityAction.Write;
                    }

                // Column edits, folder creation and content type creation are grouped as
                // DefinitionChanges.
                case SecurityActionType.EditListColumn:
                case SecurityActionType.EditSiteColumn:
                case SecurityActionType.CreateReportingManagerRequest:
                case SecurityActionType.CreateFolder:
                case SecurityActionType.CreateSiteContentType:
                    {
                        return SecurityAction.DefinitionChanges;
                    }
                // Role assignment, sharing link and drop-off link actions, among others, are
                // classed as Security.
                case SecurityActionType.AddRoleAssignment:
                case SecurityActionType.RemoveSharingLink:
                case SecurityActionType.DeleteWebCollection:
                case SecurityActionType.GrantDropOffLinkAccess:
                case SecurityActionType.CreateDropOffLink:
                case SecurityActionType.BreakRoleInheritance:
                case SecurityActionType.UpdateRoleAssignment:
                case SecurityActionType.UpdateDropOffLink:
                case SecurityActionType.AddListManagerRequest:
                case SecurityActionType.ApprovetListConfig:
                case SecurityActionType.DownloadDetectedSecureContentAttempted:
                case SecurityActionType.CreateReportExportSchedule:
                    {
                        return SecurityAction.Security;
                    }
                // UpdateAdminConfigSingle lands in Admin, while the other UpdateAdminConfig
                // variants below land in Automated.
                case SecurityActionType.CreateBillingProfile:
                case SecurityActionType.CreateSupportTicket:
                case SecurityActionType.UpdateAdminConfigSingle:
                case SecurityActionType.UpdateBillingProfile:
                case SecurityActionType.UserLoginFailed:
                    {
                        return SecurityAction.Admin;
                    }
                // Viewing and downloading actions count as View.
                case SecurityActionType.ViewListItem:
                case SecurityActionType.ViewPage:
                case SecurityActionType.DownloadSearchResult:
                case SecurityActionType.DownloadContentLibraryByLink:
                case SecurityActionType.ViewFile:
                case SecurityActionType.DownloadFile:
                    {
                        return SecurityAction.View;
                    }
                // Every UpdateAdminConfig variant in this group, including the plain one, is
                // classed as Automated.
                case SecurityActionType.UpdateAdminConfig:
                case SecurityActionType.UpdateAdminConfigOnAssignUsers:
                case SecurityActionType.UpdateAdminConfigOnSetDepartment:
                case SecurityActionType.UpdateAdminConfigOnSetEmployeeManager:
                case SecurityActionType.UpdateAdminConfigOnSetLocation:
                case SecurityActionType.UpdateAdminConfigOnUnassignUsers:
                    {
                        return SecurityAction.Automated;
                    }
                // These listed types return Other, the same result the default gives, so removing
                // them from the switch would not change the outcome.
                case SecurityActionType.CheckInFile:
                case SecurityActionType.CheckOutFile:
                case SecurityActionType.DiscardCheckOutFile:
                case SecurityActionType.HideContentDetected:
                case SecurityActionType.HidelinkDetected:
                case SecurityActionType.MailGuest:
                    {
                        return SecurityAction.Other;
                    }
                // Report retrieval, export and download are grouped as Reports.
                case SecurityActionType.GetReport:
                case SecurityActionType.ExportReport:
                case SecurityActionType.DownloadReport:
                    {
                        return SecurityAction.Reports;
                    }
                // Unlisted types are folded into Other instead of raising an error, so an unmapped
                // type is never flagged here.
                default:
                    return SecurityAction.Other;
            }
        }
        #endregion

        #region Governance Report Columns

        /// <summary>
        /// Starts a column list with a single header named Constant.SelectAll, with every other
        /// property left at its default. Callers append their real columns after it, which keeps
        /// the select-all entry first.
        /// </summary>
        private static List<DataGridHeader> FillAndGetDefaultValues()
        {
            var selectAllItem = new DataGridHeader()
            {
                Name = Constant.SelectAll                
            };

            return new List<DataGridHeader>()
            {
                selectAllItem
            };
        }
        /// <summary>
        /// Builds the sharing analytics grid header list: the select-all entry at index 0, followed
        /// by 27 data columns sorted by Name, 28 entries in all.
        /// </summary>
        public static List<DataGridHeader> GetSharingAnalyticsColumns()
        {
            var orgColumns = FillAndGetDefaultValues();

            // Eight columns start selected. The first four are also created with CanEnable false,
            // and four columns carry a ControlType. OrderBy on strings uses the default
            // culture-aware comparer, so "Id" sorts before "IP Address" (an ordinal comparison
            // would reverse them), and "Activity" comes before "Activity Date", "Activity On" and
            // "Activity Path".
            var defaultColumns = new List<DataGridHeader>()
            {
                   new DataGridHeader(){Name = "Activity", IsSelected=true, CanEnable=false,ControlType=SGFieldType.Multichoice},
                   new DataGridHeader(){Name = "Activity Date", IsSelected=true, CanEnable=false,ControlType=SGFieldType.DateTime},
                   new DataGridHeader(){Name = "Activity On",IsSelected=true, CanEnable=false,ControlType=SGFieldType.Choice},
                   new DataGridHeader(){Name = "User Name", IsSelected=true, CanEnable=false},
                   new DataGridHeader(){Name = "Site Name", IsSelected=true},
                   new DataGridHeader(){Name = "Details", IsSelected=true},
                   new DataGridHeader(){Name = "Activity Path", IsSelected=true},
                   new DataGridHeader(){Name = "Site"},
                   new DataGridHeader(){Name = "Site Collection Url"},
                   new DataGridHeader(){Name = "Web Id"},
                   new DataGridHeader(){Name = "Web Title", IsSelected=true},
                   new DataGridHeader(){Name = "Site Url"},
                   new DataGridHeader(){Name = "List Title"},
                   new DataGridHeader(){Name = "List Url"},
                   new DataGridHeader(){Name = "Source File Name"},
                   new DataGridHeader(){Name = "Source File Extension"},
                   new DataGridHeader(){Name = "Source Relative Url"},
                   new DataGridHeader(){Name = "User Id"},
                   new DataGridHeader(){Name = "User Email"},
                   new DataGridHeader(){Name = "Id"},
                   new DataGridHeader(){Name = "Modified Properties"},
                   new DataGridHeader(){Name = "Event Data"},
                   new DataGridHeader(){Name = "Unique Sharing Id"},
                   new DataGridHeader(){Name = "IP Address"},
                   new DataGridHeader(){Name = "User agent"},
                   new DataGridHeader(){Name = "Workload"},
                   new DataGridHeader(){Name="Record type",ControlType=SGFieldType.Choice}
            }.OrderBy(s => s.Name).ToList();

            // Appending after sorting keeps select-all at index 0 instead of placing it
            // alphabetically among the data columns.
            orgColumns.AddRange(defaultColumns);

            // Callers get a new list on each call, so selection changes stay local to one grid.
            return orgColumns;
        }
        #endregion
    }
}

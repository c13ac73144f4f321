/*
 * Prepares file-system and Alfresco items for a SharePoint destination list. It normalises
 * Created/Modified timestamps, picks a destination content type, maps MIME types and Alfresco role
 * names, and reads ordered Alfresco versions. It also decides whether an item already exists in
 * the destination. GetExistanceCheckCoumn picks which field mapping to compare on and reports
 * warnings or failures through OMigrationConfigPackage. CheckIsItemExistsInDestination rewrites a
 * source value to match the destination field type and compares it with the attributes of
 * destination list item XML nodes. OMigrationConfigPackage is the shared state for the logger,
 * module, Alfresco connection and current source and destination webs.
 */
using MimeTypes;
using Cyrenex.SharePoint.Alfresco.Services;
using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Xml;

namespace Cyrenex.SPMigrator.Connectors.Migration
{
    /// <summary> Cyrenex ShareDrive Migrator Class </summary>
    /// <seealso cref="T:Cyrenex.SPMigrator.Connectors.Migration.SKMigratorBase" />
    public partial class SCContentMigrator : SKMigratorBase, ISCContentMigrator
    {

        /// <summary>
        /// Sets the modified and created values.
        /// </summary>
        /// <param name="fieldValues">The field values.</param>
        private void SetModifiedAndCreatedValues(List<SKListItemFieldInfo> fieldValues)
        {
            // A null fieldValues list leaves both lookups null, so the method returns without
            // changing anything.
            var createdField = fieldValues?.FirstOrDefault((SKListItemFieldInfo af) =>
                    af.Name.EqualsInvariantNullCompatible("Created", null));
            var modifiedField = fieldValues?.FirstOrDefault((SKListItemFieldInfo af) =>
                    af.Name.EqualsInvariantNullCompatible("Modified", null));

            // Both fields must be present; if only one of them exists, neither is rewritten.
            if (createdField == null || modifiedField == null)
            {
                return;
            }

            try
            {
                // With getUtc false, the parsed wall-clock time is kept and not converted. Writing
                // it with a literal Z then drops the offset: "2021-03-04T10:20:30+02:00" becomes
                // "2021-03-04T10:20:30Z". An empty or unparseable value falls back to local now.
                DateTime fsCreated = GetDateForFsTimeStampField(createdField.Value, false);
                DateTime fsModified = GetDateForFsTimeStampField(modifiedField.Value, false);
                modifiedField.Value = fsModified.ToString("yyyy-MM-ddTHH\\:mm\\:ssZ");
                createdField.Value = fsCreated.ToString("yyyy-MM-ddTHH\\:mm\\:ssZ");
            }
            catch (Exception)
            {
                // Any exception replaces both fields with the current UTC time, even if only one
                // value caused it.
                createdField.Value = DateTime.UtcNow.ToString("yyyy-MM-ddTHH\\:mm\\:ssZ");
                modifiedField.Value = DateTime.UtcNow.ToString("yyyy-MM-ddTHH\\:mm\\:ssZ");
            }
        }

        /// <summary>
        /// The default is the first destination list content type, or null when there is none. A
        /// null or empty mapping returns that default unchanged.
        /// </summary>
        public MapCtypeInfo GetFsDestContentTypeId(Dictionary<SKContentTypeBase, SKContentTypeBase> mappedContentTypes, SKFileSystemTree file, List<SKContentType> destListCtypes)
        {
            MapCtypeInfo ctypeInfo = new MapCtypeInfo
            {
                DefaultDestCtype = destListCtypes?.FirstOrDefault()
            };
            ctypeInfo.FinalDestCtypeIdToSet = ctypeInfo.DefaultDestCtype?.Id.Value;
            if (mappedContentTypes == null || mappedContentTypes.Count == 0)
            {
                return ctypeInfo;
            }

            // The source content type name must equal file.Type as a string, ignoring case. With
            // no match, foundPair is the default pair, so both mapped types are null and the
            // default ID is kept.
            var foundPair = mappedContentTypes.FirstOrDefault(c => c.Key.Name.Equals(Convert.ToString(file.Type), StringComparison.InvariantCultureIgnoreCase));
            ctypeInfo.MapSrcCtype = foundPair.Key;
            ctypeInfo.MapDestCtype = foundPair.Value;
            // A mapping whose destination type has no ID also keeps the default ID.
            if (string.IsNullOrEmpty(ctypeInfo.MapDestCtype?.Id.Value))
            {
                return ctypeInfo;
            }

            ctypeInfo.FinalDestCtypeIdToSet = ctypeInfo.MapDestCtype.Id.Value;
            return ctypeInfo;
        }

        /// <summary>
        /// Gets the date for fs time stamp fields.
        /// </summary>
        /// <param name="date">Time Stamp DateTime.</param>
        /// <returns>Time Stamp as DateTime needed for SPListItem column</returns>
        private DateTime GetDateForFsTimeStampField(string date, bool getUtc = true)
        {
            try
            {
                DateTimeOffset fsDateTime;
                // Parsing uses the current culture. getUtc true converts to UTC, and false keeps
                // the clock time as written. An empty or unparseable date returns now in the
                // matching kind without logging.
                return !string.IsNullOrEmpty(date) && DateTimeOffset.TryParse(date, out fsDateTime) ?
                                                    (getUtc ? fsDateTime.UtcDateTime : fsDateTime.DateTime) : (getUtc ? DateTime.UtcNow : DateTime.Now);
            }
            catch (Exception exc)
            {
                // Only exceptions are logged; a failed TryParse is not logged.
                OMigrationConfigPackage.Logger.LogException(exc, string.Empty);
                return getUtc ? DateTime.UtcNow : DateTime.Now;
            }
        }

        /// <summary>
        /// Gets the extension of file by mime-type.
        /// </summary>
        /// <param name="mimeType">Type of the MIME.</param>
        /// <returns>String</returns>
        private string GetFileExtensionByMimeType(string mimeType)
        {
            try
            {
                // Any exception from the lookup becomes an empty string, so callers get an empty
                // extension for unknown types.
                return MimeTypeMap.GetExtension(mimeType);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the permission level specified for Alfresco.
        /// </summary>
        /// <param name="permissionLevel">The permission level.</param>
        /// <returns></returns>
        private string GetSPPermissionLevelByAlfrescoName(string permissionLevel)
        {
            // Matching is case-sensitive. Each "Site" prefixed role collapses to its plain name,
            // so "SiteEditor" gives "Editor". Anything else, including null or "siteeditor", gives
            // "View Only".
            switch (permissionLevel)
            {
                case "SiteManager":
                case "Manager":
                    return "Manager";

                case "SiteCollaborator":
                case "Collaborator":
                    return "Collaborator";

                case "Contributor":
                case "SiteContributor":
                    return "Contributor";

                case "SiteConsumer":
                case "Consumer":
                    return "Consumer";

                case "Coordinator":
                case "SiteCoordinator":
                    return "Coordinator";

                case "SiteEditor":
                case "Editor":
                    return "Editor";

                default:
                    return "View Only";
            }
        }

        /// <summary>
        /// Gets the file versions information.
        /// </summary>
        /// <param name="srcFileId">The source file Id.</param>
        /// <returns>List of FileVersioninfo</returns>
        private async Task<List<FileVersionInfo>> GetFileVersionsInfo(string srcFileId, string destItemUrlFromList)
        {
            List<FileVersionInfo> fileVersionInfos = new List<FileVersionInfo>();
            // Versions are read only when the module is Alfresco; every other module returns an
            // empty list.
            if (OMigrationConfigPackage.MigrationModule == MigrationModule.Alfresco)
            {
                using (IAlfrescoService alfrescoService = MigrationBaseFactory.GetInstance<IAlfrescoService>())
                {
                    // The access token must be set on the same service instance before
                    // GetNodeVersions is called. The service is disposed when the using block
                    // ends.
                    alfrescoService.Token = await alfrescoService.InitializeAccessToken(OMigrationConfigPackage.AlfrescoConnection);
                    fileVersionInfos = await alfrescoService.GetNodeVersions(OMigrationConfigPackage.ActionType, OMigrationConfigPackage.AlfrescoConnection.SiteUrl, srcFileId, destItemUrlFromList: destItemUrlFromList);
                    if (fileVersionInfos.Count > 0)
                    {
                        // After sorting by VersionNumber, the first and last entries are flagged.
                        // A single version carries both flags.
                        fileVersionInfos = fileVersionInfos.OrderBy(version => version.VersionNumber).ToList();
                        fileVersionInfos.First().IsFirstVersion = true;
                        fileVersionInfos.Last().IsLastVersion = true;
                    }
                }
            }
            return fileVersionInfos;
        }

        /// <summary>
        /// Source fields are matched by DisplayName, falling back to InternalName, with a
        /// case-sensitive comparison against BehaviourColumn. The result can be null when nothing
        /// is mapped.
        /// </summary>
        public SKFieldMappingInfo GetExistanceCheckCoumn(ContentMigrationTemplateMessage CMTemplateMessage, string srcSiteUrl, string srcSitename, SKListOrLibrary destList)
        {
            //Check whether Behaviours column mapped to any dest field.
            // The mapping dialog names a sheet column by its InternalName alone.
            SKFieldMappingInfo file_ExistanceCheckCol = CMTemplateMessage.FileSystemColumnMappings.FirstOrDefault(sc => sc.MappedSourceFields.FirstOrDefault(scv => (scv.DisplayName ?? scv.InternalName) == CMTemplateMessage.BehaviourColumn) != null);
            //If not mapped pass first mapped field
            if (file_ExistanceCheckCol == null)
            {
                // The fallback is the first mapping that has any source field. A notification is
                // still sent so the substitution is visible in the migration report.
                file_ExistanceCheckCol = CMTemplateMessage.FileSystemColumnMappings.FirstOrDefault(mapping => mapping.MappedSourceFields.Count > 0);
                TransferredItem itemNotification = MigrationHelper.CreateItemDetails("Unique Column Mapping", SKConstant.SiteObjectTypes[SharePointSiteObject.ListColumnMapping], SharePointSiteObject.ListColumnMapping,
                    OMigrationConfigPackage, srcSiteUrl ?? OMigrationConfigPackage.CurrentSourceWeb.SiteUrl, OMigrationConfigPackage.CurrentDestinationWeb.SiteUrl, null, destList.Id,
                    string.Empty, OMigrationConfigPackage.CurrentDestinationWeb.SiteUrl, string.Empty, OMigrationConfigPackage.CurrentDestinationWeb.WebId);

                itemNotification.SourceSiteName = srcSitename;
                itemNotification.Status = ItemMigrationStatus.Warning;
                // If a fallback exists, the report is a warning that names the fallback's first
                // source field. If none exists, the report is a failure and the method returns
                // null.
                if (file_ExistanceCheckCol != null)
                {
                    itemNotification.Details = $"Selected source column '{CMTemplateMessage.BehaviourColumn}' to check Item Exist Behavior, is not mapped with any destination list column in field mappings. By default Cyrenex Migrator will consider the first column '{file_ExistanceCheckCol?.MappedSourceFields?.FirstOrDefault()?.DisplayName}' from field mappings to check item existance.";
                }
                else
                {
                    itemNotification.Status = ItemMigrationStatus.Failed;
                    itemNotification.Details = "Source and Destination fields are not mapped please map atleast one field before migration.";
                }

                OMigrationConfigPackage.NotifyItemTransferred(itemNotification);
            }
            else //Check whether Behaviours column mapped with multiple dest fields
            {
                // The column may feed several destination fields. The warning is raised only when
                // the chosen mapping has a destination field, and the first match is still
                // returned.
                List<SKFieldMappingInfo> multiMappedFileCols = CMTemplateMessage.FileSystemColumnMappings.Where(sc => sc.MappedSourceFields.FirstOrDefault(scv => (scv.DisplayName ?? scv.InternalName) == CMTemplateMessage.BehaviourColumn) != null).ToList();
                if (file_ExistanceCheckCol?.DestField != null && multiMappedFileCols.Count > 1)
                {
                    TransferredItem itemNotification = MigrationHelper.CreateItemDetails("Unique Column Mapping", SKConstant.SiteObjectTypes[SharePointSiteObject.ListColumnMapping], SharePointSiteObject.ListColumnMapping,
                                          OMigrationConfigPackage, srcSiteUrl ?? OMigrationConfigPackage.CurrentSourceWeb.SiteUrl, OMigrationConfigPackage.CurrentDestinationWeb.SiteUrl, null, destList.Id,
                                          string.Empty, string.Empty, string.Empty, OMigrationConfigPackage.CurrentDestinationWeb.WebId);
                    itemNotification.SourceSiteName = srcSitename;
                    itemNotification.Status = ItemMigrationStatus.Warning;
                    itemNotification.Details = $"Selected source column '{CMTemplateMessage.BehaviourColumn}' for Item Exists Behavior is mapped with more than one destination column in field mappings. By default, Cyrenex Migrator will consider the first destination column mapped with '{CMTemplateMessage.BehaviourColumn}' to check item existance.";
                    OMigrationConfigPackage.NotifyItemTransferred(itemNotification);
                }
            }

            return file_ExistanceCheckCol;
        }

        /// <summary>
        /// An empty source value returns a default ItemInfo, meaning the item is treated as not
        /// present. Otherwise the value is rewritten to the form the destination stores for
        /// destField's type before comparing.
        /// </summary>
        public ItemInfo CheckIsItemExistsInDestination(List<XmlNode> destListitems, string fieldValue, SKField destField, string fieldName)
        {
            string modifiedfieldValue = fieldValue;
            ItemInfo itemInfo = new ItemInfo();
            if (string.IsNullOrEmpty(modifiedfieldValue))
            {
                return itemInfo;
            }

            List<XmlNode> exsistingSPItems = new List<XmlNode>();
            bool isDateType = false;
            // Date-type fields are only flagged here. They are compared later as UTC timestamps,
            // not as strings.
            switch (destField.FieldTypeAsString)
            {
                case "CallTime":
                case "DateTime":
                case "DueDate":
                case "ObaDateTimeField":
                case "GbwSREnd":
                case "From":
                case "GbwSRStart":
                case "PublishingScheduleEndDateFieldType":
                case "PublishingScheduleStartDateFieldType":
                case "Until": //These are all date and time type fields and need to be cheked with correct timezone in next if statement
                    isDateType = true;
                    break;

                case "URL":
                case "PublishingCatalogSourceFieldType":
                    // A URL value without a comma is doubled: a value v becomes "v, v", matching a
                    // stored URL and description pair.
                    if (!modifiedfieldValue.Contains(","))
                    {
                        modifiedfieldValue = modifiedfieldValue + ", " + modifiedfieldValue;
                    }
                    break;

                case "Note":
                    // Note fields are compared HTML-encoded, so "a<b" is compared as "a&lt;b".
                    modifiedfieldValue = HttpUtility.HtmlEncode(Convert.ToString(modifiedfieldValue));
                    break;

                case "Computed":
                case "File":
                case "HoldsField":
                case "Error":
                case "ThreadIndex":
                case "Choice":
                case "Confirmations":
                case "OutcomeChoice":
                case "MultiChoice":
                case "FreeBusy":
                case "Overbook":
                case "Whereabout":
                case "ContactInfo":
                case "Text":
                case "Threading":
                    // Text-like types have HTML tags stripped, so "<b>Hi</b>" is compared as "Hi".
                    modifiedfieldValue = Regex.Replace(modifiedfieldValue, "<[^>]*>", String.Empty);
                    break;

                case "User":
                    using (ISKExcelToSPImporter skExcelToSpImporter = MigrationBaseFactory.GetInstance<ISKExcelToSPImporter>())
                    {
                        // The login lookup is async but blocked on with Wait, so this runs
                        // synchronously.
                        Task<string> getUserLogin = Task.Run(async () =>
                        {
                            return await skExcelToSpImporter.GetUserOrGroupLoginNames(modifiedfieldValue, isGroup: false);
                        });
                        getUserLogin.Wait();

                        // Only the first comma-separated login is kept. An empty result leaves the
                        // original value.
                        modifiedfieldValue = !string.IsNullOrEmpty(getUserLogin.Result) ? getUserLogin.Result.Split(',')[0] : modifiedfieldValue;
                        break;
                    }
                case "Number":
                    var destFieldAsNumberType = destField as SKFieldNumber;
                    double numberValue;
                    // A value that does not parse as a double in the current culture is compared
                    // unchanged.
                    if (double.TryParse(modifiedfieldValue, out numberValue))
                    {
                        // If destFieldAsNumberType is not null and ShowAsPercentage is true, we need to 
                        // calc the fraction value as it is being stored at src site.
                        if (destFieldAsNumberType != null && destFieldAsNumberType.ShowAsPercentage)
                        {
                            // Percentage fields store the fraction, so 50 is compared as 0.5.
                            numberValue /= 100;
                            modifiedfieldValue = numberValue.ToString();
                        }

                        string exponent;
                        if (modifiedfieldValue.ToUpper().Contains("E"))
                        {
                            // The offset of 2 skips the 'E' and its sign, so "1.5E-05" gives
                            // exponent "05".
                            exponent = modifiedfieldValue.Substring(modifiedfieldValue.IndexOf('E') + 2);

                            if (exponent == "05" || exponent == "06")
                            {
                                //numbers in 'E-05' and 'E-06' are decimals multiplied and divide by '1E-05'
                                modifiedfieldValue = decimal.Parse(modifiedfieldValue, NumberStyles.Float).ToString();
                            }
                            else
                            {
                                // Other exponents are rebuilt as a 15-decimal mantissa cut to 16
                                // characters, or 17 when negative to allow for the minus sign.
                                // "1.23456789E+20" becomes "1.23456789000000E+20". int.Parse drops
                                // leading zeros, so "E+07" becomes "E+7".
                                modifiedfieldValue = modifiedfieldValue.Replace('e', 'E');
                                double mantissa = double.Parse(modifiedfieldValue.Substring(0, modifiedfieldValue.IndexOf('E')));
                                string formattedValue = mantissa.ToString("F15", CultureInfo.InvariantCulture);
                                formattedValue = numberValue < 0 ? formattedValue.Substring(0, 17) : formattedValue.Substring(0, 16);
                                int exp = int.Parse(modifiedfieldValue.Substring(modifiedfieldValue.IndexOf('E') + 2));
                                modifiedfieldValue = formattedValue + modifiedfieldValue.Substring(modifiedfieldValue.IndexOf('E'), 2) + exp.ToString();
                            }
                        }

                        if (!modifiedfieldValue.ToUpper().Contains("E"))
                        {
                            // Plain numbers are formatted with fixed decimals and cut to
                            // decimalPlace+1 characters. "12.5" becomes "12.500000000000000",
                            // which is cut to "12.5000000000000".
                            int decimalPlace = 15;
                            if (numberValue > -1 && numberValue < 1)
                            {
                                string fractionDigits = modifiedfieldValue.Substring(modifiedfieldValue.IndexOf('.') + 1);
                                // For values between -1 and 1, the leading zeros after the point
                                // are added to the count. For "0.0025", decimalPlace is 2+1+15=18,
                                // giving "0.00250000000000000".
                                decimalPlace = fractionDigits.IndexOf(fractionDigits.FirstOrDefault(c => c != '0')) + 1 + decimalPlace;
                            }
                            if (numberValue < 0)
                            {
                                // One extra character is kept to make room for the minus sign.
                                decimalPlace++;
                            }
                            modifiedfieldValue = numberValue.ToString(string.Format("F{0}", decimalPlace), CultureInfo.InvariantCulture).Substring(0, decimalPlace + 1);
                        }
                    }
                    break;
            }

            if (isDateType)
            {
                // The destination date fields will not be compared via the SPListItems directly
                // Becaue the timezone between src site and dest site can result in migratoin issues,
                // and so the date field we will be comparing the date in dest site with date in src site with
                // appropriate convertion that we perform while transferring the date field values.
                //
                // Date and time values in SharePoint lists are stored in coordinated universal time (UTC).

                //Get the file modified date of source item 
                DateTime srcDateTime = DateTimeOffset.Parse(modifiedfieldValue).UtcDateTime;
                // Source ticks below one second are removed, so only whole seconds take part in
                // the match.
                srcDateTime = srcDateTime.AddTicks(-(srcDateTime.Ticks % TimeSpan.TicksPerSecond));
                //Get the item in destination with same file modified date                
                exsistingSPItems.AddRange(destListitems.Where((XmlNode destFile) =>
                {
                    string destFieldValue = destFile.Attributes[fieldName]?.Value;
                    // A missing or empty destination value becomes DateTime.MinValue and only
                    // matches a source with the same value.
                    DateTime destDateTimeValue = string.IsNullOrEmpty(destFieldValue) ? DateTime.MinValue : DateTimeOffset.Parse(destFieldValue).UtcDateTime;
                    DateTime destDateTime = destDateTimeValue.AddTicks(-(destDateTimeValue.Ticks % TimeSpan.TicksPerSecond));
                    // Removed the milliSeconds to identify the perfect match while comparing source and destination time stamp.
                    return destDateTime.ToString(this.OMigrationConfigPackage.IsSp2010Source ? "yyyy-MM-ddTHH:mm:ss.fffZ" : "yyyy-MM-ddTHH:mm:ssZ").Equals(srcDateTime.ToString(this.OMigrationConfigPackage.IsSp2010Source ? "yyyy-MM-ddTHH:mm:ss.fffZ" : "yyyy-MM-ddTHH:mm:ssZ"), StringComparison.InvariantCulture);
                }));
            }
            else
            {
                // Get the item in destination with same value in specified field in src
                exsistingSPItems.AddRange(destListitems.Where(destFile => destFile.Attributes[fieldName]?.Value.Equals(modifiedfieldValue, StringComparison.CurrentCultureIgnoreCase) == true));
            }

            //If item exsits in Destination
            if (exsistingSPItems.Count > 0)
            {
                // Any match marks the item as existing in the target.
                itemInfo.IsFileExistsInTarget = true;
                if (exsistingSPItems.Count == 1)
                {
                    // Only a single match supplies the destination ID and Modified stamp.
                    XmlNode destFileAttributes = exsistingSPItems[0];
                    if (destFileAttributes.Attributes != null)
                    {
                        itemInfo.DestItemID = destFileAttributes.Attributes["ows_ID"]?.Value;
                        itemInfo.ModifiedDate = destFileAttributes.Attributes["ows_Modified"]?.Value;
                    }
                }
                else
                {
                    // Several matches leave the ID empty and record a message instead, so no
                    // single item is chosen for update.
                    itemInfo.MutliItemsMessage = MigrationHelper.GetEnumDescription(MigrationItemDetail.CannotUpdateDuplicateItems);
                }
            }
            //Retrun flag and timestamp from dest
            return itemInfo;
        }
    }
}

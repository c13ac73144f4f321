/*
 * Creates or reuses a destination SharePoint list for a source list and reports the outcome as a
 * transferred item. MigrateList picks the destination URL, using the template URL in single-list
 * mode, and checks whether that list exists. It may first activate the list's template feature,
 * then either creates the list through CreateList or merges into the existing one. Created lists
 * are recorded in the shared ProcessedObjects collection so a later request for the same list in
 * the run is skipped. The report item is published when work starts and appended again in finally
 * with its final status and destination.
 */
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Connectors.Migration
{
    public class SCListMigrator : SKMigratorBase, ISCListMigrator
    {
        public SCListMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory) { }

        /// <summary>
        /// Returns the destination list, or null when an error other than cancellation was recorded
        /// before a list was obtained; isDependentList forces reuse of an existing list and ignores
        /// single-list renaming.
        /// </summary>
        public async Task<SKListOrLibrary> MigrateList(SCListOrLibrary scList, string destSiteUrl, bool isDependentList = false)
        {
            // Created before the try so the finally block always has an item to publish, even if
            // CreateItemDetails fails.
            TransferredItem reportItem = new TransferredItem();
            SKListOrLibrary destList = null;

            using (ISKListHelper listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>() )
            {
                try
                {
                    SharePointSiteObject sharePointSiteObject = SharePointSiteObject.List;
                    // Only DocumentLibrary maps to Library; every other base type is reported as a
                    // List.
                    if (scList.BaseType == BaseType.DocumentLibrary)
                    {
                        sharePointSiteObject = SharePointSiteObject.Library;
                    }

                    #region Item Reporting
                    reportItem = MigrationHelper.CreateItemDetails(scList.Title, SKConstant.SiteObjectTypes[sharePointSiteObject], sharePointSiteObject, this.OMigrationConfigPackage, scList.SiteUrl, destSiteUrl, sourceObjectId: SKHelper.ParseGuid(scList.Id), sourceObjectPath: scList.AbsoluteUrl);
                    // First publication of the item; the finally block appends its final state.
                    this.OMigrationConfigPackage.NotifyItemTransferred(reportItem);
                    #endregion Item Reporting

                    string listUrl = scList.Url;

                    // To handle whether the single list needs to be created or the list needs to be migrated with new name. 
                    if (!isDependentList && OMigrationConfigPackage.Template.ListCopyOption.IsSingleList)
                    {
                        listUrl = (!string.IsNullOrEmpty(OMigrationConfigPackage.Template.ListCopyOption.ListUrl) ? OMigrationConfigPackage.Template.ListCopyOption.ListUrl : scList.Url);
                    }

                    //Check the destination list exists.
                    Tuple<bool, string> listExistsInfo = await listHelper.CheckIsListExists(OMigrationConfigPackage.DestinationConnection, destSiteUrl, listUrl);
                    // Cancellation is checked right after the first remote call, before anything
                    // is created or activated.
                    OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();

                    // An existing list is left untouched and reported as skipped when it is a
                    // dependent list or the silent-mode behaviour is Skip; the returned object
                    // carries only the Id. Any other SiteObjectExistsBehaviour falls through to
                    // the merge branch.
                    if (listExistsInfo.Item1 && (isDependentList || OMigrationConfigPackage.Template.SilentModeActionBehaviour.SiteObjectExistsBehaviour == SiteObjectExistsBehaviour.Skip))
                    {
                        destList = new SKListOrLibrary { Id = SKHelper.ParseGuid(listExistsInfo.Item2) };
                        MigrationHelper.ItemSkipInitializer(scList.Title, sharePointSiteObject, OMigrationConfigPackage.CurrentDestinationWeb.SiteName, reportItem);
                        reportItem.Action = MigrateAction.Skip;
                        reportItem.DestinationListId = listExistsInfo.Item2;
                        reportItem.Details = scList.Title + " List already exist in destination";
                        return destList;
                    }

                    //Activate the Dependency feature for the List.
                    if (await ActivateListDependencyFeature(scList, destSiteUrl))
                    {
                        listExistsInfo = await listHelper.CheckIsListExists(OMigrationConfigPackage.DestinationConnection, destSiteUrl, listUrl);
                    }

                    if (!listExistsInfo.Item1)
                    {
                        //Create list in Destination
                        string customName = string.Empty;
                        string customUrl = string.Empty;

                        // In single-list mode the template Title and ListUrl replace the source
                        // ones, with leading slashes removed; otherwise customName stays empty and
                        // CreateList uses the source title.
                        if (!isDependentList && OMigrationConfigPackage.Template.ListCopyOption.IsSingleList)
                        {
                            customName = OMigrationConfigPackage.Template.ListCopyOption.Title;
                            customUrl = !string.IsNullOrEmpty(OMigrationConfigPackage.Template.ListCopyOption.ListUrl?.TrimStart('/')) ? OMigrationConfigPackage.Template.ListCopyOption.ListUrl?.TrimStart('/') : scList.Url.TrimStart('/');
                        }
                        else
                        {
                            customUrl = scList.Url.TrimStart('/');
                        }

                        destList = await CreateList(OMigrationConfigPackage.DestinationConnection, destSiteUrl, scList, customName, customUrl, reportItem);

                        // Guid's default ToString and the 'd' format used below give the same
                        // text, so this key and the lookup key for an existing list match.
                        string listUniqueKey = MigrationHelper.GetUniqueName("SKList", destSiteUrl.TrimEnd('/'), Convert.ToString(destList?.Id));
                        OMigrationConfigPackage.ProcessedObjects.Add(listUniqueKey);
                    }
                    else
                    {
                        string listUniqueKey = MigrationHelper.GetUniqueName("SKList", destSiteUrl.TrimEnd('/'), SKHelper.ParseGuid(listExistsInfo.Item2).ToString("d"));

                        SKListOrLibrary existingList = await listHelper.GetListById(SKHelper.ParseGuid(listExistsInfo.Item2), OMigrationConfigPackage.DestinationConnection, destSiteUrl);
                        if (existingList != null)
                        {
                            // A list cannot be merged into a library or the reverse; the exception
                            // is caught below and recorded as an error on the report item.
                            if (!scList.BaseType.Equals(existingList.BaseType))
                            {
                                throw new Exception("The " + MigrationHelper.GetEnumDescription(scList.BaseType) + " cannot be merged with the " + MigrationHelper.GetEnumDescription(existingList.BaseType) + ". Change the url and migrate.");
                            }
                        }
                        // A list created earlier in this run is returned as skipped. A list that
                        // already existed before the run is merged: the source goes into it.
                        if (OMigrationConfigPackage.ProcessedObjects.Any(p => p.EqualInvariant(listUniqueKey)))
                        {
                            reportItem.Action = MigrateAction.Skip;
                            reportItem.Details = scList.Title + " List already exist in destination";
                            reportItem.Status = SKModels.ItemMigrationStatus.Skipped;
                            return existingList;
                        }
                        destList = existingList;
                    }
                    // Reached with null when creation returned null, or when the existing list
                    // could not be read.
                    if (destList == null)
                    {
                        OMigrationConfigPackage.Logger.LogError("Unable to Create or Update the list '" + scList.Title + "'");
                        throw new Exception("Unable to create or update a list");
                    }

                    // Reached only with a usable list, either created or merged.
                    MigrationHelper.ItemSuccessInitializer(reportItem);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is marked as aborted and rethrown, unlike other errors; the
                    // finally block still publishes the item.
                    MigrationHelper.ItemAbortStatusInitializer(reportItem);
                    throw;
                }
                catch (WebException webex)
                {
                    // Web and other errors are recorded on the report item and not rethrown, so
                    // the method returns whatever destList held, which is null if the failure came
                    // before it was set.
                    MigrationHelper.ItemErrorStatusInitializer(reportItem, "Migration of '" + scList.Title + "' List Failed with exception :" + webex.Message);
                }
                catch (Exception ex)
                {
                    MigrationHelper.ItemErrorStatusInitializer(reportItem, ex.GetExceptionMessage());
                }
                finally
                {
                    // A DestinationListId already set by the skip branch is kept; otherwise it
                    // comes from destList and is empty when destList is null.
                    reportItem.DestinationListId = string.IsNullOrEmpty(reportItem.DestinationListId) ? Convert.ToString(destList?.Id) : reportItem.DestinationListId;
                    reportItem.DestinationPath = destList?.AbsoluteUrl ?? string.Empty;
                    // Append mode adds this final state to the item published at the start.
                    this.OMigrationConfigPackage.NotifyItemTransferred(reportItem, SKModels.SaveMode.Append);
                }
            }
            return destList;
        }

       
        #region List Helper Method
        /// <summary>
        /// Activates the list dependency feature
        /// </summary>
        /// <param name="scList">The sharepoint list properties.</param>
        /// <param name="destSiteUrl">The destination site URL.</param>
        /// <returns>Feature Activation status</returns>
        private async Task<bool> ActivateListDependencyFeature(SCListOrLibrary scList, string destSiteUrl)
        {
            bool isFeatureActivated = false;
            // An empty TemplateFeatureId means no feature is needed, so nothing is activated and
            // false is returned.
            if (scList.TemplateFeatureId != new Guid())
            {
                //Fetch the TemplateFeature name dependency.
                OOBFeature templateFeatureName = SharePointHelper.GetListDependencyFeature(scList.TemplateFeatureId);

                using (ISKCommonMigrator commonMigrator = MigrationBaseFactory.GetInstance<ISKCommonMigrator>())
                {
                    string destinationRootSite = this.OMigrationConfigPackage.DestinationConnection.RootSiteUrl;
                    if (templateFeatureName == null)
                    {
                        // Web-level features of the destination are searched by ID next, and
                        // site-collection features only when the destination is the root site.
                        var destFeatureList = await commonMigrator.GetFetureFromPage(destSiteUrl, OMigrationConfigPackage.DestinationConnection);
                        templateFeatureName = destFeatureList.FirstOrDefault(f => f.Id == scList.TemplateFeatureId);

                        if (templateFeatureName == null)
                        {
                            if (destSiteUrl.Trim('/').EqualInvariant(destinationRootSite.Trim('/')))
                            {
                                var siteDestFeatureList = await commonMigrator.GetFetureFromPage(destSiteUrl, OMigrationConfigPackage.DestinationConnection, isSiteCollectionUrl: true);
                                templateFeatureName = siteDestFeatureList.FirstOrDefault(f => f.Id == scList.TemplateFeatureId);
                            }
                        }
                    }

                    // Activation needs a visible feature scoped to the web, or one scoped to the
                    // site collection when the destination is the root site; hidden features and
                    // other scopes return false.
                    if (templateFeatureName != null && !templateFeatureName.IsHidden && (templateFeatureName.Scope == SKModels.FeatureScope.Web || (templateFeatureName.Scope == SKModels.FeatureScope.Site && destSiteUrl.Trim('/').EqualInvariant(destinationRootSite.Trim('/')))))
                    {
                        // The activation result is returned and tells MigrateList to check the
                        // list's existence again.
                        isFeatureActivated = await commonMigrator.ActivateFeature(templateFeatureName, OMigrationConfigPackage.DestinationConnection, destSiteUrl);
                    }
                }
            }

            return isFeatureActivated;
        }

        /// <summary>
        /// Creates the list with the given properties.
        /// </summary>
        /// <param name="destinationConnection">The destination connection.</param>
        /// <param name="destSiteUrl">The destination site URL.</param>
        /// <param name="scList">The sharepoint list properties.</param>
        /// <param name="customListName">The custom list name.</param>
        /// <param name="customUrl">The custom list URL.</param>
        /// <param name="reportItem">The report item.</param>
        /// <returns></returns>
        private async Task<SKListOrLibrary> CreateList(Connection destinationConnection, string destSiteUrl, SCListOrLibrary scList, string customListName, string customUrl, TransferredItem reportItem)
        {
            // A custom name or URL (single-list mode) overrides the source's; a document library stays a library.
            SKListOrLibrary destList = new SKListOrLibrary { Title = string.IsNullOrEmpty(customListName) ? scList.Title : customListName, Url = string.IsNullOrEmpty(customUrl) ? scList.Url?.TrimStart('/') : customUrl, BaseType = scList.BaseType, EnableVersioning = scList.EnableVersioning, EnableMinorVersions = scList.EnableMinorVersions };
            // The helper's result replaces the object built above; a null result is caught by
            // MigrateList's null check.
            using (ISKListHelper listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
                destList = await listHelper.CreateList(destinationConnection, destSiteUrl, destList, scList.TemplateFeatureId);
            // Action is set to Create even when the helper returned null.
            reportItem.Action = MigrateAction.Create;
            return destList;
        }

        /// <summary>
        /// Migrates the fields for list with respective properites.
        /// </summary>
        /// <param name="scListFields">The source list field (Out Of the box or Site Column)</param>
        /// <param name="srcList">The source list.</param>
        /// <param name="destList">The destination list.</param>
        private async Task MigrateListFields(List<SCField> scListFields, SKListOrLibrary srcList, SKListOrLibrary destList)
        {
            
        }

        private async Task MigrateFiles()
        {
            
        }
        #endregion List Helper Method
    }
}

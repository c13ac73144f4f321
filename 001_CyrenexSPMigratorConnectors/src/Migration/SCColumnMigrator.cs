/*
 * Adds columns to a destination SharePoint list one field at a time and records each attempt as a
 * transferred item. Each item is reported as new before the work and again as edited afterwards,
 * whatever the outcome. A failed column is logged and marked on its item without stopping the
 * rest, while cancellation marks the item aborted and is rethrown so the batch stops. A second
 * routine sends column schema updates through a list web service and judges success by a status
 * string in the reply. The connection, logger, cancellation token and progress notifications all
 * come from the configuration package held by the base class.
 */
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace Cyrenex.SPMigrator.Connectors.Migration
{
    public class SCColumnMigrator : SKMigratorBase, ISCColumnMigrator
    {
        public SCColumnMigrator(IMigrationBaseFactory migrationBaseFactory)
            : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// Columns are created in input order and awaited one by one, so destination calls never
        /// overlap. A field whose creation fails or yields null is left out, so the result can be
        /// shorter than the input, and an empty input gives an empty list. Cancellation propagates
        /// out and discards the fields already collected.
        /// </summary>
        public async Task<List<SKField>> CreateListColumns(SCListMigrationInfo listMigrationInfo, List<SKField> fields)
        {
            List<SKField> fieldsCreated = new List<SKField>();

            foreach (SKField field in fields)
            {
                SKField skField = await CreateListColumn(listMigrationInfo, field);
                if (skField != null)
                    fieldsCreated.Add(skField);
            }

            return fieldsCreated;
        }

        private async Task<SKField> CreateListColumn(SCListMigrationInfo listMigrationInfo, SKField field)
        {
            // The item is built before the try so the catch and finally blocks can always update
            // and report it.
            TransferredItem item = MigrationHelper.CreateItemDetails(field.DisplayName, SKConstant.SiteObjectTypes[SharePointSiteObject.ListSiteColumn], SharePointSiteObject.ListSiteColumn, OMigrationConfigPackage, listMigrationInfo.Srcsiteurl, listMigrationInfo.Destsiteurl, listMigrationInfo.SrcList.Id, listMigrationInfo.DestList.Id, listMigrationInfo.SrcList.AbsoluteUrl, listMigrationInfo.DestList.AbsoluteUrl);
            OMigrationConfigPackage.NotifyItemTransferred(item, SaveMode.New);

            try
            {
                // Checked before any destination work, so a cancelled run aborts the item without
                // touching the list.
                OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                OMigrationConfigPackage.Logger.LogInfoMessage($"CreateListColumn: Adding column {field.DisplayName} to the List with Name '{listMigrationInfo.DestList.Title}' for the SharePoint Version {OMigrationConfigPackage.DestinationConnection.SPVersion} started");
                SKField list;

                // The client is disposed as soon as the call finishes, and Task.Run moves the
                // synchronous AddListColumn off the calling thread.
                using (SKClient client = new SKClient(OMigrationConfigPackage.DestinationConnection, listMigrationInfo.Destsiteurl, OMigrationConfigPackage))
                    list = await Task.Run(() => { return client.AddListColumn(listMigrationInfo.DestList, field, listMigrationInfo.DestFieldTypes); });

                // Marked successful once AddListColumn returns without throwing; a null result
                // still counts as success here but is dropped by the caller.
                MigrationHelper.ModifyItemDetails(item, MigrateAction.Insert, ItemMigrationStatus.Successful, SKMessages.SuccessfulCopy);
                OMigrationConfigPackage.Logger.LogInfoMessage($"CreateListColumn: Adding column {field.DisplayName} to the List with Name '{listMigrationInfo.DestList.Title}' for the SharePoint Version {OMigrationConfigPackage.DestinationConnection.SPVersion} completed");

                return list;
            }
            catch (OperationCanceledException)
            {
                if (item != null)
                    MigrationHelper.ItemAbortStatusInitializer(item);
                // Rethrown so the caller's loop stops, and the finally block still reports the
                // aborted item first.
                throw;
            }
            catch (Exception ex)
            {
                // Other errors are swallowed: the item is marked failed with the exception text
                // and the method falls through to return null.
                MigrationHelper.ModifyItemDetails(item, MigrateAction.Copy, ItemMigrationStatus.Failed, SKHelper.GetExceptionMessage(ex));
                OMigrationConfigPackage.Logger.LogException(ex, $"CreateListColumn: While creating the site column '{field?.DisplayName}', following exception occurred: ");
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so every item sent as New gets
                // a matching Edit.
                OMigrationConfigPackage.NotifyItemTransferred(item, SaveMode.Edit);
            }

            return null;
        }

        private async Task UpdateListColumn(SCListMigrationInfo listMigrationInfo, List<SKKeyValuePair<SCField, SKField>> fieldsToUpdate)
        {
            // One web service and one list proxy are shared by all fields in the batch and
            // disposed together at the end.
            using (SKWebService skService = new SKWebService(OMigrationConfigPackage.DestinationConnection, listMigrationInfo.Destsiteurl, OMigrationConfigPackage))
            using (SKListWebService objList = skService.CreateWebService<SKListWebService>())
            {
                foreach (var f in fieldsToUpdate)
                {
                    // Checked per field, so fields already handled keep their recorded status when
                    // a cancellation arrives.
                    OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                    TransferredItem item = MigrationHelper.CreateItemDetails(f.Value.DisplayName, SKConstant.SiteObjectTypes[SharePointSiteObject.ListSiteColumn], SharePointSiteObject.ListSiteColumn, OMigrationConfigPackage, listMigrationInfo.Srcsiteurl, listMigrationInfo.Destsiteurl, listMigrationInfo.SrcList.Id, listMigrationInfo.DestList.Id, listMigrationInfo.SrcList.AbsoluteUrl, listMigrationInfo.DestList.AbsoluteUrl);
                    OMigrationConfigPackage.NotifyItemTransferred(item, SaveMode.New);
                    string schemaXml = null;

                    try
                    {
                        using (SKClient client = new SKClient(OMigrationConfigPackage.DestinationConnection, listMigrationInfo.Destsiteurl, OMigrationConfigPackage))
                        {
                        }

                        // An empty message means success, and any non-empty message marks the item
                        // failed.
                        string message = string.Empty;

                        if (!string.IsNullOrEmpty(schemaXml))
                        {
                            XmlNode updateResult = await Task.Run(() => { return skService.UpdateListColumn(listMigrationInfo.DestList, schemaXml, objList); });
                            // The reply's inner text must contain 0x00000000 for the update to
                            // count; any other reply is recorded as a failure.
                            if (!updateResult.InnerText.Contains("0x00000000"))
                                message = "Failed to update the column";
                        }
                        else
                            message = "Failed to update the column";

                        if (!string.IsNullOrEmpty(message))
                        {
                            MigrationHelper.ModifyItemDetails(item, MigrateAction.Edit, ItemMigrationStatus.Failed, message);
                            // continue skips the success marking, but the finally block still
                            // sends the Edit notification before the next field.
                            continue;
                        }

                        MigrationHelper.ModifyItemDetails(item, MigrateAction.Edit, ItemMigrationStatus.Successful, SKMessages.SuccessfulMerge);
                    }
                    catch (OperationCanceledException)
                    {
                        if (item != null)
                            MigrationHelper.ItemAbortStatusInitializer(item);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Unlike cancellation, other exceptions are recorded on the item and the
                        // loop moves on to the next field.
                        MigrationHelper.ModifyItemDetails(item, MigrateAction.Edit, ItemMigrationStatus.Failed, SKHelper.GetExceptionMessage(ex));
                        continue;
                    }
                    finally
                    {
                        OMigrationConfigPackage.NotifyItemTransferred(item, SaveMode.Edit);
                    }
                }
            }
        }
    }
}

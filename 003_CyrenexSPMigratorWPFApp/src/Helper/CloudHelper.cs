using System;
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public class CloudHelper
    {
        /// <summary>
        /// Compares calendar dates only, so both bounds are inclusive. For example, a 1 to 5 March
        /// range keeps an item modified 5 March at 23:59. Any type other than Created tests
        /// Modified.
        /// </summary>
        private bool CompareDate(SKCloudItemInfo item, string startDate, string endDate, TimeStamps type)
        {
            var migrationStartRange = Convert.ToDateTime(startDate).Date;
            var migrationEndRange = Convert.ToDateTime(endDate).Date;
            var createdDateTime = Convert.ToDateTime(item.Created).Date;
            var modifiedDateTime = Convert.ToDateTime(item.Modified).Date;

            return (type == TimeStamps.Created ? createdDateTime >= migrationStartRange : modifiedDateTime >= migrationStartRange) && (type == TimeStamps.Created ? createdDateTime <= migrationEndRange : modifiedDateTime <= migrationEndRange);
        }
        /// <summary>
        /// Method to create a list of items which is the combination of items which fits the date range and their parent items.
        /// </summary>
        public List<SKCloudItemInfo> FilterItems(List<SKCloudItemInfo> items, ContentMigrationTemplateMessage templateMsg)
        {
            // Collects the matching items and their parent items.
            var siteDataItems = new List<SKCloudItemInfo>();
            try
            {
                var fileItems = items.Where(item =>
                                item.Type == SharePointSiteObject.File &&
                                CompareDate(item, templateMsg.FilterRangeStartDate, templateMsg.FilterRangeEndDate, templateMsg.FilterByRangeType))
                                .ToList();
                var folderItems = items.Where(item =>
                                  item.Type == SharePointSiteObject.Folder &&
                                  CompareDate(item, templateMsg.FilterRangeStartDate, templateMsg.FilterRangeEndDate, templateMsg.FilterByRangeType))
                                  .ToList();

                // Matching folders go in before files, so a parent walk stops early when it
                // reaches an in-range folder.
                siteDataItems.AddRange(folderItems);
                siteDataItems.AddRange(fileItems);

                // Climbs from each matching file until an empty URL or "/". An ancestor already
                // listed ends the climb, because the ancestors above it were added with it or are
                // added by the folder loop below.
                foreach (var item in fileItems)
                {
                    var itemParentUrl = SKHelper.GetParentFolderUrl(item.Url);
                    while (!string.IsNullOrEmpty(itemParentUrl) && !itemParentUrl.EqualInvariant("/"))
                    {
                        // Check if parent item has already been added to the list.
                        var itemExists = siteDataItems.Any(ih => ih.Url.EqualInvariant(itemParentUrl));
                        if (itemExists)
                        {
                            break;
                        }
                        // If parent item is not added to the list, check whether it exists. Some parents are excluded based on permission settings.
                        // Once added to the list, get the parent 
                        var parentItem = items.FirstOrDefault(f => f.Url.EqualInvariant(itemParentUrl));
                        // An ancestor missing from items is skipped, but the walk still climbs
                        // past it.
                        if (parentItem != null && siteDataItems.FirstOrDefault(f => f.Url.EqualInvariant(itemParentUrl)) == null)
                        {
                            siteDataItems.Add(parentItem);
                        }

                        itemParentUrl = SKHelper.GetParentFolderUrl(itemParentUrl);
                    }
                }
                // Same climb for matching folders, so out-of-range ancestors of an in-range folder
                // are kept.
                foreach (var folder in folderItems)
                {
                    var folderParentUrl = SKHelper.GetParentFolderUrl(folder.Url);
                    while (!string.IsNullOrEmpty(folderParentUrl) && !folderParentUrl.EqualInvariant("/"))
                    {
                        var folderExists = siteDataItems.Any(ih => ih.Url.EqualInvariant(folderParentUrl));
                        if (folderExists)
                        {
                            break;
                        }
                        var parentFolder = items.FirstOrDefault(f => f.Url.EqualInvariant(folderParentUrl));
                        if (parentFolder != null && siteDataItems.FirstOrDefault(f => f.Url.EqualInvariant(folderParentUrl)) == null)
                        {
                            siteDataItems.Add(parentFolder);
                        }

                        folderParentUrl = SKHelper.GetParentFolderUrl(folderParentUrl);
                    }
                }
                return siteDataItems;
            }
            catch (Exception)
            {
                // Any failure is passed on to the caller rather than returning an incomplete list.
                throw;
            }
        }
    }
}

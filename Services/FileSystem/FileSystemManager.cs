using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.FileSystem
{
    public class FileSystemManager : IFileSystemManager
    {
        public DriveInfo[] GetDrivesInfo()
        {
            return DriveInfo.GetDrives();
        }

        public List<SKFileSystemTree> FilterFileSystemByDate(List<SKFileSystemTree> fileSystemTree, ContentMigrationTemplateMessage filter)
        {
            if (fileSystemTree == null || filter == null || !filter.IsFilterByRangeEnabled)
                return fileSystemTree;
            bool hasStart = DateTime.TryParse(filter.FilterRangeStartDate, CultureInfo.CurrentCulture, DateTimeStyles.None, out var start);
            bool hasEnd = DateTime.TryParse(filter.FilterRangeEndDate, CultureInfo.CurrentCulture, DateTimeStyles.None, out var end);
            // An end date without a time takes in that whole day.
            if (hasEnd && end.TimeOfDay == TimeSpan.Zero)
                end = end.AddDays(1).AddTicks(-1);
            return fileSystemTree.Where(item =>
            {
                if (!(item.Type is SharePointSiteObject type) || type != SharePointSiteObject.FileSystemFile)
                    return true;
                // The tree holds its dates as the current culture writes them; an unreadable date is left out.
                string text = filter.FilterByRangeType == TimeStamps.Created ? item.Created : item.Modified;
                if (!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var date))
                    return false;
                return (!hasStart || date >= start) && (!hasEnd || date <= end);
            }).ToList();
        }

        public void Dispose()
        {
        }
    }
}

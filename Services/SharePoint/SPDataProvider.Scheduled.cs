using System;
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.SharePoint
{
    /// <summary>The lists a scheduled job names by id, read back to show what the job migrates.</summary>
    public partial class SPDataProvider
    {
        /// <summary>The lists of the web with these ids (GUIDs), in the order given; ids of lists gone are left out.</summary>
        public List<SKListBase> GetListsById(List<string> listIds)
        {
            var lists = GetLists();
            return (listIds ?? new List<string>())
                .Select(id => Guid.TryParse(id, out var guid) ? lists.FirstOrDefault(l => l.Id == guid) : null)
                .Where(l => l != null)
                .ToList();
        }
    }
}

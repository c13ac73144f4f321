using System;
using System.Linq;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// What the workflow copy and its checks share: finding a workflow of a web by the explorer's row
    /// and the destination list a source list workflow belongs on (the list of the same title).
    /// </summary>
    internal static class SKWorkflowCopy
    {
        /// <summary>The web's workflow with the row's id, or else with its name.</summary>
        public static SPWorkflow FindWorkflow(SPWeb web, SKWorkFlow workflow)
        {
            lock (web.Server.SyncRoot)
                return web.Workflows.FirstOrDefault(w => workflow.ID != Guid.Empty && w.Id == workflow.ID)
                       ?? web.Workflows.FirstOrDefault(w => string.Equals(w.Name, workflow.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The list of listId in the source web, and the destination web's list of the same title (null when either is missing).</summary>
        public static SPList MatchingList(SPWeb srcWeb, SPWeb destWeb, Guid listId)
        {
            var srcList = listId == Guid.Empty ? null : srcWeb.GetListById(listId);
            if (srcList == null)
                return null;
            lock (destWeb.Server.SyncRoot)
                return destWeb.Lists.FirstOrDefault(l => string.Equals(l.Title, srcList.Title, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The title of the list listId of the web (empty when it has none).</summary>
        public static string ListTitle(SPWeb web, Guid listId) => (listId == Guid.Empty ? null : web.GetListById(listId))?.Title ?? string.Empty;

        /// <summary>The destination's workflow of that name on the given list (Guid.Empty: a reusable one).</summary>
        public static SPWorkflow FindInDestination(SPWeb destWeb, string name, Guid listId)
        {
            lock (destWeb.Server.SyncRoot)
                return destWeb.Workflows.FirstOrDefault(w => w.AssociatedListId == listId && string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}

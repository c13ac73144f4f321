using System;
using System.Linq;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.SharePoint
{
    /// <summary>
    /// What on a target list may send mails while content is migrated into it, checked before a copy.
    /// </summary>
    public partial class SPDataProvider
    {
        /// <summary>
        /// The list's e-mail alerts, its event receivers and the workflows of the web associated
        /// with it; a list the web does not hold has none.
        /// </summary>
        public SKPitfall FindPitFalls(string listId)
        {
            var web = Web;
            lock (web.Server.SyncRoot)
            {
                var list = (Guid.TryParse(listId, out var id) ? web.Lists.FirstOrDefault(l => l.Id == id) : null)
                           ?? (string.IsNullOrEmpty(listId) ? null : web.GetListByUrl(listId));
                if (list == null)
                    return new SKPitfall();
                return new SKPitfall
                {
                    IsEmailNotificationEnabled = list.Alerts.Count > 0,
                    IsEventRecieverEnabled = list.EventReceivers.Count > 0,
                    IsWorkflowEnabled = web.Workflows.Any(w => w.AssociatedListId == list.Id)
                };
            }
        }
    }
}

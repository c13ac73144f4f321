using Cyrenex.SPMigrator.SKModels;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager
{
    /// <summary>Asks the Security Manager screen (ViewModelId) to open the permissions of one list of the site.</summary>
    public class ShowListPermsMessage
    {
        public ShowListPermsMessage(Resource resource, string listId, Guid viewModelId)
        {
            Resource = resource;
            ListId = listId;
            ViewModelId = viewModelId;
        }

        public Resource Resource { get; }
        public string ListId { get; }
        public Guid ViewModelId { get; }
    }
}

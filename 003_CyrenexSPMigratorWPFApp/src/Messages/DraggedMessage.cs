using System;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// An explorer of a screen (ViewModelId) took a drop: the screen migrates what is selected on its
    /// other side, of the kind the explorer lists (SharePointSiteObject).
    /// </summary>
    public class DraggedMessage
    {
        public Guid ViewModelId { get; set; }
        public SharePointSiteObject SharePointSiteObject { get; set; }
    }
}

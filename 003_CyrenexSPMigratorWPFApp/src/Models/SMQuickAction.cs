using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Models
{
    /// <summary>
    /// Describes a quick action with a name, a delegate to run, a category and visibility flags.
    /// </summary>
    public class SMQuickAction : PropertyChangedBase
    {
        /// <summary>
        /// Backs CanShow, the only property here that raises change notifications.
        /// </summary>
        private bool canShow;
        public string Name { get; set; }
        public Action Action { get; set; }
        public bool HasAccess { get; set; }

        public QuickAction QuickAction { get; set; }
        public Category Category { get; set; }
        public bool CanShow
        {
            get { return canShow; }
            set
            {
                canShow = value;
                NotifyOfPropertyChange(() => CanShow);
            }
        }

        public SMQuickAction()
        {
            HasAccess = true;
            // Both flags start true, so a new action is visible and accessible until a caller sets
            // them otherwise.
            CanShow = true;
        }
    }
}

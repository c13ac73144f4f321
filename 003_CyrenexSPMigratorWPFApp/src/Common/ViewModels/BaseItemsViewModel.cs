using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;

namespace Cyrenex.SPMigrator.WPF.App.Common.ViewModels
{
    /// <summary>
    /// A tab host of one section of the program: its home page is the first item, and each task the
    /// user opens becomes another tab. It listens on the event aggregator for the messages
    /// (IHandle) its section declares.
    /// </summary>
    public class BaseItemsViewModel : Conductor<IScreen>.Collection.OneActive
    {
        public BaseItemsViewModel(IEventAggregator eventAggregator, IMetroDialogManager dialogManager)
        {
            EventAggregator = eventAggregator;
            DialogManager = dialogManager;
            EventAggregator.Subscribe(this);
        }

        public IEventAggregator EventAggregator { get; }

        public IMetroDialogManager DialogManager { get; }

        /// <summary>
        /// Closes a tab; the home page (the first item) is never closed, it is only left.
        /// </summary>
        public override void DeactivateItem(IScreen item, bool close)
        {
            if (close && Items.Count > 0 && ReferenceEquals(item, Items[0]))
                close = false;
            base.DeactivateItem(item, close);
        }
    }
}

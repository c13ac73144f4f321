/*
 * Conducts the query builder's tabs, with the home tab added first. On a
 * StartCAMLQueryBuilderMessage it activates an existing designer for the same connection Id or
 * creates a new designer, assigns the connection and activates it.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Common;
using Cyrenex.SPMigrator.WPF.App.Common.ViewModels;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    /// <summary>
    /// ItemsViewModel
    /// </summary>
    public class ItemsViewModel : BaseItemsViewModel, IHandle<StartCAMLQueryBuilderMessage>
    {
        #region + Constructor
        /// <summary>
        /// To initialize ItemsViewModel
        /// </summary>
        /// <param name="eventAggregator"></param>
        public ItemsViewModel(IEventAggregator eventAggregator, IMetroDialogManager dialogManager) : base(eventAggregator, dialogManager)
        {
            // The home tab is added at construction, so it always precedes any designer tab.
            Items.Add(this.GetInstance<HomeViewModel>());
            DisplayName = "Home";
        }
        #endregion + Constructor

        #region + Handler

        #region + OpenCAMLQueryBuilderFromConnectionRequest
        /// <summary>
        /// OpenCAMLQueryBuilderFromConnectionRequest - Event recieved from Connection Explorer to open CAML Query Builder
        /// </summary>
        /// <param name="message"></param>
        public void Handle(StartCAMLQueryBuilderMessage message)
        {
            bool isExisting = false;
            // Linear scan; only designer tabs are compared, by Connection.Id, and the first match
            // is activated.
            foreach (var document in Items)
            {
                if (document is CAMLQueryDesignerViewModel)
                {
                    var camlDocument = document as CAMLQueryDesignerViewModel;
                    if (camlDocument.Connection.Id == message.Connection.Id)
                    {
                        isExisting = true;
                        ActivateItem(document);
                        break;
                    }
                }
            }
            if (!isExisting)
            {
                var view = IoC.Get<CAMLQueryDesignerViewModel>();
                // The connection is assigned before activation, so the explorer already exists
                // when the tab is shown.
                view.Connection = message.Connection;
                ActivateItem(view);
            }
        }
        #endregion + OpenCAMLQueryBuilderFromConnectionRequest

        #endregion + Handler
    }
}

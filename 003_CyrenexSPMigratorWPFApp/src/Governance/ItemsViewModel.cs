/*
 * Manages the governance tabs. The home screen is added first when the object is built. Aggregated
 * messages either bring the first tab forward for settings or open one site-governance tab per
 * connection. Mouse events on a tab close it. A start request for a connection that already has a
 * tab focuses that tab instead of adding another.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Common.ViewModels;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    public partial class ItemsViewModel : BaseItemsViewModel, IHandle<NavigateToMessage>, IHandle<StartGovernanceMessage>
    {
        bool isOpeningSessionDetails;
        public ItemsViewModel(IEventAggregator eventAggregator, IMetroDialogManager dialogManager) : base(eventAggregator, dialogManager)
        {
            // The home screen becomes the first item, which the settings handler later activates
            // by position.
            Items.Add(AppExtensions.GetInstance<HomeViewModel>(this));

            DisplayName = "Home";
        }




        /// <summary>
        /// To Close Active Page On Middle Mouse Click
        /// </summary>
        /// <param name="item"></param>
        /// <param name="e"></param>
        public void DeactivateOnMouseWheel(IScreen item, MouseButtonEventArgs e)
        {
            // With no event argument, the tab closes without any mouse check.
            if (e != null)
            {
                if (e.ChangedButton == MouseButton.Middle && e.ButtonState == MouseButtonState.Pressed)
                    DeactivateItem(item, true);

                // A click that starts on the element named CloseTab also closes the tab.
                if (e.OriginalSource is Button b && b.Name == "CloseTab")
                    DeactivateItem(item, true);
            }
            else
                DeactivateItem(item, true);
        }

        public async override void DeactivateItem(IScreen item, bool close)
        {
            base.DeactivateItem(item, close);
        }



        /// <summary>
        /// Open Settings Page
        /// </summary>
        /// <param name="message"></param>
        public void Handle(NavigateToMessage message)
        {
            // Other navigation targets are ignored, and with no items open nothing is activated.
            if (message.NavigateTo == NavigateTo.Settings)
            {
                if(Items.Count != 0)
                {
                    ActivateItem(Items.First());
                }
                  
            }

        }


        public void Handle(StartGovernanceMessage message)
        {
            try
            {
                bool isExists = false;
                foreach (var item in Items)
                {
                    if (item is SiteGovernanceViewModel)
                    {
                        var obj = item as SiteGovernanceViewModel;
                        // Because && binds tighter than ||, a tab matches on an equal Id, or on an
                        // equal SiteUrl together with an equal user name. When the existing tab's
                        // Credentials is null, the comparison yields null rather than true, so
                        // only the Id can match.
                        if (obj.Connection.Id == message.Connection.Id ||
                            obj.Connection.SiteUrl.EqualInvariant(message.Connection.SiteUrl) &&
                            obj.Connection.Credentials?.UserName.EqualInvariant(message.Connection.Credentials?.UserName) == true)
                        {
                            isExists = true;
                            ActivateItem(item);
                            break;
                        }
  
                    }
                }

                if (!isExists)
                {

                    // When no tab matches, a new view model is resolved and given the connection
                    // before it is activated.
                    var conversionViewModel = IoC.Get<SiteGovernanceViewModel>();
                    conversionViewModel.Connection = message.Connection;
                    ActivateItem(conversionViewModel);
                }

            }
            catch(Exception ex)
            {

            }
        }

    }

   


}

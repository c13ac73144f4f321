using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreen;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens
{
    /// <summary>
    /// Review step of the SharePoint to Teams wizard (and of its scheduled settings screen): what
    /// each library and list becomes, and the summary of the settings chosen. Its button moves the
    /// wizard to screenPosition.
    /// </summary>
    public class SPToTeamsReviewViewModel : ReviewScreenViewModel
    {
        public SPToTeamsReviewViewModel(IEventAggregator eventAggregator, Guid parentId, int screenPosition,
            GlobalSettingsViewModel globalSettingsViewModel, GeneralSettingsViewModel generalSettingsViewModel,
            bool isNewTeamCreated, ListLibraryConfigurationViewModel listLibraryConfigurationViewModel)
            : base(eventAggregator, parentId, screenPosition, globalSettingsViewModel, generalSettingsViewModel, isNewTeamCreated, listLibraryConfigurationViewModel)
        {
        }
    }
}

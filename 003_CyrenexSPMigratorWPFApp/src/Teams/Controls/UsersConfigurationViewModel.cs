using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    /// <summary>
    /// Users step of the SharePoint to Teams wizard: the users of the source site, each of which
    /// may be chosen to join the team as owner or member. TeamUserItems keeps every user (the
    /// search only filters what is shown), so the choices survive a search.
    /// </summary>
    public class UsersConfigurationViewModel : BaseWidgetScreen
    {
        private readonly string _siteUrl;
        private BindableCollection<TeamUserItem> teamUserItems = new BindableCollection<TeamUserItem>();
        private BindableCollection<TeamUserItem> filteredUserItems = new BindableCollection<TeamUserItem>();

        /// <summary>Every user of the source site.</summary>
        public BindableCollection<TeamUserItem> TeamUserItems
        {
            get => teamUserItems;
            set { teamUserItems = value; NotifyOfPropertyChange(() => TeamUserItems); }
        }

        /// <summary>The users whose name, login or mail holds the search text (all of them without one).</summary>
        public BindableCollection<TeamUserItem> FilteredUserItems
        {
            get => filteredUserItems;
            set { filteredUserItems = value; NotifyOfPropertyChange(() => FilteredUserItems); }
        }

        public UsersConfigurationViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory,
            string siteUrl, Guid parentId, int screenPosition)
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            _siteUrl = siteUrl;
            NextScreenNumber = screenPosition;
        }

        /// <summary>
        /// Reads the users of the source site (SharePoint groups and system accounts without a mail
        /// or login left out). On failure the error is published to the parent and logged, and the
        /// list stays empty.
        /// </summary>
        public async Task GetUsersAsync()
        {
            try
            {
                SetBusy(true, "Fetching users...");
                List<SKPeopleOrGroupInfo> users;
                using (var provider = SPContentFactory(MigrationConfig.SourceConnection, _siteUrl, MigrationBaseFactory))
                    users = await Task.Run(() => provider.GetUsers());
                TeamUserItems = new BindableCollection<TeamUserItem>(users
                    .Where(u => !string.IsNullOrEmpty(u.Email) || !string.IsNullOrEmpty(u.LoginName))
                    .Select(u => new TeamUserItem { Name = u.Name, LoginName = u.LoginName, Email = u.Email }));
                HasItems = TeamUserItems.Count > 0;
                SearchResources();
            }
            catch (Exception ex)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage
                {
                    ViewModelId = ParentViewModelId,
                    Exception = ex,
                    ExceptionMsg = SKHelper.GetExceptionMessage(ex)
                });
                MigrationConfig?.Logger?.LogException(ex, "GetUsersAsync: ");
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>Runs as the search box changes (Caliburn message from the view).</summary>
        public void SearchResources()
        {
            string text = SearchText?.Trim();
            FilteredUserItems = new BindableCollection<TeamUserItem>(string.IsNullOrEmpty(text)
                ? TeamUserItems
                : TeamUserItems.Where(u => new[] { u.Name, u.LoginName, u.Email }.Any(v => v != null && v.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)));
        }

        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
            {
                SearchText = string.Empty;
                SearchResources();
            }
        }

        /// <summary>Moves the wizard on; choosing no user is allowed (the team keeps only its owner).</summary>
        public void NavigateToNextScreen()
        {
            EventAggregator.PublishOnUIThread(new NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
        }
    }
}

/*
 * Drives the left navigation menu: it tracks which menu entry is highlighted, whether the menu is
 * expanded, which licensed modules are enabled and the unread-notification badge. Clicks arrive
 * through NavigateToView, which either launches a separate executable or publishes the chosen
 * MigratorMenu on the event aggregator, then recolors the buttons. The same aggregator feeds
 * messages back: MenuMessage navigates, ChangeMenuBorderBrushMessage only recolors, LicenseModel
 * toggles module flags, and NotificationCountMessage re-queries the unread count from
 * INotificationHistoryManager. Every button color follows one scheme: reset all to the default
 * dark color, then set at most one to the highlight color.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Linq;
using System.Windows;
using Cyrenex.SPMigrator.Services.NotificationManager;


namespace Cyrenex.SPMigrator.WPF.App
{
    public class LeftNavShellViewModel : Conductor<Screen>, IHandle<MenuMessage>, IHandle<LicenseModel>, IHandle<ChangeMenuBorderBrushMessage>, IHandle<NotificationCountMessage>
    {
        #region Properties
        /// <summary>
        /// Set from Handle(LicenseModel) when a package of the User module is licensed.
        /// </summary>
        private bool isCAMLEnabled ;
        public bool IsCAMLEnabled { get { return isCAMLEnabled; } set { isCAMLEnabled = value; NotifyOfPropertyChange(() => IsCAMLEnabled); } }

        /// <summary>
        /// Set from Handle(LicenseModel) when a package of the Turbo module is licensed.
        /// </summary>
        private bool isPowerShellEnabled;
        public bool IsPowerShellEnabled { get { return isPowerShellEnabled; } set { isPowerShellEnabled = value; NotifyOfPropertyChange(() => IsPowerShellEnabled); } }

        private bool isSecurityManagerEnabled;
        /// <summary>
        /// Setting this also rewrites SMToolTip, so the tooltip tracks the license state: true
        /// gives "Security Manager", false gives the not-available text.
        /// </summary>
        public bool IsSecurityManagerEnabled { get { return isSecurityManagerEnabled; } set { isSecurityManagerEnabled = value; SMToolTip = value ? "Security Manager" : "This feature is not available with this license"; NotifyOfPropertyChange(() => IsSecurityManagerEnabled); } }

        /// <summary>
        /// Starts true from the constructor, is toggled by MenuDisplay and is forced to true by
        /// NavigateToView and CloseHamburger.
        /// </summary>
        private bool isMenuExpandend;
        public bool IsMenuExpandend { get { return isMenuExpandend; } set { isMenuExpandend = value; NotifyOfPropertyChange(() => IsMenuExpandend); } }

        /// <summary>
        /// Set from Handle(LicenseModel) when a package of the Governance module is licensed.
        /// </summary>
        private bool isGovernanceEnabled;

        public bool IsGovernanceEnabled { get { return isGovernanceEnabled; } set { isGovernanceEnabled = value; NotifyOfPropertyChange(() => IsGovernanceEnabled); } }

        /// <summary>
        /// Shared channel for both directions: navigation requests are published on it, and the
        /// IHandle messages arrive through it once the constructor has subscribed.
        /// </summary>
        private IEventAggregator _eventAggregator { get; set; }

        /// <summary>
        /// Background colors of the menu buttons as hex strings, one per entry; only the
        /// constructor, SetDefaultBtnBackground and ChangeBgColorOnBtnClick assign them.
        /// </summary>
        private string settingsBgColor;
        public string SettingsBgColor
        {
            get
            {
                return settingsBgColor;
            }
            set
            {
                settingsBgColor = value;
                NotifyOfPropertyChange(() => SettingsBgColor);
            }
        }

        private string migrationBgColor;
        public string MigrationBgColor
        {
            get
            {
                return migrationBgColor;
            }
            set
            {
                migrationBgColor = value;
                NotifyOfPropertyChange(() => MigrationBgColor);
            }
        }

        private string reportsBgColor;
        public string ReportsBgColor
        {
            get
            {
                return reportsBgColor;
            }
            set
            {
                reportsBgColor = value;
                NotifyOfPropertyChange(() => ReportsBgColor);
            }
        }

        private string schMigrationBgColor;
        public string SchMigrationBgColor
        {
            get
            {
                return schMigrationBgColor;
            }
            set
            {
                schMigrationBgColor = value;
                NotifyOfPropertyChange(() => SchMigrationBgColor);
            }
        }

        private string notificationsBgColor;
        public string NotificationsBgColor
        {
            get
            {
                return notificationsBgColor;
            }
            set
            {
                notificationsBgColor = value;
                NotifyOfPropertyChange(() => NotificationsBgColor);
            }
        }

        /// <summary>
        /// Named differently from its siblings but follows the same scheme; it is highlighted for
        /// MigratorMenu.DataUsage.
        /// </summary>
        private string dataUsageSelectedColor;
        public string DataUsageSelectedColor
        {
            get
            {
                return dataUsageSelectedColor;
            }
            set
            {
                dataUsageSelectedColor = value;
                NotifyOfPropertyChange(() => DataUsageSelectedColor);
            }
        }

        private string sitesBgColor;
        public string SitesBgColor
        {
            get
            {
                return sitesBgColor;
            }
            set
            {
                sitesBgColor = value;
                NotifyOfPropertyChange(() => SitesBgColor);
            }
        }
        private string securityBgColor;
        public string SecurityBgColor
        {
            get
            {
                return securityBgColor;
            }
            set
            {
                securityBgColor = value;
                NotifyOfPropertyChange(() => SecurityBgColor);
            }
        }

        /// <summary>
        /// Highlighted for MigratorMenu.SubscriptionMigration rather than for a menu of its own
        /// name.
        /// </summary>
        private string teamsBgColor;
        public string TeamsBgColor
        {
            get
            {
                return teamsBgColor;
            }
            set
            {
                teamsBgColor = value;
                NotifyOfPropertyChange(() => TeamsBgColor);
            }
        }

        private string governanceBgColor;
        public string GovernanceBgColor
        {
            get
            {
                return governanceBgColor;
            }
            set
            {
                governanceBgColor = value;
                NotifyOfPropertyChange(() => GovernanceBgColor);
            }
        }
        #endregion

        /// <summary>
        /// Color given to the single highlighted button; all others keep the default from
        /// SetDefaultBtnBackground.
        /// </summary>
        private const string _highlightColor = "#3fbce8";

        /// <summary>
        /// Unread count shown in the notification badge; refreshed from INotificationHistoryManager
        /// at construction and on every NotificationCountMessage.
        /// </summary>
        private int notificationCount;
        public int NotificationCount
        {
            get
            {
                return notificationCount;
            }
            set
            {
                notificationCount = value;
                NotifyOfPropertyChange(() => NotificationCount);
            }
        }

        /// <summary>
        /// Collapsed when the count is zero so that no empty badge shows.
        /// </summary>
        private Visibility notificationCountVisibility;
        public Visibility NotificationCountVisibility
        {
            get
            {
                return notificationCountVisibility;
            }
            set
            {
                notificationCountVisibility = value;
                NotifyOfPropertyChange(() => NotificationCountVisibility);
            }
        }

        private INotificationHistoryManager NotificationHistoryManager;

        /// <summary>
        /// Tooltip for the security manager entry; starts at the enabled text and is kept in step
        /// by the IsSecurityManagerEnabled setter.
        /// </summary>
        public string SMToolTip { get { return smToolTip; } set { smToolTip = value; NotifyOfPropertyChange(() => SMToolTip); } }
        private string smToolTip = "Security Manager";
        
        #region Initialize
        /// <summary>
        /// The IHandle methods receive nothing until Subscribe has run. After the reset the
        /// Migration button starts highlighted. The badge count loads asynchronously, so the
        /// constructor returns before the count arrives.
        /// </summary>
        public LeftNavShellViewModel(IEventAggregator eventAggregator, INotificationHistoryManager notificationHistoryManager)
        {
            IsMenuExpandend = true;
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            SetDefaultBtnBackground();
            MigrationBgColor = _highlightColor;
            NotificationHistoryManager = notificationHistoryManager;
            SetNotificationCount();
        }

        /// <summary>
        /// Awaits the unread count and shows the badge only when the count is nonzero; the
        /// constructor starts it and does not wait for it.
        /// </summary>
        private async void SetNotificationCount()
        {
            NotificationCount = await NotificationHistoryManager.GetUnReadNotificationsCount();
            NotificationCountVisibility = NotificationCount == 0 ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Flips the expanded flag on each call.
        /// </summary>
        public void MenuDisplay()
        {
            IsMenuExpandend = !IsMenuExpandend;
        }

        /// <summary>
        /// AccessAnalyzer starts a separate executable, named by Constant.MigratorExeName, from the
        /// folder that holds this assembly. Every other value is published on the event aggregator
        /// for its subscribers. Whichever branch runs, the menu is left with IsMenuExpandend true.
        /// </summary>
        public void NavigateToView(MigratorMenu menu)
        {
            if (menu == MigratorMenu.AccessAnalyzer)
            {
                // Example: if this assembly loads from C:\App\, the path becomes C:\App\ joined
                // with the executable name.
                string metroAppPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), Constant.MigratorExeName);
                System.Diagnostics.Process.Start(metroAppPath);
            }
            else
                _eventAggregator.PublishOnUIThread(menu);

            // Dashboard leaves the current highlight untouched; every other choice, AccessAnalyzer
            // included, goes through the reset-and-highlight step.
            if (menu != MigratorMenu.Dashboard)
                ChangeBgColorOnBtnClick(menu);

            IsMenuExpandend = true;
        }
        /// <summary>
        /// Sets IsMenuExpandend to true; the check skips the setter, and its change notification,
        /// when the flag is already true.
        /// </summary>
        public void CloseHamburger()
        {
            if (IsMenuExpandend == false)
            {
                IsMenuExpandend = true;
            }
        }

        /// <summary>
        /// Lets other components drive navigation through the aggregator along the same path as a
        /// click.
        /// </summary>
        public void Handle(MenuMessage message)
        {
            NavigateToView(message.MenuItem);
        }

        /// <summary>
        /// The chained assignment sets all ten color properties to the default dark color, raising
        /// one change notification per property.
        /// </summary>
        private void SetDefaultBtnBackground()
        {
            NotificationsBgColor = GovernanceBgColor = SettingsBgColor = MigrationBgColor =  SitesBgColor = ReportsBgColor  = SchMigrationBgColor = DataUsageSelectedColor = SecurityBgColor = TeamsBgColor  = "#1f1f1f";
        }

        /// <summary>
        /// Resets every button, then highlights the one that matches the menu. Values without a
        /// case, such as AccessAnalyzer or Dashboard, leave all buttons at the default.
        /// </summary>
        private void ChangeBgColorOnBtnClick(MigratorMenu menu)
        {
            SetDefaultBtnBackground();
            switch (menu)
            {
                case MigratorMenu.Migration:
                    MigrationBgColor = _highlightColor;
                    break;
                case MigratorMenu.Reports:
                    ReportsBgColor = _highlightColor;
                    break;
                case MigratorMenu.SchedulingMigration:
                    SchMigrationBgColor = _highlightColor;
                    break;
                case MigratorMenu.DataUsage:
                    DataUsageSelectedColor = _highlightColor;
                    break;
                case MigratorMenu.Settings:
                    SettingsBgColor = _highlightColor;
                    break;
                case MigratorMenu.SecurityManager:
                    SecurityBgColor = _highlightColor;
                    break;
                case MigratorMenu.Notifications:
                    // Collapses the badge when nothing is unread; a nonzero badge is left as it
                    // is.
                    if (NotificationCount == 0)
                    {
                        NotificationCountVisibility = Visibility.Collapsed;
                    }
                    NotificationsBgColor = _highlightColor;
                    break;
                case MigratorMenu.SubscriptionMigration:
                    TeamsBgColor = _highlightColor;
                    break;
                
                case MigratorMenu.Governance:
                   GovernanceBgColor = _highlightColor;
                        break;

            }
        }
        /// <summary>
        /// Each flag becomes true when any entry of SKConstant.Packages with the matching module
        /// has an Id listed in message.Packages. Example: if Packages holds only the Id of a
        /// Governance-module entry, only IsGovernanceEnabled ends true. A null message or null
        /// Packages leaves every flag unchanged.
        /// </summary>
        public void Handle(LicenseModel message)
        {
            if (message?.Packages != null)
            {
                IsCAMLEnabled = SKConstant.Packages.Any(s => s.Module == MigrationModule.User && message.Packages.Contains(s.Id));
                IsSecurityManagerEnabled = SKConstant.Packages.Any(s => s.Module == MigrationModule.SecurityManager && message.Packages.Contains(s.Id));
                IsGovernanceEnabled = SKConstant.Packages.Any(s => s.Module == MigrationModule.Governance && message.Packages.Contains(s.Id));
                IsPowerShellEnabled = SKConstant.Packages.Any(s => s.Module == MigrationModule.Turbo && message.Packages.Contains(s.Id));
            }
        }

        /// <summary>
        /// Recolors without publishing anything, for navigation that started elsewhere. Unlike
        /// NavigateToView it also accepts Dashboard, which resets all buttons here.
        /// </summary>
        public void Handle(ChangeMenuBorderBrushMessage message)
        {
            ChangeBgColorOnBtnClick(message.MenuItem);
        }
        #endregion

        /// <summary>
        /// Re-queries the history manager on each message, so the badge follows the stored unread
        /// state, for example after a toast's Close publishes this message.
        /// </summary>
        public async void Handle(NotificationCountMessage message)
        {
            NotificationCount = await NotificationHistoryManager.GetUnReadNotificationsCount();
            NotificationCountVisibility = NotificationCount > 0 ? Visibility.Visible: Visibility.Collapsed;
        }
    }
}

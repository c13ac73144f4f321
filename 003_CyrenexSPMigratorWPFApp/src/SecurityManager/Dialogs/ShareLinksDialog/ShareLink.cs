/*
 * Wraps one sharing link's information as a bindable row for the share-links dialog. It holds the
 * row's selection state, the link data and the state of its menu button. Each setter raises a
 * property-change notification so bound controls refresh.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ShareLinksDialog
{
    public class ShareLink : PropertyChangedBase
    {
        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        private SharingLinkInformation shareLinkInfo;

        public SharingLinkInformation ShareLinkInfo
        {
            get { return shareLinkInfo; }
            set
            {
                shareLinkInfo = value;
                NotifyOfPropertyChange(() => ShareLinkInfo);
            }
        }

        /// <summary>
        /// Each row tracks its own menu-button state, which starts unchecked.
        /// </summary>
        private bool isMenuButtonChecked = false;

        public bool IsMenuButtonChecked
        {
            get { return isMenuButtonChecked; }
            set
            {
                isMenuButtonChecked = value;
                NotifyOfPropertyChange(() => IsMenuButtonChecked);
            }
        }

    }
}

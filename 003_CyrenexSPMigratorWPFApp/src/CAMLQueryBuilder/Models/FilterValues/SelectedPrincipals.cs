using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models.FilterValues
{
    /// <summary>
    /// The users or groups chosen for a person filter. A principal the site has not resolved
    /// (Id 0) is matched by its name.
    /// </summary>
    public class SelectedPrincipals : PropertyChangedBase
    {
        private BindableCollection<SMPrincipal> selectedItems = new BindableCollection<SMPrincipal>();

        public BindableCollection<SMPrincipal> SelectedItems
        {
            get { return selectedItems; }
            set { selectedItems = value; NotifyOfPropertyChange(() => SelectedItems); }
        }
    }
}

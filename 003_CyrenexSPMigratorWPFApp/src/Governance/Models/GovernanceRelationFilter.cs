using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.Office365API;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models
{
    /// <summary>
    /// The editable form of a saved RelationFilter: the filter rows a report applies to the items
    /// of another kind (SPItemType) related to its own rows.
    /// </summary>
    public class GovernanceRelationFilter : PropertyChangedBase
    {
        private SPItemType spItemType;
        private BindableCollection<GovernanceViewFilter> governanceViewFilters;

        public SPItemType SPItemType
        {
            get { return spItemType; }
            set { spItemType = value; NotifyOfPropertyChange(() => SPItemType); }
        }

        public BindableCollection<GovernanceViewFilter> GovernanceViewFilters
        {
            get { return governanceViewFilters; }
            set { governanceViewFilters = value; NotifyOfPropertyChange(() => GovernanceViewFilters); }
        }
    }
}

using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.ViewModel;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models.FilterValues
{
    /// <summary>The terms chosen for a managed metadata filter; their CustomValue is the term label.</summary>
    public class MetaDataProperties : PropertyChangedBase
    {
        private BindableCollection<FieldValueNode> customValues = new BindableCollection<FieldValueNode>();

        public BindableCollection<FieldValueNode> CustomValues
        {
            get { return customValues; }
            set { customValues = value; NotifyOfPropertyChange(() => CustomValues); }
        }
    }
}

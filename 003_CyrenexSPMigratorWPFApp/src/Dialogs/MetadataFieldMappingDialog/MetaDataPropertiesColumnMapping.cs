using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.SecurityManager;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.MetadataFieldMappingDialog
{
    /// <summary>
    /// One column of a bulk metadata edit: the column and the value to set on the picked items;
    /// a managed keywords column carries its keyword picker (EnterprisePickerBase, null for other
    /// columns). A saved bulk edit template keeps it as SKModels.Mapping.BulkMedataColumnMappings
    /// (AutoMapper maps the two; the picked keywords go as EnterPriseKeywords).
    /// </summary>
    public class MetaDataPropertiesColumnMapping : PropertyChangedBase
    {
        public string Name { get; set; }
        public string InternalName { get; set; }
        public string Type { get; set; }

        private string value;
        public string Value
        {
            get { return value; }
            set
            {
                this.value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public EnterprisePicker EnterprisePickerBase { get; set; }
    }
}

/*
 * A bindable entry in a list of report modules, holding the module, its display name, a selected
 * flag, an item type and a flag for whether it can be disabled. Every property except Id raises
 * change notification through PropertyChangedBase when set, so a bound list updates as entries
 * change.
 */
using System;
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.Governance;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models
{
    /// <summary>
    /// From list of report module
    /// </summary>
    public class ReportModuleItem : PropertyChangedBase
    {
        /// <summary>
        /// Id is a plain auto-property and raises no notification, so changing it after binding
        /// won't refresh a view.
        /// </summary>
        public Guid Id
        {
            get;
            set;
        }

        public ReportModule ReportModule
        {
            get
            {
                return reportModule;
            }
            set
            {
                reportModule = value;
                NotifyOfPropertyChange(() => ReportModule);
            }
        }
        private ReportModule reportModule;

        public string ReportModuleName
        {
            get
            {
                return reportModuleName;
            }
            set
            {
                reportModuleName = value;
                NotifyOfPropertyChange(() => ReportModuleName);
            }
        }
        private string reportModuleName;

        /// <summary>
        /// The notification fires on every set, even when the value is unchanged, so bound
        /// selection visuals re-evaluate each time.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }
        private bool isSelected;

        public ReportModuleItemType ReportModuleItemType
        {
            get
            {
                return reportModuleItemType;
            }
            set
            {
                reportModuleItemType = value;
                NotifyOfPropertyChange(() => ReportModuleItemType);
            }
        }
        private ReportModuleItemType reportModuleItemType;

        /// <summary>
        /// Defaults to false until set; like the other properties, it notifies on every assignment.
        /// </summary>
        public bool CanDisable
        {
            get
            {
                return canDisable;
            }
            set
            {
                canDisable = value;
                NotifyOfPropertyChange(() => CanDisable);
            }
        }
        private bool canDisable;
    }
}

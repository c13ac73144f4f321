/*
 * Defines a bindable wrapper that pairs an SKMRoleAssignment with two flags for its menu button
 * and selection state, next to the code-behind class for the QA check permission view.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Converters;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.QACheckPermissionDialog
{
    /// <summary>
    /// Every setter raises a change notification on each assignment, including when the value is
    /// unchanged, so bindings refresh whenever a value is written.
    /// </summary>
    public class RoleAssignment : PropertyChangedBase
    {
        /// <summary>
        /// Starts unchecked; it is toggled only through the property below, which notifies
        /// bindings.
        /// </summary>
        private bool isMenuButtonChecked = false;
        private SKMRoleAssignment skMRoleAssignment;
        private bool isSelected;
        public SKMRoleAssignment SKMRoleAssignment
        {
            get 
            { 
                return skMRoleAssignment;

            }

            set
            {
                skMRoleAssignment = value;
                NotifyOfPropertyChange(() => SKMRoleAssignment);

            }
        }

        public bool IsMenuButtonChecked
        {
            get
            {
                return isMenuButtonChecked;
            }

            set
            {
                isMenuButtonChecked = value;
                NotifyOfPropertyChange(() => IsMenuButtonChecked);
            }
        }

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
    }

    /// <summary>
    /// Interaction logic for QACheckPermissionDialogView
    /// </summary>
    public partial class QACheckPermissionDialogView : UserControl
    {
        /// <summary>
        /// Empty constructor; the view class adds no logic of its own.
        /// </summary>
        public QACheckPermissionDialogView()
        {
        }

    }
}
